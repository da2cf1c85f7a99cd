/*
 * Loads a service's input-parameter profile from the server and builds a form from it, with
 * entries, option buttons, pickers, date pickers and signature pads. On submit, it turns the
 * user's input into a JSON-style body and a query string and sends them as an inquiry or a
 * payment. The constructor styles the page, then calls CreateMainContent, which fills parallel
 * control arrays by each parameter's position in `parameters`. CreateReguest later walks the same
 * list in the same order and reads those arrays back by the same position. State shared across
 * handlers: the AccountInfo array, `languageID` (set by button_Clicked), `date` (updated by
 * MainContent_DateSelected) and the Paymentprocessing flag.
 */
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using IMPClient.Views;
using IMPClient.Views.Authentication;
using Plugin.Connectivity;
using Plugin.Geolocator;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IMPClient_V1._0.Views.Services
{
    public partial class SecondInputParameters : ContentPage
    {
        /// <summary>
        /// Shared client for CreateReguest and GoButton_Clicked; both set its URL from
        /// AccountInfo[2] before each use.
        /// </summary>
        private RestClient_API client = new RestClient_API();
        string[] Values = new string[50];
        /// <summary>
        /// entry, label, dataPicker, picker and SignaturePad are indexed by a parameter's position
        /// in `parameters`, so one slot number means the same field in every array.
        /// CreateMainContent allocates them with 50 slots each.
        /// </summary>
        Entry[] entry;
        Label[] label;
        DatePicker[] dataPicker;
        /// <summary>
        /// Session and service data passed in from the previous page. Index 4 is the language ID
        /// handed to txtClass, and "1" there selects English labels. Index 2 is the server URL, 5
        /// the service ID, and 7 a string of '0'/'1' flags read by character position.
        /// </summary>
        string[] AccountInfo = new string[15];
        List<ServicesParametersInput> parameters;
        private Picker[] picker;
        private Button[] button;
        private int indexOfEntery=0;
        private int pekerIdex=0;
        private int buttonIndex = 0;
        string[] param = new string[50];
        DateTime[] date = new DateTime[50];
        /// <summary>
        /// Parallel to `button`: lagID[k] is the value sent when button k is the selected option.
        /// </summary>
        string[] lagID = new string[50];
        /// <summary>
        /// Selected option value shared by every type 2/5 button list; "-1" means nothing has been
        /// tapped yet, and CreateReguest rejects submission in that case.
        /// </summary>
        string languageID = "-1";
        bool[] notNull = new bool[50];
        /// <summary>
        /// Qr is set when the profile response contains '$'. SecandQR is set when the QR flag is on
        /// but the first '$' segment is empty, which makes the page show a tappable QR image
        /// instead of the QR button.
        /// </summary>
        bool Qr = false;
        bool SecandQR = false;
        /// <summary>
        /// Guards against a second payment starting while one is awaiting confirmation or a server
        /// reply. Every exit path of the payment branch resets it to false.
        /// </summary>
        bool Paymentprocessing = false;
        private SignaturePadView[] SignaturePad = new SignaturePadView[50];

        /// <summary>
        /// Segments of the profile payload split on '$': [0] decides the QR button versus the tap
        /// image, [1] enables QR data, [2] shows the FP button, and [3] is checked but has no
        /// effect.
        /// </summary>
        string[] ExtraUrl;
        public SecondInputParameters() {
            InitializeComponent();
        }
        /// <summary>
        /// acountInfo must hold at least 12 entries, since indexes up to 11 are read here and in
        /// later methods. Indexes 13 and 14 are written later by CreateReguest.
        /// </summary>
        public SecondInputParameters(string[] acountInfo)
        {
            try {
                InitializeComponent();



                // Must be assigned before anything else below, because every txtClass lookup and
                // the form build read AccountInfo.
                AccountInfo = acountInfo;
                bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));

                okLabel.Text = new txtClass(AccountInfo[4]).okBtn;
                backLabel.Text = new txtClass(AccountInfo[4]).backlabel;
                logoutLabel.Text = new txtClass(AccountInfo[4]).logout;




                // When SesstionCheck returns true, the alert is queued on the UI thread. Both
                // alert buttons lead to the same logout, so dismissing it does not keep the
                // session.
                if (new SessionClass().SesstionCheck()) {

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert(new txtClass(AccountInfo[4]).sessionTitle, new txtClass(AccountInfo[4]).sessionbody, new txtClass(AccountInfo[4]).okBtn, "."))
                        {

                            new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                        }
                        else
                        {

                            new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));

                        }
                    });



                }


                // App.HeaderIcon uses "-1" to mean no custom icon, in which case the bundled
                // logo.png is shown.
                if (!App.HeaderIcon.Equals("-1"))
                {
                    AppHeaderLogo.Source = App.HeaderIcon;
                }
                else
                {
                    AppHeaderLogo.Source = "logo.png";
                }
                Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
                HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));
                labelHeader.Text = acountInfo[10];
                labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
                logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));

                labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
                labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
                logoutLabel.Style = (Style)Application.Current.Resources["labelStyle"];
                okLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
                backLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
                okLabel.Style = (Style)Application.Current.Resources["labelStyle"];
                backLabel.Style = (Style)Application.Current.Resources["labelStyle"];



                // A missing or empty OtherPageIsColor key is treated as "0". Only the value 1
                // applies the configured page background color.
                if (Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new ConfigClass().GetKey("OtherPageIsColor")) == 1)
                {
                    backgroundPage.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));
                }
                MainMenuLabel.Text = new txtClass(AccountInfo[4]).ServicesMenu;
                MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];
                MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));




                Logout.Clicked += this.Logout_Clicked;
                // CreateMainContent is async void and not awaited, so the constructor returns
                // while the profile request is still in flight. Its own catch swallows any
                // failure.
                CreateMainContent();
            }

            catch (Exception)
            {
            }
         



        }


        /// <summary>
        /// Alignment used for Arabic labels and entries: iOS gets End, and every other platform
        /// gets Start, the same as English.
        /// </summary>
        private TextAlignment GetLabelDir()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return TextAlignment.End;
                case Device.Android:
                    return TextAlignment.Start;
                default:
                    return TextAlignment.Start;
            }

        }

        internal static string JsonEscape(string value)
        {
            if (value == null) return string.Empty;
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Fetches the service profile, then adds one label plus input control to mainStack for
        /// each parameter, in server order. Fresh 50-slot arrays are created first, so a parameter
        /// list or option count over 50 throws. The catch below absorbs that, leaving the form
        /// partly built.
        /// </summary>
        public async void CreateMainContent()
        {
            entry = new Entry[50];
            picker = new Picker[50];
            button = new Button[50];
            label = new Label[50];
            dataPicker = new DatePicker[50];




            try {
                load.IsRunning = true;
                parameters = new List<ServicesParametersInput>();
                RestClient_API client2 = new RestClient_API();
                client2.setUrl(AccountInfo[2]);
                string serviceProfile = null;
                string[] kay = new string[2];
                // AccountInfo[9] may carry two parts joined by '@'. "12@ab" gives kay[0] "12" and
                // kay[1] "ab". Without '@', kay[1] stays null, and string concatenation treats it
                // as empty, so the credentials go unchanged.
                if (AccountInfo[9].Contains("@"))
                {
                    kay = AccountInfo[9].Split('@');
                }
                else
                {
                    kay = new string[2];
                    kay[0] = AccountInfo[9];
                }
                serviceProfile = await client2.GetServiceProfile(Convert.ToInt32(AccountInfo[4]), 2, AccountInfo[6], kay[0], AccountInfo[5], AccountInfo[0], new ConvertResponse().getCredintials(AccountInfo)+kay[1]);
                load.IsRunning = false;
                // The reply is comma-separated: results[0] is a status code, and results[1] is the
                // payload, or the message on failure.
                string[] results= serviceProfile.Split(',');
                if (results[0].Equals("00"))
                {
                    load.IsVisible = false;
                    parameters = new ConvertResponse().GetServicesParametersInput(results[1]);
                    // The '$' test runs on the whole reply, but the split is on results[1]. A
                    // payload "abc$1$0$0" gives ExtraUrl[0] "abc" and ExtraUrl[1] "1", so QRButton
                    // is shown; with an empty first segment, SecandQR is set instead.
                    if (serviceProfile.Contains("$"))
                    {
                        Qr = true;
                        ExtraUrl = results[1].Split('$');
                        if (ExtraUrl[1].Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(ExtraUrl[0]))
                            {
                                QRButton.IsVisible = true;
                            }
                            else
                                SecandQR = true;
                        }
                        if (ExtraUrl[2].Equals("1"))
                        {
                            FPButton.IsVisible = true;
                        }
                        if (ExtraUrl[3].Equals("1"))
                        {

                        }

                    }
                    else {
                        QRButton.IsVisible = false;
                        FPButton.IsVisible = false;
                    }
                }
                else if (results[0].Equals("-2")|| results[0].Equals("-1"))
                {
                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, results[1], new txtClass(AccountInfo[4]).okBtn);                    
                    await Navigation.PopModalAsync();
                }
                else
                {
                    massegeNET.Text = serviceProfile;
                    load.IsVisible = false;
                }

                // i is the parameter position used as the array slot. pickerN counts picker
                // fields.
                int i = 0;
                int pickerN = 0;

                // A QR-only service with no input fields gets a large tappable QR image. Tapping
                // it opens the same scan page as the QR button.
                if (SecandQR&&parameters.Count==0)
                {
                    Image img = new Image();
                    img.Source = "qrimage.png";
                    img.WidthRequest = (App.ScreenWidth / 3) * 2;
                    img.HeightRequest = (App.ScreenWidth / 3) * 2;
                    img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    img.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Label label1 = new Label();
                    label1.HorizontalTextAlignment = TextAlignment.Center;
                    label1.Style = (Style)Application.Current.Resources["labelStyle"];
                    if (AccountInfo[4].Equals("1"))
                    {
                        label1.Text = "Press here";
                    }
                    else
                    {
                        label1.Text = "اضغط هنا";

                    }

                    StackLayout sk = new StackLayout();
                    sk.Children.Add(img);
                    sk.Children.Add(label1);

                    sk.VerticalOptions = LayoutOptions.CenterAndExpand;
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += QR_Clicked;
                    sk.GestureRecognizers.Add(tapGestureRecognizer);



                    mainStack.Children.Add(sk);
                }
                // Each ParametertypeID maps to one control kind: 1 is a numeric entry, 11 a plain
                // entry, 12 a password entry, 2 or 5 a list of option buttons, 6 a picker, 4 a
                // date picker and 20 a signature pad. Other IDs add nothing but still use up a
                // slot.
                foreach (ServicesParametersInput item in parameters)
                {


                    if (item.ParametertypeID.Equals("1"))
                    {
                        label[i] = new Label();
                        entry[i] = new Entry();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        entry[i].Style = (Style)Application.Current.Resources["EnteryStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[i].Text = item.HeaderEnglishLabel;
                            label[i].HorizontalTextAlignment = TextAlignment.Start;
                            entry[i].Placeholder = item.EngilshLabel;
                            entry[i].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[i].Text = item.HeaderArabicLabel;
                            label[i].HorizontalTextAlignment = GetLabelDir();
                            entry[i].Placeholder = item.ArabicLabel;
                            entry[i].HorizontalTextAlignment = GetLabelDir();
                        }
                        entry[i].HorizontalOptions = LayoutOptions.FillAndExpand;

                        entry[i].Keyboard = Keyboard.Numeric;
                       
                        label[i].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[i]);

                        mainStack.Children.Add(entry[i]);
                        indexOfEntery = i;

                    }
                    else if (item.ParametertypeID.Equals("11"))
                    {
                        label[i] = new Label();
                        entry[i] = new Entry();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        entry[i].Style = (Style)Application.Current.Resources["EnteryStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[i].Text = item.HeaderEnglishLabel;
                            label[i].HorizontalTextAlignment = TextAlignment.Start;
                            entry[i].Placeholder = item.EngilshLabel;
                            entry[i].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[i].Text = item.HeaderArabicLabel;
                            label[i].HorizontalTextAlignment = GetLabelDir();
                            entry[i].Placeholder = item.ArabicLabel;
                            entry[i].HorizontalTextAlignment = GetLabelDir();
                        }
                        entry[i].HorizontalOptions = LayoutOptions.FillAndExpand;

                        label[i].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[i]);

                        mainStack.Children.Add(entry[i]);
                        indexOfEntery = i;
                    }
                    else if (item.ParametertypeID.Equals("12"))
                    {
                        label[i] = new Label();

                        entry[i] = new Entry();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        entry[i].Style = (Style)Application.Current.Resources["EnteryStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[i].Text = item.HeaderEnglishLabel;
                            label[i].HorizontalTextAlignment = TextAlignment.Start;
                            entry[i].Placeholder = item.EngilshLabel;
                            entry[i].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[i].Text = item.HeaderArabicLabel;
                            label[i].HorizontalTextAlignment = GetLabelDir();
                            entry[i].Placeholder = item.ArabicLabel;
                            entry[i].HorizontalTextAlignment = GetLabelDir();
                        }
                        entry[i].HorizontalOptions = LayoutOptions.FillAndExpand;
                        entry[i].IsPassword = true;
                        label[i].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[i]);

                        mainStack.Children.Add(entry[i]);
                        indexOfEntery = i;

                    }
                    // This starts a new if chain, but types 2 and 5 never match the entry branches
                    // above, so each parameter still builds a single control group.
                    if (item.ParametertypeID.Equals("2")|| item.ParametertypeID.Equals("5"))
                    {
                        label[i] = new Label();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[i].Text = item.HeaderEnglishLabel;

                            label[i].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[i].Text = item.HeaderArabicLabel;

                            label[i].HorizontalTextAlignment = GetLabelDir();
                        }




                        mainStack.Children.Add(label[i]);
                        // Option buttons from every type 2/5 parameter share one running
                        // buttonIndex, unlike the per-parameter i. That is why button_Clicked
                        // scans them all and why one languageID holds the selection for all such
                        // lists.
                        foreach (paramterValue item2 in item.ParameterValues)
                        {
                            button[buttonIndex] = new Button();

                            button[buttonIndex].Style = (Style)Application.Current.Resources["newbuttonStyle"];
                            if (AccountInfo[4].Equals("1"))
                            {
                                button[buttonIndex].Text = item2.EnglishLabel;
                            }
                            else
                            {
                                button[buttonIndex].Text = item2.ArabicLabel;

                            }


                            button[buttonIndex].Clicked+= this.button_Clicked;
                            button[buttonIndex].BackgroundColor = Color.FromHex("#eef0f0");
                            // The negative bottom margin pulls consecutive option buttons closer
                            // together.
                            button[buttonIndex].Margin = new Thickness(0, 0, 0, -15);
                            lagID[buttonIndex] = item2.value;
                            mainStack.Children.Add(button[buttonIndex]);
                           buttonIndex++;
                        }
                    }
                    else if (item.ParametertypeID.Equals("6"))
                    {
                        label[i] = new Label();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        // Picker items are added in ParameterValues order. CreateReguest relies on
                        // this, mapping SelectedIndex straight back into item.ParameterValues.
                        picker[i] = new Picker();
                        if (AccountInfo[4].Equals("1"))
                        {
                            label[i].Text = item.HeaderEnglishLabel;
                            label[i].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[i].Text = item.HeaderArabicLabel;
                            label[i].HorizontalTextAlignment = GetLabelDir();
                        }
                        label[i].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        pekerIdex = i;
                        mainStack.Children.Add(label[i]);
                        mainStack.Children.Add(picker[i]);
                        pickerN = pickerN + 1;
                        foreach (paramterValue item3 in item.ParameterValues)
                        {
                            if (AccountInfo[4].Equals("1"))
                            {
                                picker[i].Items.Add(item3.EnglishLabel);
                            }
                            else
                            {
                                picker[i].Items.Add(item3.ArabicLabel);
                            }

                        }
                    }
                    else if (item.ParametertypeID.Equals("4"))
                    {
                        label[i] = new Label();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        dataPicker[i] = new DatePicker();
                        dataPicker[i].DateSelected += this.MainContent_DateSelected;

                        if (AccountInfo[4].Equals("1"))
                        {
                            label[i].Text = item.HeaderEnglishLabel;
                            label[i].HorizontalTextAlignment = TextAlignment.Start;
                        }
                        else
                        {
                            label[i].Text = item.HeaderArabicLabel;
                            label[i].HorizontalTextAlignment = GetLabelDir();
                        }
                        label[i].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));

                        mainStack.Children.Add(label[i]);
                        mainStack.Children.Add(dataPicker[i]);
                        // date[i] starts as the picker's initial date, so an untouched date picker
                        // still submits that date. MainContent_DateSelected replaces it when the
                        // user picks another one.
                        date[i] = new DateTime();
                        date[i] = dataPicker[i].Date;
                    }else if (item.ParametertypeID.Equals("20"))
                    {
                        label[i] = new Label();
                        label[i].Style = (Style)Application.Current.Resources["labelStyle"];
                        SignaturePad[i] = new SignaturePadView();

                        this.SignaturePad[i].CaptionTextColor = Color.FromHex("#B8860B");
                        this.SignaturePad[i].ClearTextColor = Color.FromHex("#B8860B");
                        this.SignaturePad[i].PromptTextColor = Color.FromHex("#B8860B");
                        this.SignaturePad[i].SignatureLineColor = Color.FromHex("#B8860B");
                        this.SignaturePad[i].BackgroundColor = Color.FromHex("#FAFAD2");
                        this.SignaturePad[i].HeightRequest = 300;

                        // The signature label always uses the English header, whatever the
                        // language.
                        label[i].Text = item.HeaderEnglishLabel;
                        label[i].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                        label[i].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                        mainStack.Children.Add(label[i]);
                      
                        mainStack.Children.Add(this.SignaturePad[i]);


                       


                    }


                    // i advances for every parameter, including unrecognised types, so slot i
                    // always equals the parameter's position. CreateReguest depends on that when
                    // it reads the arrays back.
                    i = i + 1;

                }
            }catch(Exception) { }
        }
    
        /// <summary>
        /// Makes the tapped option the only highlighted button among all buttonIndex buttons,
        /// resetting the rest to the default colors. The tapped button's lagID value is stored in
        /// languageID.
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
        /// <summary>
        /// Finds the sending DatePicker by reference among all 50 slots and records its new date at
        /// the same position. Empty slots are null and never match.
        /// </summary>
        void MainContent_DateSelected(object sender, DateChangedEventArgs e)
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

        private void QR_Clicked(object sender,EventArgs e)
        {
            // Opens the scanner page as a modal and does not await it.
            Navigation.PushModalAsync(new CustomScanPage(AccountInfo));
          
        }
        private void FP_Clicked(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Asks for confirmation first; declining leaves the session open.
        /// </summary>
        private void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage, new txtClass(AccountInfo[4]).bodyMessage, new txtClass(AccountInfo[4]).YesLabel, new txtClass(AccountInfo[4]).NoLabel))
                {

                    new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                }
            });



        }
        /// <summary>
        /// The scale-down/scale-up animation completes before the modal page is popped.
        /// </summary>
        private async void CansalButton_Clicked(object sender, EventArgs e)
        {
            try {
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds two encodings of the input in the order of `parameters`. One is a JSON-style body
        /// string, firstParameter, with each field appended as "key":"value" plus a trailing comma.
        /// The other is a query string, UrlTo, that starts with fixed account fields. Validation
        /// failures clear NoError and show an alert but do not stop the loop, so several alerts can
        /// appear in sequence.
        /// </summary>
        private async void CreateReguest()
        {
            try
            {
                bool NoError = true;
                client.setUrl(AccountInfo[2]);
                int i = 0;
                int parameterIndex = 0;
                string firstParameter = "{";
                string UrlTo = "ServiceID=" + AccountInfo[5] + "&Username=" + AccountInfo[0] + "&CustomerID=" + AccountInfo[3] + "&AccountID=" + AccountInfo[6] + "&LangID=" + AccountInfo[4]+"&";

                // AccountInfo[7] is read character by character. With "1000001x", character 0 adds
                // FirstServiceParameters and character 6 routes to the inquiry call. When
                // character 1 is '1', AccountInfo[8] is inserted raw, without escaping.
                if (AccountInfo[7][1].Equals('1'))
                {
                    firstParameter += AccountInfo[8];
                }
                if (AccountInfo[7][0].Equals('1'))
                {
                    firstParameter = firstParameter + '"' + "FirstServiceParameters" + '"' + ':' + '"' + AccountInfo[8] + '"' + ',';
                }

                // Scanned QR data from App.QrData goes into the body only, escaped with
                // JsonEscape.
                if (Qr && ExtraUrl[1].Equals("1"))
                {
                    firstParameter = firstParameter + '"' + "QRData" + '"' + ':' + '"' + JsonEscape(App.QrData) + '"' + ',';

                }

                bool firstList = true;
                int notNullindex = 0;
                // i and parameterIndex both advance once per parameter, so both equal the slot
                // CreateMainContent used for the same item.
                foreach (ServicesParametersInput item in parameters)
                {
                    if (item.ParametertypeID.Equals("1"))
                    {
                        string input = entry[i].Text;

                       // JsonEscape protects the JSON body, and Uri.EscapeDataString protects the
                       // query string. A null entry becomes an empty string in both.
                       firstParameter=firstParameter+'"'+ item.ParameterKeyName+'"'+':'+ '"' + JsonEscape(input) + '"'+',';
                        UrlTo =UrlTo+ item.ParameterKeyName + '=' + Uri.EscapeDataString(input ?? string.Empty) + '&';

                    }
                    else if (item.ParametertypeID.Equals("11"))
                    {
                        string input = entry[i].Text;

                        firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + JsonEscape(input) + '"' + ',';
                        UrlTo = UrlTo + item.ParameterKeyName + '=' + Uri.EscapeDataString(input ?? string.Empty) + '&';
                    }
                    else if (item.ParametertypeID.Equals("12"))
                    {
                        string input = entry[i].Text;

                        firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + JsonEscape(input) + '"' + ',';
                        UrlTo = UrlTo + item.ParameterKeyName + '=' + Uri.EscapeDataString(input ?? string.Empty) + '&';
                    }
                    else if (item.ParametertypeID.Equals("4"))
                    {
                        // Two-digit day, two-digit month and four-digit year, separated by the
                        // current culture's date separator, since '/' in a .NET custom format is
                        // culture-dependent.
                        firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + string.Format("{0:dd/MM/yyyy}", date[i]) + '"' + ',';
                        UrlTo = UrlTo + item.ParameterKeyName + '=' + string.Format("{0:dd/MM/yyyy}", date[i]) + '&';
                    }
                    else if (item.ParametertypeID.Equals("5"))
                    {
                        // Type 5 and type 2 fields both read the single shared languageID. Only
                        // the first such field that passes, or none if a picker came first, writes
                        // a key, because firstList is cleared after one write.
                        if (languageID.Equals("-1"))
                        {
                            NoError = false;
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, new txtClass(AccountInfo[4]).NoSelectedItem, new txtClass(AccountInfo[4]).okBtn);

                        }
                        else
                        {
                            if (firstList)
                            {
                                // Button-list values are added to the body only, never to UrlTo.
                                firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + languageID + '"' + ',';
                                firstList = false;
                            }
                        }
                    }
                    else if (item.ParametertypeID.Equals("2"))
                    {
                        if (languageID.Equals("-1"))
                        {
                            NoError = false;
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, new txtClass(AccountInfo[4]).NoSelectedItem, new txtClass(AccountInfo[4]).okBtn);

                        }
                        else
                        {
                            if (firstList)
                            {
                                firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + languageID + '"' + ',';
                                firstList = false;
                                // For service ID "062", the selected value and the field's English
                                // header are also stored back into AccountInfo[9] and
                                // AccountInfo[11].
                                if (AccountInfo[5].Equals("062")) {
                                    AccountInfo[9] = languageID;
                                    AccountInfo[11] = item.HeaderEnglishLabel;
                                }
                            }

                        }
                    }
                    else if (item.ParametertypeID.Equals("6"))
                    {
                        if (picker[parameterIndex].SelectedIndex != -1)
                        {
                           
                            
                            // Maps the picker's SelectedIndex to the matching ParameterValues
                            // entry and sends its value, not its label. The value is placed in the
                            // query string without URL escaping.
                            string pickerValue = item.ParameterValues[picker[parameterIndex].SelectedIndex].value;
                            firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + pickerValue + '"' + ',';
                            firstList = false;
                            UrlTo = UrlTo + item.ParameterKeyName + '=' + pickerValue + '&';
                        }
                        else
                        {
                            NoError = false;
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, new txtClass(AccountInfo[4]).NoSelectedItem, new txtClass(AccountInfo[4]).okBtn);
                        }
                            
                    }
                    else if (item.ParametertypeID.Equals("20"))
                    {

                        using Stream image = await SignaturePad[i].GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White, 1f, true, true);
                        // Renders the signature as a PNG with black ink on white, reads the whole
                        // stream into a byte array and sends it as Base64. In the query string it
                        // is URL-escaped, because Base64 can contain '+', '/' and '='.
                        byte[] bytes = new byte[image.Length];
                        await image.ReadAsync(bytes, 0, (int)image.Length);
                         String SignatureBase64 = System.Convert.ToBase64String(bytes);



                        firstParameter = firstParameter + '"' + item.ParameterKeyName + '"' + ':' + '"' + SignatureBase64 + '"' + ',';
                        UrlTo = UrlTo + item.ParameterKeyName + '=' + Uri.EscapeDataString(SignatureBase64) + '&';


                    }



                    i++;
                    notNullindex++;
                    parameterIndex++;
                }

                // Every appended field ends with a separator, so the last character is dropped
                // from each string before the body is closed with '}'.
                firstParameter = firstParameter.Remove(firstParameter.Length - 1);
                UrlTo = UrlTo.Remove(UrlTo.Length - 1);
                firstParameter += '}';
                // The query string is stored in AccountInfo before the send, even when validation
                // failed, so later pages receive it.
                AccountInfo[14] = UrlTo;

                // Flag character 6 sends an inquiry; otherwise flag character 7 sends a payment.
                // If neither is '1', nothing is sent.
                if (AccountInfo[7][6].Equals('1'))
                {
                    if (NoError)
                    {
                        load.IsVisible = true;
                        load.IsRunning = true;
                        // Reopens the closed object to add the InguiryID field, so a body of
                        // {"a":"1"} becomes {"a":"1","InguiryID":"0"}.
                        firstParameter = firstParameter.Remove(firstParameter.Length - 1);
                        firstParameter+= ","+ '"' + "InguiryID" + '"' + ':' + '"' + "0"  + '"' +"}";
                        string response = await client.PostAsync(new CustomJsonClass().GetJsonReguset(AccountInfo, firstParameter), "Inquiry.aspx/Inquiry");
                        // Strips the {"d":"..."} wrapper. A reply of {"d":"00,Done"} becomes
                        // "00,Done", giving code "00" and description "Done", which starts after
                        // the separator at index 2.
                        response = response.Replace("{\"d\":\"", ""); response = response.Replace("\"}", "");
                        string code = response.Substring(0, 2);
                        string ResponseDescription =response.Substring(3,response.Length-3);
                        load.IsRunning = false;
                        load.IsVisible = false;
                        if (code.Equals("00"))
                        {
                            // The sent body is kept in AccountInfo[13] so InquiryPage can use it.
                            AccountInfo[13] = firstParameter;
                            InquiryPage inq = new InquiryPage(ResponseDescription, AccountInfo);
                            await Navigation.PushModalAsync(inq);


                        }
                        else
                        {
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ResponseDescription, new txtClass(AccountInfo[4]).okBtn);

                        }
                    }
                }
                else if (AccountInfo[7][7].Equals('1'))
                {

                    if (NoError)
                    {
                        // A second tap while a payment is pending shows the wait message instead
                        // of starting another payment.
                        if (!Paymentprocessing)
                        {
                            Paymentprocessing = true;
                            if (await DisplayAlert(new txtClass(AccountInfo[4]).ConfirmTitle, new txtClass(AccountInfo[4]).ConfirmPody, new txtClass(AccountInfo[4]).confirmOk, new txtClass(AccountInfo[4]).NoLabel))
                            {

                                load.IsVisible = true;
                                load.IsRunning = true;
                                App.backButton = true;
                                string response = await client.PostAsync(new CustomJsonClass().GetJsonReguset(AccountInfo, firstParameter), "Payment.aspx/Payment");
                                response = response.Replace("{\"d\":\"", ""); response = response.Replace("\"}", "");
                                string code = response.Substring(0, 2);
                                string ResponseDescription = response.Substring(3, response.Length - 3);
                                // words splits the unwrapped reply on commas. On failure, words[1]
                                // (the text after the first comma) is what the user sees.
                                string[] words = response.Split(',');
                                load.IsRunning = false;
                                load.IsVisible = false;
                             
                                if (code.Equals("00"))
                                {
                                    Paymentprocessing = false;
                                    // After a successful payment with an expired password, the
                                    // result is shown and the user is logged out instead of seeing
                                    // the receipt.
                                    if (App.IsPasswordExpared)
                                    {
                                        await DisplayAlert(new txtClass(AccountInfo[4]).ConFormation, ResponseDescription, new txtClass(AccountInfo[4]).okBtn);
                                        new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                                 
                                    }
                                     else
                                    {
                                        // When enabled, reports the device's position to the
                                        // server after the payment, with desired accuracy 50 and a
                                        // timeout argument of 10000. The report is tagged
                                        // LocationFrom=login and transactionID=0.
                                        if (App.RunTransactionLocation)
                                        {
                                            new ConvertResponse().getLocation();
                                            var locator = CrossGeolocator.Current;
                                            locator.DesiredAccuracy = 50;
                                            var position = await locator.GetPositionAsync(10000);
                                            string url = "UserName=" + AccountInfo[0] + "&FullName=" + App.FullName + "&longitude=" +
                                                   position.Longitude + "&latitude=" +
                                                   position.Latitude + "&Time=" + position.Timestamp.ToString() + "&Tel=" + App.Tel + "&LocationFrom=login&transactionID=0";
                                            await client.setUserLocation(url);
                                        }
                                        if (AccountInfo[4].Equals("1"))
                                        {
                                            ReceiptPage receiptPage = new ReceiptPage(ResponseDescription, 1, AccountInfo);
                                            await Navigation.PushModalAsync(receiptPage);
                                        }
                                        else
                                        {
                                            ReceiptPage receiptPage = new ReceiptPage(ResponseDescription, 1, AccountInfo);
                                            await Navigation.PushModalAsync(receiptPage);
                                        }


                                    }
                                }
                                else
                                {
                                    Paymentprocessing = false;
                                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, words[1], new txtClass(AccountInfo[4]).okBtn);

                                }

                            }
                            else
                                Paymentprocessing = false;



                        }
                        else
                        {
                            await DisplayAlert(new txtClass(AccountInfo[4]).paymentawaitTitle, new txtClass(AccountInfo[4]).paymentawaitBody, new txtClass(AccountInfo[4]).okBtn);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any exception clears the payment guard so the user can retry, and the exception
                // text is shown in an alert.
                Paymentprocessing = false;
                await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ex.ToString() , new txtClass(AccountInfo[4]).okBtn);
            }
        }
        /// <summary>
        /// Replaces the application's root page, not pushing onto this modal stack. The config key
        /// MainMenuWithMasterDetails chooses between a flyout root and a NavigationPage with its
        /// bar hidden.
        /// </summary>
        private void BackToMainMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (new ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
                {
                    MainPageCS flyoutPage = new MainPageCS(AccountInfo,false);
                    // Set flyout page as main page
                    Application.Current.MainPage = flyoutPage;
                }
                else
                {
                    MainMenuPage page = new MainMenuPage(AccountInfo,true);
                    NavigationPage.SetHasNavigationBar(page, false);

                    Application.Current.MainPage = new NavigationPage(page); 
                }
            }
            catch (Exception) { }
        }
        private async void GoButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                client.setUrl(AccountInfo[2]);

                // Service ID "0524" sends the selected languageID to ChangeSystemLang after
                // confirmation instead of building a request. Every other service goes through
                // CreateReguest.
                if (AccountInfo[5].Equals("0524"))
                {

                    if (await DisplayAlert(new txtClass(AccountInfo[4]).ConfirmTitle, new txtClass(AccountInfo[4]).ConfirmPody, new txtClass(AccountInfo[4]).confirmOk, new txtClass(AccountInfo[4]).NoLabel))
                    {
                        load.IsRunning = true;
                        // Collapses "##" to "#", takes the text after the first comma and splits
                        // it on '#'. A reply of "00,a##b" gives lines "a" and "b", each followed
                        // by a newline.
                        string[] MassgeFromServer = (await client.ChangeSystemLang(AccountInfo[4], AccountInfo[3], languageID)).Replace("##", "#").Split(',')[1].Split('#');
                        string message = "";
                        foreach (string item in MassgeFromServer)
                        {
                            message += item + "\n";

                        }
                        load.IsRunning = false;
                        await DisplayAlert("Change Language", message, new txtClass(AccountInfo[4]).okBtn);
                    }

                }
                else
                {
                    // CreateReguest is async void and not awaited, so the animation below starts
                    // while the request is still running. CreateReguest handles its own
                    // exceptions.
                    CreateReguest();
                }



                await Okbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await Okbtn.ScaleTo(1, 400, Easing.CubicOut);


            }
            catch (Exception) { load.IsRunning = false; }
        }
    }
}
