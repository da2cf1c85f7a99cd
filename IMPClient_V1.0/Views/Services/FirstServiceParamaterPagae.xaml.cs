/*
 * Builds a service-input form at runtime from a parameter list the server returns, then collects
 * the user's entries into strings that it passes on to the next page. The constructor styles the
 * page from configuration and calls CreateMainContent. That method fetches the service profile,
 * adds a label and control for each parameter to mainStack, and reads optional QR,
 * fingerprint-button and photo flags. Controls are stored in arrays indexed by the parameter's
 * position in the list, and GoButton_Clicked walks the same list in the same order to read them
 * back, so the two loops must stay in step. The results are written into AccountInfo[8] and
 * AccountInfo[9] before either AcountPage or SecondInputParameters is pushed, chosen by flag
 * characters in AccountInfo[7].
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using IMPClient.Views.Authentication;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using IMPClient.RestClinet;
using System.Net.Http;
using IMPClient.ViewModel;
using IMPClient.Config;
using IMPClient.Model;

namespace IMPClient_V1._0.Views.Services
{
    [XamlFilePath("Views\\Services\\FirstServiceParamaterPagae.xaml")]
    public partial class FirstServiceParamaterPagae : ContentPage
    {
        /// <summary>
        /// Input controls are indexed by parameter position t, so most slots stay null; only the
        /// array that matches each parameter's type gets that slot filled.
        /// </summary>
        Entry[] entry;
        Label[] label;
        DatePicker[] dataPicker;
        List<ServicesParametersInput> parameters;
        string[] Values = new string[15];
        Picker[] picker;
        Button[] button;
        /// <summary>
        /// Account and session values passed between pages. The indexes used here are [0] username,
        /// [2] the URL given to setUrl, [3] customer ID, [4] language ID ("1" selects English,
        /// anything else Arabic), [5] service ID, [6] account ID, [7] a flag string, [8] and [9]
        /// outputs of this page, and [10] header text.
        /// </summary>
        string[] AccountInfo = new string[15];
        string[] param = new string[10];
        /// <summary>
        /// Holds the selected date for each date parameter, at the same index t as dataPicker; it
        /// is seeded with the picker's initial date so an untouched picker still submits a value.
        /// </summary>
        DateTime[] date = new DateTime[10];
        /// <summary>
        /// Holds the value of each choice button, aligned with the button array by buttonIndex
        /// across all button groups.
        /// </summary>
        string[] lagID = new string[10];
        /// <summary>
        /// Holds the value of the most recently tapped choice button; it is empty until one is
        /// tapped and is submitted for every type 2 and type 5 parameter.
        /// </summary>
        string languageID = "";
        int indexOfEntery;
        int pekerIdex;
        /// <summary>
        /// Counts the buttons created so far across all button-type parameters, and also bounds the
        /// loop in button_Clicked.
        /// </summary>
        int buttonIndex;
        RestClient_API client = new RestClient_API();
        /// <summary>
        /// Set whenever the profile response contains '$', even if QR is not enabled in
        /// ExtraUrl[1].
        /// </summary>
        bool Qr;
        /// <summary>
        /// Set when QR is enabled but ExtraUrl[0] is empty; with no parameters, the page then shows
        /// a tappable QR image instead of the QR button.
        /// </summary>
        bool SecandQR;
        /// <summary>
        /// When set, GoButton_Clicked adds App.Base64 under the key Imagebase64.
        /// </summary>
        bool Photo;
        /// <summary>
        /// Holds the '$'-separated parts of the profile's second comma field; parts [1] (QR), [2]
        /// (fingerprint button) and [3] (photo) are enabled by the text "1".
        /// </summary>
        string[] ExtraUrl;

        /// <summary>
        /// Builds only the XAML; AccountInfo keeps its empty default and no form is fetched.
        /// </summary>
        public FirstServiceParamaterPagae()
        {
            InitializeComponent();
        }

        /// <summary>
        /// acountInfo must have at least 11 entries, since index 10 is read for the header text.
        /// </summary>
        public FirstServiceParamaterPagae(string[] acountInfo)
        {
            InitializeComponent();
            this.AccountInfo = acountInfo;
            // When the session check reports true, a dialog is queued on the main thread, and both
            // of its buttons log out, so the user cannot continue on this page.
            if (new SessionClass().SesstionCheck())
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AccountInfo[4]).sessionTitle, new txtClass(AccountInfo[4]).sessionbody,new txtClass(AccountInfo[4]).okBtn, "."))
                    {
                        new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                    }
                    else {
                        new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                    }
                });

            }
            // The value "-1" means there is no server header icon, so the bundled logo is used.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
            }
            bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            okLabel.Text = new txtClass(AccountInfo[4]).okBtn;
            backLabel.Text = new txtClass(AccountInfo[4]).backlabel;
            logoutLabel.Text = new txtClass(AccountInfo[4]).logout;
            // CreateMainContent is async void and is not awaited, so the styling below runs while
            // the profile request is still in flight; the form controls are added to mainStack
            // later.
            CreateMainContent();
            this.Logout.Clicked += Logout_Clicked;




            Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));
            labelHeader.Text = acountInfo[10];
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            okLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            backLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");

            MainMenuLabel.Text = new txtClass(acountInfo[4]).ServicesMenu;
            PhotoLabel.Text = new txtClass(acountInfo[4]).PhotoLabel;
            MainMenuLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            okLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            backLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            // An empty OtherPageIsColor setting counts as 0; only the value 1 applies the custom
            // page background.
            if (Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new ConfigClass().GetKey("OtherPageIsColor")) == 1)
            {
                backgroundPage.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));
            }
        }
        /// <summary>
        /// Gives the alignment for Arabic text: End on iOS, Start on Android and other platforms.
        /// English text uses Start directly.
        /// </summary>
        private static TextAlignment GetLabelDir()
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    return TextAlignment.End;

                case Xamarin.Forms.Device.Android:
                    return TextAlignment.Start;
                default:
                    return TextAlignment.Start;
            }
        }
        /// <summary>
        /// Fetches the service profile, parses it into parameters and adds a header label and
        /// control for each handled parameter to mainStack. Any exception from the request, the
        /// parsing or the index reads is caught and shown as an alert with its message.
        /// </summary>
        public async void CreateMainContent()
        {
            // The capacity of 50 bounds how many parameters and how many buttons the form can
            // hold.
            entry = new Entry[50];
            picker = new Picker[50];
            button = new Button[50];
            label = new Label[50];
            dataPicker = new DatePicker[50];
            try
            {
                load.IsRunning = true;
                parameters = new List<ServicesParametersInput>();
                RestClient_API client = new RestClient_API();
                client.setUrl(AccountInfo[2]);
                string serviceProfile = null;

                // The response is a comma-separated string whose first field is a status code.
                serviceProfile = await client.GetServiceProfile(Convert.ToInt32(AccountInfo[4]), 1, AccountInfo[6],
                    "95", AccountInfo[5], AccountInfo[0], new ConvertResponse().getCredintials(AccountInfo));
                load.IsRunning = false;
                string[] results = serviceProfile.Split(',');
                // Status "00" means success: field 1 holds the parameter definitions, from which
                // ConvertResponse builds the list.
                if (results[0].Equals("00"))
                {

                    load.IsVisible = false;
                    parameters = new ConvertResponse().GetServicesParametersInput(results[1]);
                    // The '$' test checks the whole response, but the split is of field 1.
                    // Example: if field 1 splits into "", "1", "0", "1", then QR is on with an
                    // empty first part, so SecandQR is set, the fingerprint button stays hidden
                    // and Photo is set.
                    if (serviceProfile.Contains("$"))
                    {
                        Qr = true;
                        ExtraUrl = results[1].Split('$');
                        // If there are fewer than four parts, these index reads throw, and control
                        // goes to the catch below.
                        if (ExtraUrl[1].Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(ExtraUrl[0]))
                            {
                                QRButton.IsVisible = true;
                            }
                            else
                            {
                                SecandQR = true;
                            }
                        }
                        if (ExtraUrl[2].Equals("1"))
                        {
                            FPButton.IsVisible = true;
                        }
                        if (ExtraUrl[3].Equals("1"))
                        {
                            Photo = true;
                        }
                    }
                    else
                    {
                        QRButton.IsVisible = false;
                        FPButton.IsVisible = false;
                    }
                }
                else if (results[0].Equals("-2"))
                {
                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle,
                                             results[1],
                                            new txtClass(AccountInfo[4]).okBtn);
                    await Navigation.PopModalAsync();
                }
                else
                {
                    // Any other status shows the raw response text on the page and leaves the form
                    // empty.
                    massegeNET.Text = serviceProfile;
                    load.IsVisible = false;
                }
                // t advances for every parameter, including those of unhandled types, so it equals
                // the parameter's position and matches the counter in GoButton_Clicked.
                int t = 0;
                int datePickerN = 0;
                int pickerN = 0;
                // When QR is enabled, there is no QR button and there are no parameters, the page
                // shows a tappable QR image two thirds of the screen width wide; tapping it opens
                // the scanner through QR_Clicked.
                if (SecandQR && parameters.Count == 0)
                {
                    Image img = new Image();
                    img.Source = "qrimage.png";
                    img.WidthRequest = (App.ScreenWidth / 3) * 2;
                    img.HeightRequest = (App.ScreenWidth / 3) * 2;
                    img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    img.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Label l = new Label();
                    l.HorizontalTextAlignment = TextAlignment.Center;
                    l.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                    // Language "1" shows English text; anything else shows Arabic.
                    if (AccountInfo[4].Equals("1"))
                    {
                        l.Text = "Press here";
                    }
                    else
                    {
                        l.Text = "اضغط هنا";
                    }
                    var autotap = new TapGestureRecognizer();
                    autotap.Tapped += QR_Clicked;
                    var stackButton = new StackLayout();
                    stackButton.Children.Add(img);
                    stackButton.Children.Add(l);
                    stackButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                    stackButton.GestureRecognizers.Add(autotap);
                    mainStack.Children.Add(stackButton);
                }
                foreach (ServicesParametersInput serviceParameter in parameters)
                {
                    // Types 1, 11 and 12 each add a header label and an Entry. They differ only in
                    // that type 1 uses a numeric keyboard and type 12 masks the text as a
                    // password.
                    if (serviceParameter.ParametertypeID.Equals("1")) //inter Box
                    {
                        label[t] = new Label();
                        entry[t] = new Entry();
                        label[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                        entry[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["EnteryStyle"];
                        // English uses the English header and placeholder with Start alignment;
                        // other languages use the Arabic ones with GetLabelDir.
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[t].Text = serviceParameter.HeaderEnglishLabel;
                            label[t].HorizontalTextAlignment = TextAlignment.Start;
                            entry[t].Placeholder = serviceParameter.EngilshLabel;
                            entry[t].HorizontalTextAlignment = TextAlignment.Start;

                        }
                        else
                        {
                            label[t].Text = serviceParameter.HeaderArabicLabel;
                            label[t].HorizontalTextAlignment = GetLabelDir();
                            entry[t].Placeholder = serviceParameter.ArabicLabel;
                            entry[t].HorizontalTextAlignment = GetLabelDir();
                        }
                        entry[t].HorizontalOptions = LayoutOptions.FillAndExpand;
                        entry[t].Keyboard = Keyboard.Numeric;
                        label[t].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[t].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[t]);

                        mainStack.Children.Add(entry[t]);
                        indexOfEntery = t;

                    }
                    else if (serviceParameter.ParametertypeID.Equals("11"))
                    {
                        label[t] = new Label();
                        entry[t] = new Entry();
                        label[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                        entry[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["EnteryStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[t].Text = serviceParameter.HeaderEnglishLabel;
                            label[t].HorizontalTextAlignment = TextAlignment.Start;
                            entry[t].Placeholder = serviceParameter.EngilshLabel;
                            entry[t].HorizontalTextAlignment = TextAlignment.Start;

                        }
                        else
                        {
                            label[t].Text = serviceParameter.HeaderArabicLabel;
                            label[t].HorizontalTextAlignment = GetLabelDir();
                            entry[t].Placeholder = serviceParameter.ArabicLabel;
                            entry[t].HorizontalTextAlignment = GetLabelDir();

                        }
                        entry[t].HorizontalOptions = LayoutOptions.FillAndExpand;
                        label[t].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[t].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));

                        mainStack.Children.Add(label[t]);
                        mainStack.Children.Add(entry[t]);
                        indexOfEntery = t;
                    }
                    else if (serviceParameter.ParametertypeID.Equals("12")) //password
                    {
                        label[t] = new Label();
                        entry[t] = new Entry();
                        label[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                        entry[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["EnteryStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[t].Text = serviceParameter.HeaderEnglishLabel;
                            label[t].HorizontalTextAlignment = TextAlignment.Start;
                            entry[t].Placeholder = serviceParameter.EngilshLabel;
                            entry[t].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[t].Text = serviceParameter.HeaderArabicLabel;
                            label[t].HorizontalTextAlignment = GetLabelDir();
                            entry[t].Placeholder = serviceParameter.ArabicLabel;
                            entry[t].HorizontalTextAlignment = GetLabelDir();
                        }
                        entry[t].HorizontalOptions = LayoutOptions.FillAndExpand;
                        entry[t].IsPassword = true;
                        label[t].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[t].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[t]);
                        mainStack.Children.Add(entry[t]);
                        indexOfEntery = t;
                    }
                    // This starts a new if chain, separate from the one above, but the type IDs do
                    // not overlap, so each parameter still matches at most one branch. Types 2 and
                    // 5 add a header label and one button per value, and all those buttons share
                    // button_Clicked.
                    if (serviceParameter.ParametertypeID.Equals("2") ||
                        serviceParameter.ParametertypeID.Equals("5"))  //button
                    {

                        label[t] = new Label();
                        label[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[t].Text = serviceParameter.HeaderEnglishLabel;
                            label[t].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[t].Text = serviceParameter.HeaderArabicLabel;
                            label[t].HorizontalTextAlignment = GetLabelDir();
                        }
                        mainStack.Children.Add(label[t]);
                        // buttonIndex keeps counting across every button parameter, so the button
                        // array and lagID hold all of the form's buttons in creation order.
                        foreach (paramterValue para in serviceParameter.ParameterValues)
                        {
                            button[buttonIndex] = new Button();
                            button[buttonIndex].Style = (Style)Xamarin.Forms.Application.Current.Resources["newbuttonStyle"];
                            if (AccountInfo[4].Equals("1"))
                            {
                                button[buttonIndex].Text = para.EnglishLabel;
                            }
                            else
                            {
                                button[buttonIndex].Text = para.ArabicLabel;
                            }
                            button[buttonIndex].Clicked += button_Clicked;
                            button[buttonIndex].BackgroundColor = Color.FromHex("#eef0f0");
                            // The negative bottom margin pulls consecutive buttons closer
                            // together.
                            button[buttonIndex].Margin = new Thickness(0, 0, 0, -15);
                            lagID[buttonIndex] = para.value;
                            mainStack.Children.Add(button[buttonIndex]);
                            buttonIndex++;
                        }
                    }
                    else if (serviceParameter.ParametertypeID.Equals("6"))
                    {
                        // Type 6 adds a Picker whose item order follows ParameterValues, so
                        // SelectedIndex can later index straight into ParameterValues.
                        label[t] = new Label();

                        label[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                        picker[t] = new Picker();

                        if (AccountInfo[4].Equals("1"))
                        {
                            label[t].Text = serviceParameter.HeaderEnglishLabel;
                            label[t].HorizontalTextAlignment = TextAlignment.Start;

                        }
                        else
                        {
                            label[t].Text = serviceParameter.HeaderArabicLabel;
                            label[t].HorizontalTextAlignment = GetLabelDir();

                        }
                        label[t].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[t].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        pekerIdex = t;
                        mainStack.Children.Add(label[t]);
                        mainStack.Children.Add(picker[t]);
                        pickerN++;


                        foreach (paramterValue para in serviceParameter.ParameterValues)
                        {
                            if (AccountInfo[4].Equals("1"))
                            {
                                picker[t].Items.Add(para.EnglishLabel);
                            }
                            else
                                picker[t].Items.Add(para.ArabicLabel);
                        }
                    }
                    else if (serviceParameter.ParametertypeID.Equals("4"))
                    {
                        // Type 4 adds a DatePicker; date[t] is seeded from its current date, so
                        // submitting without touching the picker still sends a date.
                        label[t] = new Label();

                        label[t].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                        dataPicker[t] = new DatePicker();
                        dataPicker[t].DateSelected += MainContent_DateSelected;
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[t].Text = serviceParameter.HeaderEnglishLabel;
                            label[t].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[t].Text = serviceParameter.HeaderArabicLabel;
                            label[t].HorizontalTextAlignment = GetLabelDir();
                        }
                        label[t].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[t].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[t]);
                        mainStack.Children.Add(dataPicker[t]);
                        date[t] = new DateTime();
                        date[t] = dataPicker[t].Date;
                        datePickerN++;
                    }
                    // t is incremented for every parameter, matched or not, which keeps the array
                    // slots aligned with list positions.
                    t++;
                }

            }
            catch (Exception ex)
            {
                // Stops the spinner in case the failure came before the response arrived.
                load.IsRunning = false;
                await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ex.Message, new txtClass(AccountInfo[4]).okBtn);
            }
        }

        /// <summary>
        /// Makes the choice buttons act as one single-select group across all button parameters.
        /// Each button is reset to the default colors, the tapped one is highlighted with the theme
        /// colors, and its value goes into languageID. Example: tapping the third button created
        /// sets languageID to lagID[2].
        /// </summary>
        private void button_Clicked(object sender, EventArgs e)
        {
            for (int i = 0; i < buttonIndex; i++)
            {
                button[i].BackgroundColor = Color.FromHex("#eef0f0");
                button[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                if (button[i] == sender)
                {
                    button[i].BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
                    button[i].TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
                    languageID = lagID[i];
                }
            }
        }



        private void QR_Clicked(object sender, EventArgs e)
        {
            // Opens the scanner page modally, passing AccountInfo along; the call is not awaited.
            Navigation.PushModalAsync(new CustomScanPage(AccountInfo));
        }

        private void FP_Clicked(object sender, EventArgs e)
        {


        }

        private void NFC_Clicked(object sender, EventArgs e)
        {


        }
        /// <summary>
        /// Finds which date picker raised the event by comparing references, and stores the new
        /// date in date at the same index; null slots never match.
        /// </summary>
        private void MainContent_DateSelected(object sender, DateChangedEventArgs e)
        {
            for (int i = 0; i < dataPicker.Length; i++)
            {
                if (dataPicker[i] == sender)
                {
                    date[i] = new DateTime();
                    date[i] = e.NewDate;
                }
            }

        }

        /// <summary>
        /// Logs out only when the user confirms with the Yes button.
        /// </summary>
        void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage, new txtClass(AccountInfo[4]).bodyMessage,
                            new txtClass(AccountInfo[4]).YesLabel, new txtClass(AccountInfo[4]).NoLabel))
                {
                    new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                }
            });
        }
        /// <summary>
        /// Plays a shrink-and-restore animation on backbtn, then closes this modal page; exceptions
        /// are swallowed.
        /// </summary>
        private async void CansalButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await backbtn.ScaleTo(1, 400, Easing.CubicOut); await Navigation.PopModalAsync();

            }
            catch (Exception ex)
            {

            }
        }
        private void Photo_Clicked(object sender, EventArgs e)
        {
            // Opens TakePhotoPage modally without awaiting it.
            Navigation.PushModalAsync(new TakePhotoPage());
        }


        /// <summary>
        /// Replaces the application's root page instead of popping, so this page's navigation stack
        /// is discarded. A MainMenuWithMasterDetails setting of "1" selects MainPageCS; otherwise
        /// MainMenuPage is wrapped in a NavigationPage with its bar hidden.
        /// </summary>
        private void BackToMainMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (new ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
                {
                    IMPClient.Views.MainPageCS mPCS = new IMPClient.Views.MainPageCS(AccountInfo, false);
                    Application.Current.MainPage = mPCS;
                }
                else {
                    MainMenuPage mmP = new MainMenuPage(AccountInfo, true);
                    NavigationPage.SetHasNavigationBar(mmP, false);
                    Application.Current.MainPage = new NavigationPage(mmP);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reads every control back in parameter order, builds the submission strings, stores them
        /// in AccountInfo and moves to the next page. Exceptions are swallowed, so a failure leaves
        /// the user on this page with no message.
        /// </summary>
        private async void GoButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Okbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await Okbtn.ScaleTo(1, 400, Easing.CubicOut);
                client.setUrl(AccountInfo[2]);

                int t = 0;
                int y = 0;
                // json gathers "key":"value" pairs, each followed by a comma, with no enclosing
                // braces; the trailing comma is kept.
                string json = "";
                string param1 = "ServiceID=" + AccountInfo[5] + "&Username=" + AccountInfo[0] + "&CustomerID=" + AccountInfo[3]
                                + "&AccountID=" + AccountInfo[6] + "&LangID=" + AccountInfo[4] + "&";
                // customerInputString gets key=value pairs for types 1, 4, 2, 5 and 6, but not for
                // types 11 and 12.
                string customerInputString = "&";

                // QRData is added only when QR was enabled in ExtraUrl[1], even though Qr is set
                // by any '$' in the response.
                if (Qr)
                {
                    if (ExtraUrl[1].Equals("1"))
                    {
                        // App.QrData is escaped with SecondInputParameters.JsonEscape before
                        // insertion, as are the entry texts below.
                        json = json + "\"QRData\":\"" + SecondInputParameters.JsonEscape(App.QrData) + "\",";
                    }
                }

                if (Photo)
                {
                    json = json + "\"Imagebase64\":\"" + App.Base64 + "\",";
                }
                int inputIndex = 0;
                // t must advance exactly as in the build loop of CreateMainContent, so that
                // entry[t], date[t] and picker[t] refer to this parameter's controls.
                foreach (ServicesParametersInput serviceParameter in parameters)
                {
                    if (serviceParameter.ParametertypeID.Equals("1")) // box
                    {
                        string input = entry[t].Text;
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + SecondInputParameters.JsonEscape(input) + "\",";
                        param1 = param1 + serviceParameter.ParameterKeyName + "=" + input + "&";
                        customerInputString = customerInputString + serviceParameter.ParameterKeyName + "=" + input + "&";

                    }
                    else if (serviceParameter.ParametertypeID.Equals("4"))
                    {
                        // The dd/MM/yyyy format gives day, month and year; .NET replaces the '/'
                        // in a custom format with the current culture's date separator.
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + string.Format("{0:dd/MM/yyyy}", date[t]) + "\",";
                        param1 = param1 + serviceParameter.ParameterKeyName + "=" + string.Format("{0:dd/MM/yyyy}", date[t]) + "&";
                        customerInputString = customerInputString + serviceParameter.ParameterKeyName + "=" + string.Format("{0:dd/MM/yyyy}", date[t]) + "&";

                    }
                    else if (serviceParameter.ParametertypeID.Equals("11"))
                    {
                        string number = entry[t].Text;
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + SecondInputParameters.JsonEscape(number) + "\",";
                        param1 = param1 + serviceParameter.ParameterKeyName + "=" + number + "&";
                    }
                    else if (serviceParameter.ParametertypeID.Equals("12"))
                    {
                        string number = entry[t].Text;
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + SecondInputParameters.JsonEscape(number) + "\",";
                        param1 = param1 + serviceParameter.ParameterKeyName + "=" + number + "&";
                    }
                    else if (serviceParameter.ParametertypeID.Equals("5"))
                    {
                        // Types 5 and 2 both submit the shared languageID, meaning whichever
                        // button was tapped last, or an empty string if none was.
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + languageID + "\",";
                        customerInputString = customerInputString + serviceParameter.ParameterKeyName + "=" + languageID + "&";

                    }
                    else if (serviceParameter.ParametertypeID.Equals("2"))
                    {
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + languageID + "\",";
                        customerInputString = customerInputString + serviceParameter.ParameterKeyName + "=" + languageID + "&";

                    }
                    else if (serviceParameter.ParametertypeID.Equals("6"))
                    {
                        // An unselected picker stops the submission with an alert; nothing is
                        // stored in AccountInfo and no page opens.
                        if (picker[t].SelectedIndex == -1)
                        {
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, new txtClass(AccountInfo[4]).NoSelectedItem, new txtClass(AccountInfo[4]).okBtn);
                            return;
                        }
                        // SelectedIndex maps into ParameterValues because the picker's items were
                        // added in that order.
                        string input = serviceParameter.ParameterValues[picker[t].SelectedIndex].value;
                        json = json + "\"" + serviceParameter.ParameterKeyName + "\":\"" + input + "\",";
                        param1 = param1 + serviceParameter.ParameterKeyName + "=" + input + "&";
                        customerInputString = customerInputString + serviceParameter.ParameterKeyName + "=" + input + "&";
                    }
                    t++;
                    inputIndex++;
                    y++;
                }
                // Drops the last character: either a trailing '&' or the initial '&' when no
                // parameter contributed. Example: key Amount with 100 and key Type picked as A
                // give "&Amount=100&Type=A&", which becomes "&Amount=100&Type=A"; with no
                // contributions the string becomes empty.
                customerInputString = customerInputString.Remove(customerInputString.Length - 1);
                AccountInfo[8] = json;
                // Joins languageID and the pairs with '@'. For example, after tapping a button
                // whose value is 2, the result is "2@&Amount=100&Type=A".
                AccountInfo[9] = languageID + "@" + customerInputString;
                // If character 3 of AccountInfo[7] is '1', AcountPage opens; otherwise, if
                // character 5 is '1', SecondInputParameters opens; if neither is set, nothing
                // happens. A flag string shorter than four characters throws here, and the
                // exception is swallowed.
                if (AccountInfo[7][3] == '1')
                {
                    AcountPage AP = new AcountPage(AccountInfo);
                    await Navigation.PushModalAsync(AP);
                }
                else if (AccountInfo[7][5] == '1')
                {
                    SecondInputParameters SIP = new SecondInputParameters(AccountInfo);
                    await Navigation.PushModalAsync(SIP);
                }
            }

            catch (Exception ex)
            {

            }

        }
    }
}
