using Android.App;
using Android.Content.PM;
using Android.OS;
using IMPClient_V1._0.Views.Services;
using Xamarin.Forms;

namespace IMPClient_V1._0.Droid
{
    [Activity(Label = "IMPClient_V1.0", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            ScreenshotShareManager.Activity = this;

            // ShowImagePage may turn with the phone; the other pages stay upright
            MessagingCenter.Subscribe<ShowImagePage>(this, "allowLandScapePortrait", sender =>
            {
                RequestedOrientation = ScreenOrientation.Unspecified;
            });
            MessagingCenter.Subscribe<ShowImagePage>(this, "preventLandScape", sender =>
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            });

            LoadApplication(new App());
        }
    }
}
