/*
 * Launcher activity that shows the splash theme while starting MainActivity; NoHistory keeps it
 * off the back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace IMPClient_V1._0.Droid
{
    [Activity(Theme = "@style/Theme.Splash", Icon = "@drawable/icon", MainLauncher = true, NoHistory = true)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // No layout is set, so only the theme's background shows before MainActivity opens.
            StartActivity(typeof(MainActivity));
        }


    }
}
