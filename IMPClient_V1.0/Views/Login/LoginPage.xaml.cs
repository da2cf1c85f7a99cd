/*
 * Builds the login screen from configuration keys and a language ID, then signs in over two calls:
 * Connect by user name, which returns comma-separated status, server and location flags, then
 * userLogin with the password, optionally encrypted. The AccountInfo array carries the user name,
 * password, server key, customer ID and language from the constructor through Login_Click to
 * whichever page takes over. After a successful login, response fields choose the next page: a
 * password-expiry page pushed modally, a configured default service page, a main menu or a welcome
 * page. The back button replaces the main page with a home page picked by the "HomeMenu" key.
 */
using IMPClient.Config;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using IMPClient_V1._0.ViewModel;
using IMPClient_V1._0.Views.ExtraMenu;
using IMPClient_V1._0.Views.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IMPClient_V1._0.Views.Login
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Language selector from the constructor: 1 picks English texts and any other value picks
        /// Arabic. It is also sent to userLogin and GetAdditionalData.
        /// </summary>
        int langId;
        /// <summary>
        /// Fifteen-slot array handed to later pages. Slots used here: 0 user name, 1 password as
        /// sent, 2 server key, 3 customer ID, 4 language. Slots 5, 6, 7 and 9 are filled only on
        /// the expired-password path. Slot 4 starts as the constructor's language ID and is
        /// replaced by response field 40 after login.
        /// </summary>
        string[] AccountInfo = new string[15];
        /// <summary>
        /// Validation messages, set only by the language constructor; the parameterless constructor
        /// leaves them null.
        /// </summary>
        string USERMSG, PASSMSG;

        /// <summary>
        /// Loads the XAML only, leaving langId at 0, AccountInfo[4] null and no texts, styles or
        /// messages applied.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-centres both entries each time the page appears, as the constructor does once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            username.HorizontalTextAlignment = TextAlignment.Center;
            butPassword.HorizontalTextAlignment = TextAlignment.Center;
        }

        /// <summary>
        /// Filled only when the Connect response asks for a login location; read later only when
        /// RunLocationTOLogin is true.
        /// </summary>
        private Plugin.Geolocator.Abstractions.Position position = null;
        public LoginPage(int langID)
        {
            InitializeComponent();
            // The whole setup sits in one try with an empty catch, so an exception at any step (a
            // non-numeric font size, a bad hex colour) silently skips every step after it.
            try
            {
                langId = langID;
                AccountInfo[4] = langID.ToString();
                // Any LoginImage value other than "-1" selects the iOS image.
                if (!App.LoginImage.Equals("-1"))
                    LoginIcon.Source = "loginimageios.png";
                else
                    LoginIcon.Source = "loginimage.png";


                // The switch is restored before the Toggled handler is attached, so restoring it
                // does not write the setting back.
                if (Helpers.Settings.IsSaveUseranme)
                {
                    username.Text = Helpers.Settings.UserName;
                    IsSaved.IsToggled = true;
                }
                // Saves the switch state as soon as it changes; the user name itself is stored
                // only when Login_Click runs.
                IsSaved.Toggled += delegate {
                    Helpers.Settings.IsSaveUseranme = IsSaved.IsToggled;
                };

                lblSaveName.Text =
                langID == 1 ? new ConfigClass().GetKey("SaveUserNameLabelEN") : new ConfigClass().GetKey("SaveUserNameLabelAR");
                lblSaveName.Style = (Style)Application.Current.Resources["labelStyle"];
                // An empty key falls back to "16". This label reads the RegisterNewUser size and
                // colour keys, the same keys as the new-user label.
                lblSaveName.FontSize = int.Parse(string.IsNullOrEmpty(new ConfigClass().GetKey("RegisterNewUserFontSize")) ? "16" : new ConfigClass().GetKey("RegisterNewUserFontSize"));
                lblSaveName.TextColor = Color.FromHex(new ConfigClass().GetKey("RegisterNewUserTextColor"));


                lblForgatePassword.Text =
                langID == 1 ? new ConfigClass().GetKey("ForgatePasswordLabelEN") : new ConfigClass().GetKey("ForgatePasswordLabelAR");
                lblForgatePassword.Style = (Style)Application.Current.Resources["labelStyle"];
                lblForgatePassword.FontSize = int.Parse(string.IsNullOrEmpty(new ConfigClass().GetKey("ForgatePasswordFontSize")) ? "16" : new ConfigClass().GetKey("ForgatePasswordFontSize"));
                lblForgatePassword.TextColor = Color.FromHex(new ConfigClass().GetKey("ForgatePasswordTextColor"));


                lblNewUser.Text =
                langID == 1 ? new ConfigClass().GetKey("RegisterNewUseLabelEN") : new ConfigClass().GetKey("RegisterNewUseLabelAR");
                lblNewUser.Style = (Style)Application.Current.Resources["labelStyle"];
                lblNewUser.FontSize = int.Parse(string.IsNullOrEmpty(new ConfigClass().GetKey("RegisterNewUserFontSize")) ? "16" : new ConfigClass().GetKey("RegisterNewUserFontSize"));
                lblNewUser.TextColor = Color.FromHex(new ConfigClass().GetKey("RegisterNewUserTextColor"));


                LoginButton.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("LoginButtonBackGroundColor")); 
                LoginButton.TextColor = Color.FromHex( new ConfigClass().GetKey("LoginButtonTextColor"));

                username.Style = (Style)Application.Current.Resources["EnteryStyle"];
                butPassword.Style = (Style)Application.Current.Resources["EnteryStyle"];
                LoginButton.Style = (Style)Application.Current.Resources["newbuttonStyle"];

                username.HorizontalTextAlignment = TextAlignment.Center;
                butPassword.HorizontalTextAlignment = TextAlignment.Center;
                // Both branches set identical bilingual placeholders; only the validation messages
                // and the button text differ.
                if (langID == 1)
                {
                    USERMSG = "Please Enter User Name"; PASSMSG = "Please Enter Password";
                    username.Placeholder = "User Name / اسم المستخدم";
                    butPassword.Placeholder = "Password / كلمة المرور";
                    LoginButton.Text = "Login";
                }
                else
                {
                    USERMSG = "ادخل اسم المستخدم"; PASSMSG = "ادخل كلمة المرور";
                    username.Placeholder = "User Name / اسم المستخدم";
                    butPassword.Placeholder = "Password / كلمة المرور";
                    LoginButton.Text = "تسجيل الدخول";
                }

                // Stays empty unless the before-login data yields a path, so the embedded image is
                // the fallback.
                string LoginBackGround = "";
                // OnColor is set first inside this try, so a bad "color" value also skips reading
                // the background. Malformed data (no '#') throws here and leaves LoginBackGround
                // empty.
                try
                {
                    IsSaved.OnColor=Color.FromHex(new ConfigClass().GetKey("color"));
                    // Uses App.AdditionalBoferLogin when it is non-empty; otherwise
                    // GetAdditionalData() is concatenated with "", which turns a null result into
                    // "".
                    string beforeLoginData = string.IsNullOrEmpty(App.AdditionalBoferLogin) == true ?
                      App.GetAdditionalData()+"" : App.AdditionalBoferLogin;
                    // Takes the part before the first '$', then the text after its first '#'.
                    // Example: "a#bg.png$rest" gives "bg.png".
                    LoginBackGround = string.IsNullOrEmpty(beforeLoginData) ? "" : beforeLoginData.Split('$')[0].Split('#')[1];
                }
                catch (Exception) { }
                if (!string.IsNullOrEmpty(LoginBackGround) && !LoginBackGround.Equals("-1"))
                {
                    // A path starting with "http" is used as is. Otherwise it is appended to the
                    // config value stored under the key that "urlMode" names.
                    LoginBg.Source =
                        ImageSource.FromUri(new Uri(LoginBackGround.StartsWith("http") ? LoginBackGround : new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + LoginBackGround));
                }
                else
                {
                    LoginBg.Source = ImageSource.FromResource("IMPClient_V1._0.Images.LoginBackground.png");
                }

                // Empty flags default to "0" and only exactly 1 shows a section. A non-numeric
                // flag throws into the outer catch, leaving all three sections at their XAML
                // visibility.
                int EnableSaveUserName = Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("EnableSaveUserName")) ? "0" : new ConfigClass().GetKey("EnableSaveUserName"));
                int EnableRegisterNewUser= Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("EnableRegisterNewUser")) ? "0" : new ConfigClass().GetKey("EnableRegisterNewUser"));
                int EnableForgatePassword = Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("EnableForgatePassword")) ? "0" : new ConfigClass().GetKey("EnableForgatePassword"));

                SaveNameStack.IsVisible = EnableSaveUserName == 1 ?true:false;
                ForgatePasswordStack.IsVisible = EnableForgatePassword == 1 ? true : false ;
                NewUserStack.IsVisible = EnableRegisterNewUser == 1 ? true : false ;


            }
            catch (Exception) { }
        }

        /// <summary>
        /// Validates the entries, runs Connect to choose a server and location options, logs in,
        /// then replaces the main page. Every exception only stops the spinner, with no alert.
        /// </summary>
        async void Login_Click(object sender, EventArgs args)
        {
            try
            {
                // Both checks return before the spinner starts; their alerts use AccountInfo[4] as
                // the language.
                if (string.IsNullOrEmpty(username.Text))
                {
                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, USERMSG, new txtClass(AccountInfo[4]).okBtn);
                    username.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(butPassword.Text))
                {
                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, PASSMSG, new txtClass(AccountInfo[4]).okBtn);
                    butPassword.Focus();
                    return;
                }

                // Always true at this point, because both empty cases have already returned.
                if (!string.IsNullOrEmpty(username.Text) &&
                !string.IsNullOrEmpty(butPassword.Text))
                {
                    try
                    {

                        // The name is stored only while the switch is on; turning the switch off
                        // does not clear a stored name.
                        if (IsSaved.IsToggled)
                        {
                            Helpers.Settings.UserName = username.Text;
                        }

                        load.IsRunning = true;
                        bool RunLocationTOLogin = false;
                        RestClient_API client = new RestClient_API();
                        // Connect goes to the "urlMode" value; the client is repointed to
                        // AccountInfo[2] once the server is known.
                        client.setUrl(new ConfigClass().GetKey("urlMode"));

                        string version = new ConfigClass().GetKey("Version");
                        // Field 0 "00" means success. Field 1 is either "0" or '#'-separated
                        // parts: [0] a server key, or "0" for the default; [1] a login-location
                        // flag; [2] a transaction-location flag; [3] a call flag, with [4] as
                        // App.Call's integer argument. Example: "00,srvB#1#0#0#0" sets
                        // AccountInfo[2] to "srvB", calls getLocation and fetches a position.
                        var Connect = (await client.Connect(username.Text)).Split(',');
                        if (Connect[0].Equals("00"))
                        {
                            if (!Connect[1].Equals("0"))
                            {
                                // AccountInfo[2] is assigned before the flags are read. If later
                                // parts are missing or the GPS call fails, the catch keeps that
                                // server and login goes on, with RunLocationTOLogin still false.
                                try
                                {
                                    string[] servers = Connect[1].Split('#');
                                    if (!servers[0].Equals("0"))
                                        AccountInfo[2] = servers[0];
                                    else
                                        AccountInfo[2] = new ConfigClass().GetKey("urlMode");
                                    if (servers[1].Equals("1") ||
                                        servers[2].Equals("1") ||
                                        servers[3].Equals("1"))
                                        new ConvertResponse().getLocation();
                                    if (servers[3].Equals("1"))
                                        App.Call(Convert.ToInt32(servers[4]));
                                    if (servers[2].Equals("1"))
                                        App.RunTransactionLocation = true;
                                    if (servers[1].Equals("1"))
                                    {
                                        Plugin.Geolocator.Abstractions.IGeolocator locator = Plugin.Geolocator.CrossGeolocator.Current;
                                        // Asks for 50-metre accuracy and waits up to 10,000 ms. A
                                        // timeout throws into the catch, so the flag below stays
                                        // false.
                                        locator.DesiredAccuracy = 50;
                                        position = await locator.GetPositionAsync(timeoutMilliseconds: 10000);
                                        RunLocationTOLogin = true;
                                    }
                                }
                                catch (Exception) { }
                            }
                            else
                                AccountInfo[2] = new ConfigClass().GetKey("urlMode");
                            // Every call from here on, including the location post, uses the
                            // chosen server.
                            client.setUrl(AccountInfo[2]);

                            string EncryptKey = new ConfigClass().GetKey("EncryptKey");
                            // An empty PasswordIsEncrypt key means 1, so encryption is on unless
                            // configured off. Each '#' in EncryptKey is replaced by the user name,
                            // so "K#" with user "sam" gives the key "Ksam".
                            int isPasswordEncrypted = string.IsNullOrEmpty(new ConfigClass().GetKey("PasswordIsEncrypt")) ? 1 : int.Parse(new ConfigClass().GetKey("PasswordIsEncrypt"));
                            string MyPassword = butPassword.Text; 
                            if (isPasswordEncrypted == 1)
                                MyPassword = Crypto.Encrypt(butPassword.Text, EncryptKey.Replace("#", username.Text));

                            // The encryption flag rides along as an extra query parameter appended
                            // to the language argument.
                            string Response = await client.userLogin(username.Text, MyPassword, version, langId + "&PasswordEncrypted=" + isPasswordEncrypted);
                            // welcome and SystemInfo below are both splits of the same response on
                            // commas. AccountInfo[1] holds the password exactly as sent, encrypted
                            // or not.
                            var welcome = Response.Split(',');
                            AccountInfo[0] = username.Text;
                            AccountInfo[1] = MyPassword;
                            AccountInfo[4] = langId + "";

                            // "0" in field 0 means success; otherwise field 1 holds the message to
                            // show.
                            if (welcome[0].Equals("0"))
                            {
                                try
                                {
                                    // Receives the password as typed, not MyPassword. A failure
                                    // leaves an empty string, which later sends login to the menu
                                    // branch.
                                    App.AdditionalString = await client
                                             .GetAdditionalData(username.Text, butPassword.Text, langId + "");

                                }
                                catch (Exception)
                                {
                                    App.AdditionalString = "";
                                }

                                load.IsRunning = false;
                                string[] SystemInfo = Response.Split(',');
                                App.FullName = welcome[2];
                                App.Tel = welcome[3];
                                App.UserName = AccountInfo[0];
                                
                                // Set before AccountInfo[4] is overwritten, so SystemLang keeps
                                // the language the page was opened with.
                                App.SystemLang = AccountInfo[4];

                                // Field 36 is stored as the customer ID. Field 40 replaces the
                                // language, and only "1" maps to "en"; anything else becomes "ar".
                                AccountInfo[3] = SystemInfo[36];
                                AccountInfo[4] = SystemInfo[40];
                                string Lang = "";
                                if (AccountInfo[4].Equals("1"))
                                    Lang = "en";
                                else
                                    Lang = "ar";

                              
                                // Sets the default culture for threads that have not set their
                                // own.
                                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(Lang);
                               
                                // position is non-null here, because the flag is set only after
                                // GetPositionAsync returns.
                                if (RunLocationTOLogin)
                                {
                                    string data = "UserName=" + AccountInfo[0] +
                                        "&FullName=" + welcome[2] + "&longitude=" + position.Longitude +
                                        "&latitude=" + position.Latitude + "&Time=" + position.Timestamp +
                                        "&Tel=" + welcome[3] + "&LocationFrom=login&transactionID=0";
                                    await client.setUserLocation(data);
                                }
                                App.SesstionNow = new SessionClass().getTime();
                                // Field 38 "-1" pushes the password-expiry page modally over this
                                // page. It fills the fixed slot values shown and resets the server
                                // key to the "urlMode" value.
                                if (welcome[38].Equals("-1"))
                                {
                                    App.IsPasswordExpared = true;
                                    AccountInfo[5] = "0520";
                                    AccountInfo[6] = "";
                                    AccountInfo[9] = "95";
                                    AccountInfo[3] = SystemInfo[36];
                                    AccountInfo[7] = "00000101000";
                                    AccountInfo[2] = new ConfigClass().GetKey("urlMode");
                                    SecondInputParameters page = new SecondInputParameters(AccountInfo);

                                    await Navigation.PushModalAsync(page);
                                }
                                else
                                {



                                    // Reads the default page from AdditionalString. Example:
                                    // "00,x$12%page.aspx#y" gives ServiceID "12" and defaulturl
                                    // "page.aspx". ServiceID "-1", an empty URL or malformed data
                                    // (caught) leaves IsSetDefultPage false.
                                    string ServiceID = "";
                                    string defaulturl = "";

                                    bool IsSetDefultPage = false;

                                    try
                                    {
                                        if (!string.IsNullOrEmpty(App.AdditionalString))
                                        {
                                            var result = App.AdditionalString.Split(',');
                                            if (result[0].Equals("00"))
                                            {
                                                if (!string.IsNullOrEmpty(result[1]))
                                                {
                                                    var defaultPage = result[1].Split('$')[1].Split('#')[0].Split('%');

                                                    ServiceID = defaultPage[0];
                                                    defaulturl = defaultPage[1];

                                                    if (!ServiceID.Equals("-1") && !string.IsNullOrEmpty(defaulturl))
                                                        IsSetDefultPage = true;
                                                    else
                                                        IsSetDefultPage = false;
                                                }
                                                else
                                                    IsSetDefultPage = false;
                                            }
                                            else
                                                IsSetDefultPage = false;
                                        }
                                        else
                                            IsSetDefultPage = false;
                                    }
                                    catch (Exception) { }

                                    if (IsSetDefultPage)
                                    {
                                        // Only the user name and password are escaped. Customer ID
                                        // and LangID come from response fields 36 and 40, and
                                        // AccountID is fixed at 0.
                                        var query = "?ServiceID=" + ServiceID + "&Username=" + Uri.EscapeDataString(AccountInfo[0]) +
                                                "&Password=" + Uri.EscapeDataString(AccountInfo[1]) + "&CustomerID=" + SystemInfo[36] + "&AccountID=0" +
                                                "&LangID=" + SystemInfo[40];

                                        // The base URL is the config value stored under the server
                                        // key in AccountInfo[2].
                                        var page = new DefautlServicePage(AccountInfo,
                                            new ConfigClass().GetKey(AccountInfo[2]) + defaulturl + query);
                                        NavigationPage.SetHasNavigationBar(page, false);
                                        // Replacing MainPage drops the login page, so back
                                        // navigation cannot return to it.
                                        Application.Current.MainPage = new NavigationPage(page);
                                    }
                                    else
                                    {

                                        // A loginInfo of "0" goes straight to a menu, and any
                                        // other value shows WelcomePage with the full response.
                                        // MainMenuWithMasterDetails "1" sets the master-detail
                                        // page as root without a NavigationPage wrapper.
                                        if (new ConfigClass().GetKey("loginInfo").Equals("0"))
                                        {
                                            if (new ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
                                            {
                                                var mainPage = new IMPClient.Views.MainPageCS(AccountInfo, false);
                                                Application.Current.MainPage = mainPage;
                                            }
                                            else
                                            {
                                                var mainMenuPage = new MainMenuPage(AccountInfo, false);
                                                NavigationPage.SetHasNavigationBar(mainMenuPage, false);
                                                Application.Current.MainPage = new NavigationPage(mainMenuPage);
                                            }
                                        }
                                        else
                                        {
                                            // The session time is set again just before the
                                            // welcome page is built.
                                            App.SesstionNow = new SessionClass().getTime();
                                            var page = new WelcomePage(Response, AccountInfo);
                                            NavigationPage.SetHasNavigationBar(page, false);
                                            Application.Current.MainPage = new NavigationPage(page);
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // If the response has no comma, welcome[1] throws and the outer
                                // catch ends the attempt with no alert.
                                load.IsRunning = false;
                                await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, welcome[1], new txtClass(langId + "").okBtn);
                            }
                            
                        }
                        else
                        {
                            load.IsRunning = false;
                            // On a failed Connect, field 1 carries the message to show.
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, Connect[1], new txtClass(langId + "").okBtn);
                        }

                    }
                    catch (Exception)
                    {
                        load.IsRunning = false;
                    }
                    
                }
            }
            catch (Exception)
            {
                load.IsRunning = false;
            }
        }

        /// <summary>
        /// A URL containing "http" anywhere is kept as is. Otherwise it is prefixed with the base
        /// URL found through the "urlMode" value and opened in a modal web view.
        /// </summary>
        async void NewUser_Clicked(object sender, EventArgs e)
        {
            string url = new ConfigClass().GetKey("RegisterNewUseUrl");
            url = url.Contains("http") ? url : new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + url;
            var webViewPage = new WebViewPage(url, langId + "");
            await Navigation.PushModalAsync(webViewPage);
        }
        async void ForgatePassword_Clicked(object sender, EventArgs e)
        {
            string url = new ConfigClass().GetKey("ForgatePasswordUrl");

            // Uses the same absolute-or-prefixed rule as the registration link.
            url = url.Contains("http") ? url : new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + url;
            var webViewPage = new WebViewPage(url , langId + "");
            await Navigation.PushModalAsync(webViewPage);
        }

        /// <summary>
        /// Always returns true, which suppresses the default back action. If HomeMenu is not "1",
        /// "2" or "3", pressing back does nothing. Each home page receives 2 as its first argument.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
          string  HomeMenuNum = new ConfigClass().GetKey("HomeMenu");
              if(HomeMenuNum.Equals("2"))
                {
                    var page = new HomePageWithSignIn(2);
                    NavigationPage.SetHasNavigationBar(page, false);
                    Application.Current.MainPage = new NavigationPage(page);
                }
                else if (HomeMenuNum.Equals("3"))
                {
                    var page = new HomeWithSignButtonPage(2,false);
                    NavigationPage.SetHasNavigationBar(page, false);
                    Application.Current.MainPage = new NavigationPage(page);
                }
                else if (HomeMenuNum.Equals("1"))
                {
                    var page = new HomePage(2,false);
                    NavigationPage.SetHasNavigationBar(page, false);
                    Application.Current.MainPage = new NavigationPage(page);
                }
            });

            return true;
        }

    }
}
