// The home page, the logins (home form and LoginPage), welcome, main and side menus, language, session and logout.
using System;
using System.Collections.Generic;
using System.Linq;
using IMPClient.Config;
using IMPClient.ViewModel;
using IMPClient.Views;
using IMPClient_V1._0;
using IMPClient_V1._0.Views;
using IMPClient_V1._0.Views.ExtraMenu;
using IMPClient_V1._0.Views.Login;
using IMPClient_V1._0.Views.Services;
using Xamarin.Forms;
using Xunit;

namespace IMPClient.Tests
{
    /// <summary>
    /// Each test starts the app against the local test server. It checks both the page on top and
    /// what the server recorded, such as users, balances, bills, transactions and locations.
    /// </summary>
    public class HomeAndLoginTests : AppTest
    {
        // ---- start, sign-in, menus, language and session ----

        [Fact]
        public void StartShowsTheConfiguredHomePageWithTheServersHomeMenu()
        {
            // With the server stopped before Start, the first menu request fails, so the page must
            // show its time-out text and a Reload. Reload then retries against the restarted
            // server.
            StopServer();
            Start();
            Assert.IsType<HomePageWithSignIn>(Top);
            Assert.Contains("انتهاء مهلة الاتصال بالشبكة", Shown());                     // no server: the time-out message and Reload
            StartServer();
            Press("Reload");
            var shown = Shown();
            Assert.DoesNotContain("Reload", shown);
            foreach (var item in Server.Home.Skip(1)) Assert.Contains(item.AR, shown);   // Arabic first; the heading record is dropped
            Assert.DoesNotContain(Server.Home[0].AR, shown);
        }

        [Fact]
        public void HomeMenuItemsOpenTheirWebPageAndTheLoginPage()
        {
            Start();
            Choose("أسعار العملات");
            var web = Assert.IsType<WebViewPage>(Top);
            // The page text is read through Ui.Get so the WebView is touched on the UI thread.
            Assert.Contains("USD", Ui.Get(() => All(web).OfType<WebView>().Single().PageText));
            Press("رجوع");
            Assert.IsType<HomePageWithSignIn>(Top);
            Choose("تسجيل الدخول");
            Assert.IsType<LoginPage>(Top);
        }

        [Fact]
        public void SigningInOnTheHomePageShowsTheWelcomePage()
        {
            User("ahmad").Password = "12&3 4";                                          // sent as typed from this form
            Start();
            Type("username", "ahmad"); Type("butPassword", "12&3 4"); Click("LoginButton");
            Assert.IsType<WelcomePage>(Top);
            Assert.Contains("Welcome.. Ahmad Saleh", Shown());
            // The seeded last visit must change. An unchanged value would mean only the page
            // accepted the login.
            Assert.NotEqual("2024-05-01 09:30", User("ahmad").LastVisit);                // the server took the login
            Press("OK");
            Assert.Contains("Bills", Shown());                                           // the menus are asked with the same password
        }

        [Fact]
        public void LoggingInWithTheEncryptedPasswordLeadsThroughWelcomeToTheMainAndSideMenus()
        {
            User("ahmad").LocAtTransaction = "1";                                       // connect answers 0#0#1#0#0: the default server
            Start();
            LogIn("ahmad", "1234");
            Assert.IsType<WelcomePage>(Top);
            Assert.Contains("Your user name : ahmad", Shown());
            // The key is the configured EncryptKey with "#" replaced by the user name, so each
            // user has their own key. The query must also carry LangID=2 and PasswordEncrypted=1.
            Assert.Contains(Ui.Requests, r => r.Contains("login.aspx?LangID=2&PasswordEncrypted=1&username=ahmad&password=" + ImpServer.Program.Encrypt("1234", "Imp@ahmad2017") + "&"));
            Assert.NotEqual("2024-05-01 09:30", User("ahmad").LastVisit);
            Press("OK");
            Assert.IsType<MainMenuPage>(Top);
            // The application's root page is replaced as well, not only the top of the stack.
            Assert.IsType<MainPageCS>(Application.Current.MainPage);
            var menu = Shown();
            foreach (var m in new[] { "Bills", "Orders", "Accounts", "Settings" }) Assert.Contains(m, menu);
            Tap(Find<Image>("OnpenMaster"));
            Assert.IsType<MasterPageCS>(Top);
            var side = Shown();
            // The side menu heading is the display name, a newline, then the user name in
            // brackets.
            foreach (var s in new[] { "Ahmad Saleh\n (ahmad)", "Bills", "Water bill", "Accounts", "Statement", "Change password", "Logout" }) Assert.Contains(s, side);
        }

        [Fact]
        public void AMissingUserNameOrARefusedPasswordIsToldAndNothingOpens()
        {
            Start();
            Click("LoginButton");                                                        // the home page's own form, empty
            Assert.Equal("ادخل اسم المستخدم", Ui.Answer(true).Message);
            Choose("تسجيل الدخول");
            Click("LoginButton");
            Assert.Equal("ادخل اسم المستخدم", Ui.Answer(true).Message);
            Type("username", "ahmad"); Type("butPassword", "9999"); Click("LoginButton");
            Assert.Equal("اسم المستخدم أو كلمة المرور غير صحيحة", Ui.Answer(true).Message); // the server's own message
            Assert.IsType<LoginPage>(Top);
            // A refused login is an answer from the server, not an error: nothing is logged in
            // Ui.Errors.
            Assert.Empty(Ui.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]   // the home page's own sign-in form
        public void AnExpiredPasswordIsChangedThenTheUserIsLoggedOutAndTheNewOneWorks(bool onHomePage)
        {
            Start();
            if (!onHomePage) Choose("تسجيل الدخول");
            Type("username", "omar"); Type("butPassword", "0000"); Click("LoginButton");
            var change = Assert.IsType<SecondInputParameters>(Top);
            var entries = Ui.Get(() => All(change).OfType<Entry>().ToList());
            // Entry order matters: the first entry takes the old password, the second the new one.
            Ui.Do(() => { entries[0].Text = "0000"; entries[1].Text = "4321"; });
            Ok();
            Ui.Answer(true);                                                             // confirm
            Assert.Contains(onHomePage ? "تم تغيير كلمة المرور" : "Your password has been changed", Ui.Answer(true).Message);   // in the form's language
            Assert.IsType<HomePageWithSignIn>(Top);
            Assert.Equal("4321", User("omar").Password);
            Assert.False(User("omar").Expired);
            // After the LoginPage path the app is left in English, so the home menu item reads
            // "Sign in".
            if (!onHomePage) Choose("Sign in");
            Type("username", "omar"); Type("butPassword", "4321"); Click("LoginButton");
            Assert.IsType<WelcomePage>(Top);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]   // the GPS off: she logs in without a position
        public void SaraGetsHerDefaultServicePageAndHerLoginPositionIsSent(bool gps)
        {
            if (!gps) Environment.SetEnvironmentVariable("IMP_GPS", null);
            Start();
            LogIn("sara", "5678");
            var page = Assert.IsType<DefautlServicePage>(Top);
            Assert.Contains("Your default service page", Ui.Get(() => All(page).OfType<WebView>().Single().PageText));
            Assert.Contains(Ui.Requests, r => r.Contains("Default.aspx?ServiceID=0108&Username=sara&Password=" + ImpServer.Program.Encrypt("5678", "Imp@sara2017") + "&CustomerID=1002&"));
            App.SesstionNow = new SessionClass().getTime() - 30;                         // idle: the main menu asks first and waits
            Ok();
            // The question stays open and the page stays put until it is answered.
            Assert.NotNull(Ui.OpenAlert);
            Assert.IsType<DefautlServicePage>(Top);
            Ui.Answer(true);
            Assert.IsType<HomePageWithSignIn>(Top);
            if (!gps) { Assert.Empty(Server.Locations); return; }
            var at = Assert.Single(Server.Locations);
            Assert.Equal(("sara", "login"), (at.UserName, at.LocationFrom));
            // the app writes the numbers in the culture it has just set (Arabic decimal mark "٫")
            Assert.Equal((31.95, 35.91), (Number(at.Latitude), Number(at.Longitude)));
        }

        [Fact]
        public void TheMainMenuOpensASubMenuOfServicesAndTheOrderSubMenu()
        {
            SignIn("ahmad", "1234");
            Choose("Bills");
            Assert.IsType<SubMenuPage>(Top);
            var services = Shown();
            // Only services whose Parent is "01" belong under Bills. Statement has another parent
            // and must be absent.
            foreach (var s in Server.Services.Where(s => s.Parent == "01")) Assert.Contains(s.EN, services);
            Assert.DoesNotContain("Statement", services);
            Tap(Find<Label>("backLabel"));
            Choose("Orders");
            Assert.IsType<ServicesAccountsPage>(Top);
            var orders = Shown();
            Assert.Contains("Cards", orders);
            Assert.Contains("Cheques", orders);
        }

        [Fact]
        public void ChangingTheSystemLanguageThroughItsServiceChangesItOnTheServer()
        {
            SignIn("ahmad", "1234");
            Choose("Settings");
            Choose("System language");
            Assert.IsType<SecondInputParameters>(Top);
            Press("Arabic");
            Ok();
            Ui.Answer(true);                                                             // confirm
            Assert.Contains("لغة النظام الآن العربية", Ui.Answer(true).Message);
            Assert.Equal("2", User("ahmad").LangID);
        }

        [Fact]
        public void TheLanguageSwitchReloadsTheMenusInTheOtherLanguage()
        {
            Start();
            // The label toggles the language. A second tap brings back the Arabic menu and header.
            Tap(Find<Label>("LangLabel"));
            Assert.Contains("Exchange rates", Shown());
            Assert.Equal("Main Menu", Find<Label>("labelHeader").Text);
            Tap(Find<Label>("LangLabel"));
            Assert.Contains("أسعار العملات", Shown());
            LogIn("ahmad", "1234");
            Press("OK");
            // For a user logged in in English, this item switches the menus to Arabic without a
            // new login.
            Choose("English / عربي");
            var menu = Shown();
            Assert.Contains("الفواتير", menu);
            Assert.DoesNotContain("Bills", menu);
        }

        [Fact]
        public void AnOldSessionTimesOutAtTheNextStepAndLogsOut()
        {
            SignIn("ahmad", "1234");
            App.SesstionNow = new SessionClass().getTime() - 30;                         // 30 minutes ago
            Choose("Bills");
            var alert = Ui.Answer(true);
            Assert.Equal("Session Timeout", alert.Title);
            Assert.IsType<HomePageWithSignIn>(Top);
            // After the timeout, -1 marks that no session is open.
            Assert.Equal(-1, App.SesstionNow);
        }

        [Fact]
        public void LoggingOutFromTheMainMenuShowsTheHomePageAgain()
        {
            SignIn("ahmad", "1234");
            Tap(Find<Label>("logoutLabel"));
            Assert.Equal("Are Sure you Want Exit?", Ui.Answer(true).Message);
            Assert.IsType<HomePageWithSignIn>(Top);
            // Logging out clears the user name to an empty string.
            Assert.Equal("", App.UserName);
            Assert.Contains("Exchange rates", Shown());                                  // in the user's language
        }

        // ---- the session clock and the saved user name ----

        [Theory]
        [InlineData(5, false)]    // still open
        [InlineData(65, true)]    // over an hour: timed out, not 5 minutes
        public void TheSessionCountsTheMinutesSinceTheLastStep(int minutesAgo, bool timedOut)
        {
            // The 30-minute tests above already time out, so the limit lies between 5 and 30
            // minutes.
            App.SesstionNow = new SessionClass().getTime() - minutesAgo;
            int started = App.SesstionNow;
            Assert.Equal(timedOut, new SessionClass().SesstionCheck());
            // A timed-out session leaves SesstionNow as it was. An open one moves it to the
            // current time.
            Assert.Equal(timedOut, App.SesstionNow == started);                          // an open session is renewed
        }

        [Fact]
        public void ASavedUserNameIsShownOnTheNextLoginPage()
        {
            Start();
            Choose("تسجيل الدخول");
            // The switch is set on the UI thread before typing. Its state must survive logout
            // together with the user name.
            Ui.Do(() => Top.FindByName<Switch>("IsSaved").IsToggled = true);
            Type("username", "ahmad"); Type("butPassword", "1234"); Click("LoginButton");
            Press("OK");
            Tap(Find<Label>("logoutLabel"));
            Ui.Answer(true);
            Choose("Sign in");
            Assert.Equal("ahmad", Find<Entry>("username").Text);
            Assert.True(Find<Switch>("IsSaved").IsToggled);
        }

        // ---- helpers ----

        static ImpServer.User User(string name) { return Server.Users.Single(u => u.Username == name); }

        /// <summary>
        /// The Arabic decimal separator is swapped for "." before invariant parsing, so "31٫95"
        /// reads as 31.95.
        /// </summary>
        static double Number(string text) { return double.Parse(text.Replace("٫", "."), System.Globalization.CultureInfo.InvariantCulture); }
    }
}
