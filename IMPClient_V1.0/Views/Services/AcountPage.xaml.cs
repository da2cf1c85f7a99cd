/*
 * Shows the user's accounts for the selected service and sends the chosen account into the next
 * step of that service. The constructor styles the page from configuration and then calls
 * CreateAcountsItem. That method fetches the account list and builds either a ListView or a grid
 * of tappable tiles, depending on the AccountMenuType setting. OnItemSelected handles the list and
 * TapGestureRecognizer_Tapped handles the tiles. Both read the same flag string in accountInfo[7]
 * to choose between another accounts page, a pre-inquiry, a second-input page, an inquiry or a
 * payment. Both write the chosen account and request strings back into the shared accountInfo
 * array before opening the next modal page.
 */
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using IMPClient.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IMPClient_V1._0.Views.Services
{
    public partial class AcountPage : ContentPage
    {
        /// <summary>
        /// Created only in list mode (MenuTypeId == 1); OnItemSelected clears its selection at the
        /// end, and that handler is wired only when this list exists.
        /// </summary>
        ListView listView;
        int MenuTypeId;
        /// <summary>
        /// Parallel per-tile arrays, indexed by the same counter d in CreateAcountsItem, so key[d]
        /// holds the account ID shown by tile d.
        /// </summary>
        Image[] image;
        Label[] label;
        string[] key;
        string serviceParameter = "";
        /// <summary>
        /// One StackLayout per tile, sized 20. The tap handler scans this array to match the tapped
        /// view to its index, and unused slots stay null, so they never match.
        /// </summary>
        StackLayout[] stack = new StackLayout[20];
        /// <summary>
        /// Replaced in the constructor by the caller's array. Later writes to entries such as [6],
        /// [8], [9], [13] and [14] therefore land in that same array, and so does every page it is
        /// passed to.
        /// </summary>
        String[] accountInfo = new String[15];
        /// <summary>
        /// Shared by the loading call and both selection handlers; each one calls setUrl with
        /// accountInfo[2] before making a request.
        /// </summary>
        RestClient_API client = new RestClient_API();
        /// <summary>
        /// Number of grid columns in tile mode; the constructor falls back to 2 when the setting is
        /// empty.
        /// </summary>
        int AccountMenuColumnNmber;
        /// <summary>
        /// Builds only the XAML layout: it wires no handlers and loads no accounts, and accountInfo
        /// stays an array of 15 nulls.
        /// </summary>
        public AcountPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Indexes into acountInfo as the code uses them: [0] user, [1] password, [2] base URL, [3]
        /// customer ID, [4] language ID, [5] service ID, [7] service flags and [10] header text.
        /// Styling must finish before CreateAcountsItem, which reads MenuTypeId and
        /// AccountMenuColumnNmber.
        /// </summary>
        public AcountPage(string[] acountInfo)
        {
            InitializeComponent();
            accountInfo = acountInfo;
            Logout.Clicked += Logout_Clicked;
            SessionClass session = new SessionClass();
            // When SesstionCheck returns true, an alert is queued on the UI thread and getLogout
            // runs whichever button is pressed. Construction does not wait for this and carries on
            // styling and loading the page.
            if (session.SesstionCheck())
            {
                Device.BeginInvokeOnMainThread(async () => {
                    if (await DisplayAlert(new txtClass(accountInfo[4]).sessionTitle, new txtClass(accountInfo[4]).sessionbody, new txtClass(accountInfo[4]).okBtn, ".")) // show a dialog
                    {
                        ConvertResponse convert = new ConvertResponse();
                        convert.getLogout(Convert.ToInt32(accountInfo[4]));
                    }
                    else
                    {
                        ConvertResponse convert = new ConvertResponse();
                        convert.getLogout(Convert.ToInt32(accountInfo[4]));
                    }
                });
            }
            // Each color and font is read through a new ConfigClass instance; the keys are strings
            // such as "color" and "headercolor" that hold hex values for Color.FromHex.
            Header.BackgroundColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("headercolor"));
            backLabel.Text = new txtClass(acountInfo[4]).backlabel;
            bottomMenu.BackgroundColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("color"));
            labelHeader.TextColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("headerTextcolor"));
            labelHeader.FontFamily = new IMPClient.Config.ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            // Example: an empty "AccountMenuColumnNmber" setting becomes "2", so the tile grid
            // gets two columns.
            AccountMenuColumnNmber = Convert.ToInt32((String.IsNullOrEmpty(new IMPClient.Config.ConfigClass().GetKey("AccountMenuColumnNmber"))) ? "2" : new IMPClient.Config.ConfigClass().GetKey("AccountMenuColumnNmber"));
            backLabel.TextColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("bottomBarTextColor"));
            // 1 selects the ListView layout in CreateAcountsItem; any other value builds the tile
            // grid.
            MenuTypeId = Convert.ToInt32(new IMPClient.Config.ConfigClass().GetKey("AccountMenuType"));
            MainMenuLabel.Text = new txtClass(accountInfo[4]).ServicesMenu;
            MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.Text = new txtClass(accountInfo[4]).logout;
            labelHeader.Text = acountInfo[10];
            // The page background is recolored only when OtherPageIsColor parses to 1; an empty
            // setting counts as "0".
            if (Convert.ToInt32((String.IsNullOrEmpty(new IMPClient.Config.ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new IMPClient.Config.ConfigClass().GetKey("OtherPageIsColor"))) == 1)
            {
                backgroundPage.BackgroundColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("OtherPageBackGroundColor"));
            }
            // Runs last, after every configuration value it needs has been read. Because it is
            // async void, the constructor returns before the accounts arrive.
            CreateAcountsItem(acountInfo[0], acountInfo[1]);
        }
        /// <summary>
        /// Fetches the accounts and adds either a ListView or a tile grid to stacklayout. The reply
        /// is read as "code,body": "00" builds the menu, "-2" shows body as an error and closes
        /// this modal page, and any other code leaves the area empty. The view arrays are recreated
        /// here with 20 slots each.
        /// </summary>
        public async void CreateAcountsItem(string user, string pass)
        {


            image = new Image[20];
            label = new Label[20];
            key = new string[20];
            List<AcountItem> array = new List<AcountItem>();
            // The spinner runs only while the request is awaited; it stops before the reply is
            // parsed.
            load.IsRunning = true;
            client.setUrl(accountInfo[2]);
            string s = await client.GetiMPGetAccounts(1, 1, 0, accountInfo[5], new ConvertResponse().getCredintials(accountInfo));
            load.IsRunning = false;
            // Split on every comma, so st[1] is only the text before a second comma. Example:
            // "00,data" gives st[0] "00" and st[1] "data".
            String[] st = s.Split(',');
            if (st[0].Equals("00"))
            {
                array = new ConvertResponse().GetAcountItem(st[1]);
                // List mode: rows are drawn by a cell template that depends on the language, and
                // selecting a row goes to OnItemSelected.
                if (MenuTypeId == 1)
                {

                    ScrollView scView = new ScrollView();

                    listView = new ListView();
                    scView.Content = listView;
                    // Language ID "1" picks HomeCustomCell; any other value picks
                    // HomeCustomCellAr.
                    if (accountInfo[4] == "1")
                    {
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                    }
                    else
                    {
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));
                    }
                    listView.ItemsSource = array;
                    listView.HasUnevenRows = true;
                    listView.ItemSelected += OnItemSelected;
                    stacklayout.Children.Add(scView);
                }
                else
                {
                    // Rounds the row count up so a partly filled last row still gets a row.
                    // Example: 5 accounts and 2 columns give 5 % 2 = 1, so 5 / 2 + 1 = 3 rows.
                    int numofrow = 0;
                    if (array.Count % AccountMenuColumnNmber == 0)
                    {
                        numofrow = array.Count / AccountMenuColumnNmber;
                    }
                    else
                    {
                        numofrow = (array.Count / AccountMenuColumnNmber) + 1;
                    }

                    // One recognizer per tile, all pointing at TapGestureRecognizer_Tapped. That
                    // handler tells tiles apart by the sender, not by the recognizer.
                    TapGestureRecognizer[] tap = new TapGestureRecognizer[20];
                    stacklayout.Spacing = 10;
                    Grid grid = new Grid { RowSpacing = 5, ColumnSpacing = 3 };
                    // Star-sized rows and columns split the grid's space evenly.
                    for (var i = 0; i < numofrow; i++)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    }
                    for (var i = 0; i < AccountMenuColumnNmber; i++)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    }
                    // p is the row, j the column and d the tile index into the parallel arrays.
                    // Tiles fill left to right, then wrap to the next row.
                    int p = 0, j = 0, d = 0;
                    foreach (AcountItem item in array.ToList())
                    {
                        image[d] = new Image();
                        label[d] = new Label();
                        label[d].Text = item.LabelNameEN;
                        label[d].Style = (Style)Application.Current.Resources["labelStyle"];
                        image[d].Source = "account.png";
                        // The tap handler reads key[d] to find the account ID of the tapped tile.
                        key[d] = item.acountId;
                        image[d].Style = (Style)Application.Current.Resources["buttonStyle"];
                        label[d].FontSize = Convert.ToInt32(new IMPClient.Config.ConfigClass().GetKey("MenuFontSize"));
                        label[d].TextColor = Color.FromHex(new IMPClient.Config.ConfigClass().GetKey("MenuTextColor"));
                        label[d].HorizontalTextAlignment = TextAlignment.Center;
                        tap[d] = new TapGestureRecognizer();
                        tap[d].Tapped += TapGestureRecognizer_Tapped;
                        stack[d] = new StackLayout();
                        // The recognizer is attached to the StackLayout, not to the image or
                        // label, so the sender compared in the tap handler is stack[d].
                        stack[d].GestureRecognizers.Add(tap[d]);
                        stack[d].Children.Add(image[d]);
                        stack[d].Children.Add(label[d]);
                        grid.Children.Add(stack[d], j, p);
                        j++;
                        // Wraps to column 0 of the next row. Example: with 2 columns, tiles 0,1,2
                        // go to (0,0), (1,0), (0,1).
                        if (j == AccountMenuColumnNmber)
                        {
                            j = 0;
                            p++;
                        }
                        d++;
                    }
                    stacklayout.Children.Add(grid);
                }
            }
            else if (st[0].Equals("-2"))
            {
                // On "-2" the server text in st[1] is shown, and after it is dismissed this modal
                // page is popped.
                await DisplayAlert(new txtClass(accountInfo[4]).errTitle, st[1], new txtClass(accountInfo[4]).okBtn);
                await Navigation.PopModalAsync();
            }
        }
        /// <summary>
        /// Replaces the application's root page with a new main menu built from the same
        /// accountInfo. With MainMenuWithMasterDetails set to "1" that is MainPageCS; otherwise it
        /// is a MainMenuPage inside a NavigationPage with its bar hidden. Any exception is
        /// swallowed, so a failure leaves the current page in place.
        /// </summary>
        private void BackToMainMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (new IMPClient.Config.ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
                {
                    MainPageCS mainPage = new MainPageCS(accountInfo,false);
                    Application.Current.MainPage = mainPage;
                }
                else
                {
                    MainMenuPage menu = new MainMenuPage(accountInfo, true);
                    NavigationPage.SetHasNavigationBar(menu, false);
                    Application.Current.MainPage = new NavigationPage(menu);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Handles a selected row in list mode. It stores the account ID, builds a URL-style
        /// parameter string, and reads the flag characters of accountInfo[7] in order 0, 4, 5, 6,
        /// 7. Only the first flag that is '1' runs. An exception anywhere stops the spinner and
        /// ends the attempt with no message.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as AcountItem;
            // Setting SelectedItem to null at the end fires this event again with a null item;
            // this check makes that second call do nothing but clear the selection.
            if (item != null)
            {
                try
                {
                    client.setUrl(accountInfo[2]);
                    // Later pages receive the chosen account through accountInfo[6].
                    accountInfo[6] = item.acountId;
                    // Both username and password are percent-escaped with Uri.EscapeDataString, so
                    // characters like '&' or '=' cannot split the query-style string.
                    String globalParameterString = "ServiceID=" + accountInfo[5] + "&Username=" + Uri.EscapeDataString(accountInfo[0]) + "" +
                                "&Password=" + Uri.EscapeDataString(accountInfo[1]) + "&CustomerID=" + accountInfo[3] + "&AccountID=" + accountInfo[6] + ""
                                + "&LangID=" + accountInfo[4];
                    accountInfo[14] = globalParameterString;
                    // accountInfo[7] is indexed by position, so it needs at least as many
                    // characters as the highest flag checked (8 for the payment flag).
                    if (accountInfo[7][0].Equals('1'))// GetAccounts or not 
                    {

                        ServicesAccountsPage accountPage = new ServicesAccountsPage(accountInfo);
                        await Navigation.PushModalAsync(accountPage);
                    }
                    else if (accountInfo[7][4].Equals('1')) // PreInquiry
                    {
                        // The pre-inquiry sends a fixed body with InguiryID "0". The reply is
                        // unwrapped from its {"d":"..."} envelope by plain string replacement,
                        // then split into code and text.
                        string prereq1 = await client.PostAsync(new CustomJsonClass().GetJsonReguset(accountInfo, "{\"InguiryID\":\"0\"}"), "Inquiry.aspx/Inquiry");//InguiryPage
                        prereq1 = prereq1.Replace("{\"d\":\"", "").Replace("\"}", "");
                        String[] invID = prereq1.Split(',');
                        if (invID[0].Equals("00"))
                        {
                            PreInquiryPage page = new PreInquiryPage(invID[1], accountInfo);
                            await Navigation.PushModalAsync(page);
                        }
                        else
                        {
                            await DisplayAlert(new txtClass(accountInfo[4]).errTitle, invID[1], new txtClass(accountInfo[4]).okBtn);
                        }
                    }
                    else if (accountInfo[7][5].Equals('1'))// get second parameter input
                    {
                        // The second-input page gets the shared array and takes over the flow;
                        // nothing is requested here.
                        SecondInputParameters page = new SecondInputParameters(accountInfo);
                       await Navigation.PushModalAsync(page);
                    }
                    else if (accountInfo[7][6].Equals('1'))// inquery
                    {
                        string firstParameter = "";
                        // Turns the comma-terminated pairs in accountInfo[8] into a JSON object.
                        // Example: "\"A\":\"1\"," becomes "{\"A\":\"1\",", loses its last
                        // character and becomes "{\"A\":\"1\"}". Without this flag the inquiry is
                        // sent with an empty parameter string.
                        if (accountInfo[7][1].Equals('1'))// if account input need more parameters
                        {
                            firstParameter = "{" + accountInfo[8];
                            firstParameter = firstParameter.Remove(firstParameter.Length - 1);
                            firstParameter += "}";                           
                            serviceParameter = firstParameter;

                        }
                        // Example reply {"d":"00,abc"}: after both replacements it becomes
                        // "00,abc", so inv[0] is "00" and inv[1] is "abc".
                        string inquiryResponse = await client.PostAsync(new CustomJsonClass().GetJsonReguset(accountInfo, firstParameter), "Inquiry.aspx/Inquiry");//InguiryPage
                        inquiryResponse = inquiryResponse.Replace("{\"d\":\"", "");
                        inquiryResponse = inquiryResponse.Replace("\"}", "");
                        string[] inv = inquiryResponse.Split(',');
                        load.IsRunning = false;
                        load.IsVisible = false;
                        if (inv[0].Equals("00"))
                        {
                            // The inquiry parameter is kept in accountInfo[13] only on success,
                            // for the inquiry page and any later steps.
                            accountInfo[13] = firstParameter;
                            InquiryPage page = new InquiryPage(inv[1], accountInfo);
                            await Navigation.PushModalAsync(page);
                        }
                        else
                        {
                            await DisplayAlert(new txtClass(accountInfo[4]).errTitle, inv[1], new txtClass(accountInfo[4]).okBtn);
                        }
                    }
                    else if (accountInfo[7][7].Equals('1'))// Payment
                    {
                        // The payment body depends on the service: ID "002" always sends empty
                        // FromDate and ToDate, flag 1 sends the JSON built from accountInfo[8],
                        // and otherwise an empty string is sent.
                        load.IsRunning = true;
                        if (accountInfo[5].Equals("002"))
                        { serviceParameter = "{\"FromDate\":\"\",\"ToDate\":\"\"}"; }
                        else if (accountInfo[7][1].Equals('1'))// if account input need more parameters
                        {
                            String firstParameter_sec = "{" + accountInfo[8];
                            firstParameter_sec = firstParameter_sec.Remove(firstParameter_sec.Length - 1);
                            firstParameter_sec += "}";
                            serviceParameter = firstParameter_sec;
                        }
                        else { serviceParameter = ""; }
                        // accountInfo[8] and [9] are cleared before the payment request, so the
                        // extra input is not carried into later steps.
                        accountInfo[8] = "";
                        accountInfo[9] = "";
                        string paymentResponse = await client.PostAsync(new CustomJsonClass().GetJsonReguset(accountInfo, serviceParameter), "Payment.aspx/Payment");
                        paymentResponse = paymentResponse.Replace("{\"d\":\"", "");
                        paymentResponse = paymentResponse.Replace("\"}", "");
                        string[] parts = paymentResponse.Split(',');
                        if (parts[0].Equals("00"))
                        {
                            App.backButton = true;
                            // Splitting parts[1] on '$' matters only for service ID "000", where
                            // only the first '$' segment becomes the receipt text.
                            string[] arrResponse = parts[1].Split('$');
                            if (accountInfo[4].Equals("1"))
                            {
                                // Both language branches make the same choice: the listed service
                                // IDs and the default case pass parts[1] to ReceiptPage, and "000"
                                // passes arrResponse[0].
                                if (accountInfo[5].Equals("0147") || accountInfo[5].Equals("0148") || accountInfo[5].Equals("0149") || accountInfo[5].Equals("0150") || accountInfo[5].Equals("0160"))
                                {
                                    ReceiptPage page = new ReceiptPage(parts[1], 1, accountInfo);
                                    await Navigation.PushModalAsync(page);
                                }
                                else if (accountInfo[5].Equals("000"))
                                {
                                    ReceiptPage page = new ReceiptPage(arrResponse[0], 1, accountInfo);
                                    await Navigation.PushModalAsync(page);
                                }
                                else {
                                    ReceiptPage page = new ReceiptPage(parts[1], 1, accountInfo);
                                    await Navigation.PushModalAsync(page);
                                }
                            }
                            else
                            {
                                if (accountInfo[5].Equals("0147") || accountInfo[5].Equals("0148") || accountInfo[5].Equals("0149") || accountInfo[5].Equals("0150") || accountInfo[5].Equals("0160"))
                                {
                                    ReceiptPage page = new ReceiptPage(parts[1], 1, accountInfo);
                                    await Navigation.PushModalAsync(page);
                                }
                                else if (accountInfo[5].Equals("000"))
                                {
                                    ReceiptPage page = new ReceiptPage(arrResponse[0], 1, accountInfo);
                                    await Navigation.PushModalAsync(page);
                                }
                                
                                else {
                                    ReceiptPage page = new ReceiptPage(parts[1], 1, accountInfo);
                                    await Navigation.PushModalAsync(page);
                                }
                            }
                        }
                        else
                        {
                            // On a failed payment the server text after the first comma is shown;
                            // the page stays open.
                            await DisplayAlert(new txtClass(accountInfo[4]).errTitle, parts[1], new txtClass(accountInfo[4]).okBtn);
                        }
                        // Also reached after a successful receipt push, so the spinner is stopped
                        // on both outcomes.
                        load.IsRunning = false;
                    }
                }
                catch (Exception) { load.IsRunning = false; }
            }
            // Clearing the selection lets the same row be chosen again. It runs even when the item
            // was null or an exception was caught.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Asks for confirmation on the UI thread and calls getLogout only when the first,
        /// Yes-labelled button is chosen.
        /// </summary>
        private  void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () => {
                if (await DisplayAlert(new txtClass(accountInfo[4]).titleMessage, new txtClass(accountInfo[4]).bodyMessage, new txtClass(accountInfo[4]).YesLabel, new txtClass(accountInfo[4]).NoLabel)) // show a dialog
                {
                    ConvertResponse convert = new ConvertResponse();
                    convert.getLogout(Convert.ToInt32(accountInfo[4]));
                }
            });
        }
        /// <summary>
        /// Shrinks the back button to 60% over 400 ms, restores it over another 400 ms, then pops
        /// this modal page. Exceptions, such as when there is no modal page to pop, are ignored.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            try{
            await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
            await backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Handles a tapped tile in grid mode with the same flag order as OnItemSelected. Here the
        /// reply code is the first two characters and the body is everything after index 3, so
        /// commas inside the body are kept. Exceptions stop the spinner and end the attempt with no
        /// message.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                client.setUrl(accountInfo[2]);
                // Finds the index of the tapped tile by comparing the sender with each stored
                // StackLayout, then uses that index to read key.
                for (int s = 0; s < stack.Length; s++)
                {
                    if (sender == stack[s])
                    {
                        accountInfo[6] = key[s];
                        // Unlike the list handler, this string contains no Password field and puts
                        // the username in without escaping.
                        String globalParameterString = "ServiceID=" + accountInfo[5] + "&Username=" + accountInfo[0] + "" +
                                           "&CustomerID=" + accountInfo[3] + "&AccountID=" + accountInfo[6] + ""
                                           + "&LangID=" + accountInfo[4];
                        accountInfo[14] = globalParameterString;
                        if (accountInfo[7][0].Equals('1'))// GetAccounts or not 
                        {

                            ServicesAccountsPage accountPage = new ServicesAccountsPage(accountInfo);
                            await Navigation.PushModalAsync(accountPage);
                        }
                        else if (accountInfo[7][4].Equals('1'))// PreInquiry
                        {
                            string prereq = await client.PostAsync(new CustomJsonClass().GetJsonReguset(accountInfo, "{\"InguiryID\":\"0\"}"), "Inquiry.aspx/Inquiry");//InguiryPage
                            prereq = prereq.Replace("{\"d\":\"", "").Replace("\"}", "");
                            // Example: "00,a,b" gives stat "00" and body "a,b". invID[1] is only
                            // "a" and is used only in the error alert. Replies shorter than three
                            // characters make Substring throw, which ends in the catch.
                            String stat = prereq.Substring(0, 2);
                            String body = prereq.Substring(3, prereq.Length - 3);
                            String[] invID = prereq.Split(',');
                            if (stat.Equals("00"))
                            {
                                PreInquiryPage page = new PreInquiryPage(body, accountInfo);
                                await Navigation.PushModalAsync(page);
                            }
                            else
                            {
                                await DisplayAlert(new txtClass(accountInfo[4]).errTitle, invID[1], new txtClass(accountInfo[4]).okBtn);
                            }
                            // The break leaves the search loop as soon as the tapped tile is
                            // handled; the break at the end of the match also covers the branch
                            // that has none.
                            break;
                        }


                        else if (accountInfo[7][5].Equals('1'))// get second parameter input
                        {
                            SecondInputParameters page = new SecondInputParameters(accountInfo);
                            await Navigation.PushModalAsync(page);
                            break;
                        }
                        else if (accountInfo[7][6].Equals('1'))// inquery
                        {
                            string firstParameter = "";
                            if (accountInfo[7][1].Equals('1'))// if account input need more parameters
                            {
                                firstParameter = "{" + accountInfo[8];
                                firstParameter = firstParameter.Remove(firstParameter.Length - 1);
                                firstParameter += "}";                                
                                serviceParameter = firstParameter;
                            }
                            string inquiryResponse = await client.PostAsync(new CustomJsonClass().GetJsonReguset(accountInfo, firstParameter), "Inquiry.aspx/Inquiry");//InguiryPage
                            inquiryResponse = inquiryResponse.Replace("{\"d\":\"", "");
                            inquiryResponse = inquiryResponse.Replace("\"}", "");
                         
                            // Same code and body split as the pre-inquiry. On success the full
                            // body after "00," goes to InquiryPage, and on failure it is shown in
                            // the alert.
                            String stat = inquiryResponse.Substring(0, 2);
                            String body = inquiryResponse.Substring(3, inquiryResponse.Length - 3);
                            String[] inv = inquiryResponse.Split(',');
                            load.IsRunning = false;
                            load.IsVisible = false;
                            if (stat.Equals("00"))
                            {
                                accountInfo[13] = firstParameter;
                                InquiryPage page = new InquiryPage(body, accountInfo);
                                await Navigation.PushModalAsync(page);
                            }
                            else
                            {
                                await DisplayAlert(new txtClass(accountInfo[4]).errTitle, body, new txtClass(accountInfo[4]).okBtn);
                            }
                            break;
                        }
                        else if (accountInfo[7][7].Equals('1'))// Payment
                        {
                            load.IsRunning = true;
                            if (accountInfo[5].Equals("002"))
                            { serviceParameter = "{\"FromDate\":\"\",\"ToDate\":\"\"}"; }
                            else if (accountInfo[7][1].Equals('1'))// if account input need more parameters
                            {
                                String firstParameter = "{" + accountInfo[8];
                                firstParameter = firstParameter.Remove(firstParameter.Length - 1);
                                firstParameter += "}";
                                serviceParameter = firstParameter;
                            }
                            else { serviceParameter = ""; }
                            // As in the list handler, the extra input is cleared only after it has
                            // been built into serviceParameter.
                            accountInfo[8] = "";
                            accountInfo[9] = "";

                            string paymentResponse = await client.PostAsync(new CustomJsonClass().GetJsonReguset(accountInfo, serviceParameter), "Payment.aspx/Payment");
                            paymentResponse = paymentResponse.Replace("{\"d\":\"", "");
                            paymentResponse = paymentResponse.Replace("\"}", "");
                            // stat decides success, but the listed service IDs still receive
                            // parts[1], the text up to the next comma, and every other ID except
                            // "000" receives the full body.
                            String stat = paymentResponse.Substring(0, 2);
                            String body = paymentResponse.Substring(3, paymentResponse.Length - 3);
                            String[] parts = paymentResponse.Split(',');
                            if (stat.Equals("00"))
                            {
                                String[] arrResponse = parts[1].Split('$');
                                if (accountInfo[4].Equals("1"))
                                {
                                    if (accountInfo[5].Equals("0147") || accountInfo[5].Equals("0148") || accountInfo[5].Equals("0149") || accountInfo[5].Equals("0150") || accountInfo[5].Equals("0160"))
                                    {
                                        ReceiptPage page = new ReceiptPage(parts[1], 1, accountInfo);
                                        await Navigation.PushModalAsync(page);
                                    }
                                    else if (accountInfo[5].Equals("000"))
                                    {
                                        ReceiptPage page = new ReceiptPage(arrResponse[0], 1, accountInfo);
                                        await Navigation.PushModalAsync(page);
                                    }
                                    else {
                                        // Default case: ReceiptPage gets everything after "00,",
                                        // commas included.
                                        ReceiptPage page = new ReceiptPage(body, 1, accountInfo);
                                        await Navigation.PushModalAsync(page);
                                    }
                                }
                                else
                                {
                                    if (accountInfo[5].Equals("0147") || accountInfo[5].Equals("0148") || accountInfo[5].Equals("0149") || accountInfo[5].Equals("0150") || accountInfo[5].Equals("0160"))
                                    {
                                        ReceiptPage page = new ReceiptPage(parts[1], 1, accountInfo);
                                        await Navigation.PushModalAsync(page);
                                    }
                                    else if (accountInfo[5].Equals("000"))
                                    {
                                        ReceiptPage page = new ReceiptPage(arrResponse[0], 1, accountInfo);
                                        await Navigation.PushModalAsync(page);
                                    }
                                    else {
                                        ReceiptPage page = new ReceiptPage(body, 1, accountInfo);
                                        await Navigation.PushModalAsync(page);
                                    }
                                }
                            }
                            else
                            {
                                // The alert shows only parts[1], the text between the first and
                                // second commas.
                                await DisplayAlert(new txtClass(accountInfo[4]).errTitle, parts[1], new txtClass(accountInfo[4]).okBtn);
                            }
                            load.IsRunning = false;
                        }
                        // Stops the scan after the matching tile, whichever branch ran, so at most
                        // one request is made per tap.
                        break;
                    }
                }

            }
            catch (Exception) { load.IsRunning = false; }
        }
    }
}
