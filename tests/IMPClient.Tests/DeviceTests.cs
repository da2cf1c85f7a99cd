// The Android head: the splash and MainActivity, the GPS check, the orientation answers.
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using ActivityLauncher = Android.App.ActivityLauncher;
using Android.Content.PM;
using IMPClient.ViewModel;
using IMPClient_V1._0;
using IMPClient_V1._0.Droid;
using IMPClient_V1._0.Views;
using IMPClient_V1._0.Views.Services;
using Xamarin.Forms;
using Xunit;

namespace IMPClient.Tests
{
    public class DeviceTests : AppTest
    {
        // MainActivity created as Android creates it (OnCreate); Forms.Init puts in the console platform, the test's goes back
        class Phone : MainActivity
        {
            /// <summary>
            /// The bundle is null, as on a first start with no saved state.
            /// </summary>
            public Phone() { OnCreate(null); }
        }

        Phone Launch()
        {
            Phone phone = null;
            // This runs inside Ui.Do, so OnCreate runs on the harness's UI thread and has settled
            // before the activity is returned.
            Ui.Do(() => { phone = new Phone(); Device.PlatformServices = Ui; });
            return phone;
        }

        [Fact]
        public void TheSplashStartsMainActivityWhichLoadsTheAppAndShowsTheHomePage()
        {
            var keyboard = Console.In;
            Console.SetIn(new StreamReader(new AnonymousPipeServerStream(PipeDirection.In)));   // nobody types on the phone
            var phone = new Thread(() => ActivityLauncher.Run(typeof(MainActivity).Assembly)) { IsBackground = true };
            try
            {
                phone.Start();
                // AppTest resets AdditionalBoferLogin to "", so a non-empty value means OnStart
                // fetched it during this test. Both conditions must hold within 30 seconds.
                Assert.True(SpinWait.SpinUntil(() => Output.Contains("أسعار العملات") && App.AdditionalBoferLogin != "", TimeSpan.FromSeconds(30)),
                    "the home menu was not shown:\n" + Output);
                // Posting Quit ends ActivityLauncher.Run, so the phone thread can be joined. The
                // checks below read what it left behind.
                Xamarin.Forms.Platform.Android.UiLoop.Post(Xamarin.Forms.Platform.Android.UiLoop.Quit);
                Assert.True(phone.Join(TimeSpan.FromSeconds(30)), "the phone did not stop");
            }
            finally
            {
                // This puts back the harness's services, which the launched activity's Forms.Init
                // replaced, even when an assert above fails.
                Device.PlatformServices = Ui;
                Console.SetIn(keyboard);
            }
            var activity = Assert.IsType<MainActivity>(ActivityLauncher.Current);         // the splash handed over to MainActivity
            Assert.Same(activity, Forms.Context);
            Assert.Same(activity, ScreenshotShareManager.Activity);
            Assert.IsType<App>(Application.Current);
            Assert.IsType<HomePageWithSignIn>(Top);
            Assert.Contains("=== HomePageWithSignIn ===", Output);                        // the screen the device printed
            Assert.StartsWith("-1#Images/login_bg.png$ForgatePassword#1", App.AdditionalBoferLogin);        // OnStart fetched the before-login data
        }

        [Fact]
        public void TheGpsCheckOpensTheLocationSettingsOnlyWhenTheGpsIsOff()
        {
            Ui.Do(() => new ConvertResponse().getLocation());
            Assert.DoesNotContain("SETTINGS", Output);
            // AppTest sets IMP_GPS to a position. With the variable cleared, the check takes the
            // GPS to be off.
            Environment.SetEnvironmentVariable("IMP_GPS", null);
            Ui.Do(() => new ConvertResponse().getLocation());
            Assert.Contains("SETTINGS android.settings.LOCATION_SOURCE_SETTINGS", Output);
        }

        [Fact]
        public void MainActivityTurnsWithThePhoneOnlyWhileAPictureIsShown()
        {
            var phone = Launch();
            var picture = new ShowImagePage(new Image { Source = "receipt.png" });
            Ui.Do(() => Application.Current.MainPage.Navigation.PushModalAsync(picture));
            // While the picture is shown the activity follows the phone. After Back it is fixed to
            // Portrait again.
            Assert.Equal(ScreenOrientation.Unspecified, phone.RequestedOrientation);
            Ui.Do(() => ((Button)((StackLayout)((ScrollView)picture.Content).Content).Children[1]).SendClicked());   // its Back button
            Assert.Equal(ScreenOrientation.Portrait, phone.RequestedOrientation);
            Assert.IsType<HomePageWithSignIn>(Top);
        }
    }
}
