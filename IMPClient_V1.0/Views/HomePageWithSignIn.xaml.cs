/*
 * Shows the app's public home menu, fetched from the server, together with a username/password
 * sign-in form, in English when LangID is 1 and in Arabic for any other value. The language
 * constructor styles the controls from ConfigClass keys, sets the texts for the chosen language,
 * and starts CreateMenu. CreateMenu splits the comma-separated server reply into arr and builds
 * either a ListView or a grid of tapped tiles. The arr, MainMenu and per-tile arrays it fills are
 * then read by the tap handler, the item-selection handler and the language switch. Login_Click
 * posts the credentials and moves to the next page depending on the reply fields.
 */
namespace IMPClient_V1._0.Views
{
    using IMPClient.Config;
    using IMPClient.Model;
    using IMPClient.RestClinet;
    using IMPClient.ViewModel;
    using IMPClient_V1._0.Views.ExtraMenu;
    using IMPClient_V1._0.Views.Login;
    using IMPClient_V1._0.Views.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    public partial class HomePageWithSignIn : ContentPage
    {
        #region Initialize and Create Varaible ************************
        /// <summary>
        /// Assigned only when the menu is built as a list; Lang_Switch_Clicked and OnItemSelected
        /// use it in that mode.
        /// </summary>
        private ListView listView;
        /// <summary>
        /// While true, CreateMenu fetches the menu from the server; the shown code never sets it to
        /// false, so each Reload fetches again.
        /// </summary>
        private bool FirstLoad = true;
        /// <summary>
        /// Both arrays are allocated with 15 slots in the grid branch of CreateMenu, and language()
        /// indexes label by menu position.
        /// </summary>
        private Image[] image;
        private Label[] label;
        /// <summary>
        /// These four arrays are parallel and indexed by the tile's menu position n; the tap
        /// handler finds the tapped tile in stack and reads keys, keys2 and url at the same index.
        /// </summary>
        StackLayout[] stack = new StackLayout[15];
        private string[] keys = new string[15];
        private string[] keys2 = new string[15];
        private string[] url = new string[15];
        /// <summary>
        /// Set by the Reload button so that the next CreateMenu run removes the stale first child
        /// and clears the error message.
        /// </summary>
        private bool netWorkErrorReload = false;
        /// <summary>
        /// Read from the "homeMenuType" key: 1 builds a list, any other value builds a grid.
        /// </summary>
        private int MenuTypeId;
        /// <summary>
        /// Defaults to 2 (Arabic) when the parameterless constructor is used.
        /// </summary>
        private int LangID = 2;
        /// <summary>
        /// Alert texts for empty fields, set per language in the constructor and shown by
        /// Login_Click.
        /// </summary>
        private string USERMSG;
        private string PASSMSG;
        /// <summary>
        /// Account data handed to the next page; Login_Click fills slot 0 with the username, 1 with
        /// the password, 2 with urlMode, 3 and 4 from the reply or the language.
        /// </summary>
        string[] AccountInfo = new string[15];
        List<menuItem> MainMenu;
        /// <summary>
        /// Server reply split on commas: arr[0] is a status ("00" menu, "-2" no network, "-1" no
        /// menu); for "-2", arr[1] and arr[2] hold the English and Arabic messages.
        /// </summary>
        string[] arr;
        #endregion
        #region Initial Controll ***************************************
        /// <summary>
        /// Only loads the XAML; no styling, texts or menu are set up here.
        /// </summary>
        public HomePageWithSignIn()
        {
            InitializeComponent();

        }
        public HomePageWithSignIn(int langId)
        {
            InitializeComponent();

            // Must be set before the language branch below, which picks all texts from it.
            LangID = langId;

            // Color And Font Controller

            LoginButton.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            LoginButton.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            username.Style = (Style)Application.Current.Resources["EnteryStyle"];
            butPassword.Style = (Style)Application.Current.Resources["EnteryStyle"];
            LoginButton.Style = (Style)Application.Current.Resources["newbuttonStyle"];

            // Language Controller
            if (LangID == 1)
            {
                USERMSG = "Please Enter User Name";
                PASSMSG = "Please Enter Password";
                username.Placeholder = "Enter User Name";
                butPassword.Placeholder = "Enter Password";
                LoginButton.Text = "Login";
            }
            else
            {
                USERMSG = "ادخل اسم المستخدم";
                PASSMSG = "ادخل كلمة المرور";
                username.Placeholder = "ادخل اسم المستخدم";
                butPassword.Placeholder = "ادخل كلمة المرور";
                LoginButton.Text = "تسجيل الدخول";
            }

            // The label shows the name of the other language, the one a tap switches to.
            LangLabel.Text = LangID == 1 ? "عربي" : "English";

            // Color And Font Controller
            Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            LangLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.FontSize = Convert.ToInt32(new ConfigClass().GetKey("headerFontSize"));
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
            LangLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            // Read before CreateMenu runs, since CreateMenu chooses list or grid from it.
            MenuTypeId = Convert.ToInt32(new ConfigClass().GetKey("homeMenuType"));
            labelHeader.Text = LangID == 1 ? "Main Menu" : "الرئسية";
            // CreateMenu is async void, so the constructor returns before the menu arrives and the
            // load indicator runs meanwhile.
            this.CreateMenu();
        }
        #endregion
        #region CreateMenu.........
        /// <summary>
        /// Fetches the menu and adds the list, the grid, a Reload button or a login redirect to
        /// stacklayout according to arr[0]; any exception is caught and ignored.
        /// </summary>
        private async void CreateMenu()
        {
            try
            {
                load.IsRunning = true;
                //Getting the Main menu from Urlmode (Server) ........
                if (FirstLoad)
                {
                    RestClient_API clint = new RestClient_API();
                    clint.setUrl(new ConfigClass().GetKey("urlMode"));
                    MainMenu = new List<menuItem>();
                    // For a successful reply only arr[1] is used as menu data, so anything after a
                    // second comma is not read.
                    string Menu = await clint.GetMainMenu(1);
                    arr = Menu.Split(',');
                }
                load.IsRunning = false;
                // On a retry this relies on the earlier Reload button being stacklayout's first
                // child.
                if (netWorkErrorReload)
                {
                    stacklayout.Children.RemoveAt(0);
                    massegeNET.Text = "";
                }

                // Number of grid rows, computed in the grid branch.
                int c;
                if (arr[0].Equals("00"))
                {
                    image = new Image[15];
                    label = new Label[15];
                    load.IsVisible = false;
                    massegeNET.IsVisible = false;
                    MainMenu = new ConvertResponse().GetMenuItem(arr[1]);
                    // The first parsed entry is dropped before display; on an empty list First()
                    // throws and the catch below ends the method.
                    MainMenu.Remove(MainMenu.First());
                    // Check if the type of menu is List or Grid........
                    if (MenuTypeId == 1)
                    {
                        ScrollView scrollView = new ScrollView();
                        listView = new ListView();
                        scrollView.Content = listView;

                        if (LangID == 1)
                            listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                        else
                            listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));

                        listView.ItemsSource = MainMenu;
                        // Gives the list 50 units per item so it shows all rows, e.g. 6 items give
                        // a height of 300.
                        listView.HeightRequest = 50 * (MainMenu.Count);
                        listView.HasUnevenRows = true;
                        listView.ItemSelected += OnItemSelected;
                        stacklayout.Children.Add(scrollView);
                    }
                    else
                    {

                        // Custom The grid Menu .........
                        if (MainMenu.Count % 3 == 0)
                            c = MainMenu.Count / 3;
                        else
                            c = (MainMenu.Count / 3) + 1;

                        // Index n is used for all arrays, so with the 15-slot image, label and
                        // stack arrays a 16th item throws; the catch swallows it and the grid is
                        // never added.
                        var tapGestureRecognizer = new TapGestureRecognizer[15];
                        StackLayout[] stackL = new StackLayout[20];
                        Grid grid = new Grid
                        {
                            RowSpacing = 2,
                            ColumnSpacing = 2
                        };
                        for (int i = 0; i < c; i++)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        }
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        // j is the row, k the column, n the item index: item 0 goes to (0,0), item
                        // 2 to (2,0), item 3 wraps to (0,1).
                        int j = 0, k = 0, n = 0;
                        foreach (var m in MainMenu)
                        {
                            image[n] = new Image();
                            label[n] = new Label();
                            stackL[n] = new StackLayout();
                            label[n].Text = LangID == 1 ? m.LabelNameEN : m.LabelNameAR;
                            label[n].Style = (Style)Application.Current.Resources["labelStyle"];
                            label[n].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                            label[n].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                            label[n].HorizontalTextAlignment = TextAlignment.Center;
                            keys[n] = m.key;
                            keys2[n] = m.key1;
                            url[n] = m.URL;
                            // "-1" means the icon comes from imageIcon; otherwise the relative
                            // path is appended to the value of config key "1".
                            if (m.imageIconURL.Equals("-1"))
                            {
                                image[n].Source = m.imageIcon;
                            }
                            else
                            {
                                image[n].Source = ImageSource.FromUri(new Uri(new ConfigClass().GetKey("1") + m.imageIconURL));

                            }
                            image[n].Style = (Style)Application.Current.Resources["buttonStyle"];
                            tapGestureRecognizer[n] = new TapGestureRecognizer();
                            // Every tile shares this one handler, which identifies the tile by
                            // comparing the sender with stack.
                            tapGestureRecognizer[n].Tapped += TapGestureRecognizer_Tapped;

                            stack[n] = new StackLayout();
                            stack[n].GestureRecognizers.Add(tapGestureRecognizer[n]);
                            stack[n].BackgroundColor = Color.White;
                            stackL[n].Children.Add(image[n]);
                            stack[n].Children.Add(stackL[n]);
                            stack[n].Padding = new Thickness(0, 15, 0, 5);
                            stack[n].Children.Add(label[n]);
                            // Xamarin.Forms Add(view, left, top) puts the tile in column k and row
                            // j.
                            grid.Children.Add(stack[n], k, j);

                            k++;
                            if (k == 3)
                            {
                                k = 0;
                                j++;
                            }
                            n++;
                        }
                        stacklayout.Children.Add(grid);
                    }
                }
                // No NetWork ---
                else if (arr[0].Equals("-2"))
                {
                    // Picks the English or Arabic message from the reply; Lang_Switch_Clicked
                    // swaps it later.
                    massegeNET.Text = LangID == 1 ? arr[1] : arr[2];
                    Button reload = new Button
                    {
                        Text = "Reload",
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    // A retry reruns the whole method, and with FirstLoad still true it fetches
                    // the menu again.
                    reload.Clicked += (s, e) =>
                    {
                        netWorkErrorReload = true;
                        this.CreateMenu();
                    };
                    stacklayout.Children.Add(reload);
                }
                // No Menu for User if be Sign in
                else if (arr[0].Equals("-1"))
                {
                    // With no menu for this user, sends them to the login page in the same
                    // language.
                    await Navigation.PushAsync(new LoginPage(LangID));
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Method to update the Name of Label Mwnu with Changing the Language............
        // Change the label name if the language change
        void language()
        {
            // Walks MainMenu in the order CreateMenu filled label, so label[i] belongs to item i;
            // used only in grid mode, and a null label array ends in the empty catch.
            try
            {
                int i = 0;

                foreach (var m in MainMenu)
                {
                    if (LangID == 2)
                    {
                        label[i].Text = m.LabelNameAR;
                    }
                    else
                    {
                        label[i].Text = m.LabelNameEN;
                    }
                    i++;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region drawer Menu Controller........
        /// <summary>
        /// Left empty; nothing happens when this is clicked.
        /// </summary>
        private void Menu_Switch_Clicked(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Toggles LangID between 1 and 2 and updates the header, any network message, and the menu
        /// texts; list mode swaps the cell template, grid mode calls language().
        /// </summary>
        private void Lang_Switch_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (LangID == 2)
                {
                    LangID = 1;
                    LangLabel.Text = "عربي";
                    labelHeader.Text = "Main Menu";
                    // arr is null until the first reply arrives, so a tap before that ends in the
                    // catch.
                    if (arr[0].Equals("-2"))
                    {
                        massegeNET.Text = arr[1];
                    }
                    if (MenuTypeId == 1)
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                    else
                        language();
                }
                else
                {
                    LangID = 2;
                    LangLabel.Text = "English";
                    labelHeader.Text = "الرئسية";
                    if (arr[0].Equals("-2"))
                    {
                        massegeNET.Text = arr[2];
                    }
                    if (MenuTypeId == 1)
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));
                    else
                        language();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region ListView Event Method........
        /// <summary>
        /// Routes a tapped list item: key "1" opens a web page, key "0" with key2 "0" opens login,
        /// key "0" with key2 "1" opens the map page.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as menuItem;
            if (item != null)
            {
                if (item.key.Equals("1"))
                {
                    string pageUrl = "";

                    if (item.URL.Contains("http"))
                    {
                        pageUrl = item.URL;
                    }
                    else
                    {
                        // Two lookups: the value stored under "urlMode" is itself used as the key
                        // of the base address for relative URLs.
                        pageUrl = new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + item.URL;
                    }
                    WebViewPage webViewPage = new WebViewPage(pageUrl, LangID.ToString());
                    await Navigation.PushModalAsync(webViewPage);
                }
                else if (item.key.Equals("0") && item.key2.Equals("0"))
                {
                    LoginPage loginPage = new LoginPage(LangID);
                    await Navigation.PushModalAsync(loginPage);

                }
                else if (item.key.Equals("0") && item.key2.Equals("1"))
                {

                    string mapUrl = new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + "map/map.aspx";
                    WebViewPage mapPage = new WebViewPage(mapUrl, LangID.ToString());
                    await Navigation.PushModalAsync(mapPage);
                }
            }
            // Clearing the selection lets the same item be tapped again; the resulting null
            // selection event is skipped by the null check.
            listView.SelectedItem = null;
        }
        #endregion

        #region Method to User can login to show his Menu...........
        // Login with Sign in Account
        private async void Login_Click(object sender, EventArgs args)
        {
            if (String.IsNullOrEmpty(username.Text))
            {
                await DisplayAlert(new txtClass(LangID.ToString()).errTitle, USERMSG, new txtClass(LangID.ToString()).okBtn);
                username.Focus();
            }
            else if (String.IsNullOrEmpty(butPassword.Text))
            {
                await DisplayAlert(new txtClass(LangID.ToString()).errTitle, PASSMSG, new txtClass(LangID.ToString()).okBtn);
                butPassword.Focus();
            }
            else
            {
                if (!String.IsNullOrEmpty(username.Text) && !String.IsNullOrEmpty(butPassword.Text))
                {
                    try
                    {
                        load.IsRunning = true;
                        RestClient_API client = new RestClient_API();
                        client.setUrl(new ConfigClass().GetKey("urlMode"));
                        string Veriosn = new ConfigClass().GetKey("Version");
                        string response = await client.userLogin(username.Text, butPassword.Text, Veriosn, LangID.ToString());
                        // welcome[0] is "0" on success; otherwise welcome[1] carries the error
                        // text shown below.
                        string[] welcome = response.Split(',');

                        load.IsRunning = false;

                        // These slots are filled before the status is checked, so they hold the
                        // entered values even on failure.
                        AccountInfo[0] = username.Text;
                        AccountInfo[1] = butPassword.Text;
                        AccountInfo[4] = LangID.ToString();
                        //Sucessful Login
                        if (welcome[0].Equals("0"))
                        {
                            // The extra data is stored on App before either success path
                            // navigates.
                            App.AdditionalString = await client.GetAdditionalData(username.Text, butPassword.Text, LangID.ToString());
                            // When field 38 of the reply is "-1", App.IsPasswordExpared is set,
                            // fixed placeholder values go into AccountInfo, and the user goes to
                            // SecondInputParameters; the return skips the welcome handling.
                            if (welcome[38].Equals("-1"))
                            {
                                AccountInfo[5] = "0520";
                                AccountInfo[6] = "";
                                AccountInfo[7] = "00000101000";
                                AccountInfo[9] = "95";
                                AccountInfo[3] = welcome[36];
                                AccountInfo[2] = new ConfigClass().GetKey("urlMode");
                                App.SesstionNow = new SessionClass().getTime();
                                App.IsPasswordExpared = true;
                                SecondInputParameters secondInputParameters = new SecondInputParameters(AccountInfo);
                                await Navigation.PushModalAsync(secondInputParameters);
                                return;
                            }
                            // Welcome message Disable by developer
                            if (new ConfigClass().GetKey("loginInfo").Equals("0"))
                            {
                                string[] res = response.Split(',');
                                AccountInfo[3] = res[36];
                                // Overwrites the language slot set above with field 40 of the
                                // reply.
                                AccountInfo[4] = res[40];
                                AccountInfo[2] = new ConfigClass().GetKey("urlMode");
                                MainMenuPage mainMenu = new MainMenuPage(AccountInfo, false);
                                NavigationPage.SetHasNavigationBar(mainMenu, false);
                                Application.Current.MainPage = new NavigationPage(mainMenu);
                            }
                            else
                            {
                                // WelcomePage receives the raw reply as well as AccountInfo.
                                WelcomePage welcomePage = new WelcomePage(response, AccountInfo);
                                await Navigation.PushModalAsync(welcomePage);
                            }
                        }
                        else
                        {
                            // The title language comes from AccountInfo[4], which at this point
                            // holds LangID.
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, welcome[1], new txtClass(LangID.ToString()).okBtn);
                        }
                    }
                    catch (Exception)
                    {
                        // Only stops the load indicator; no message is shown for a failed request.
                        load.IsRunning = false;
                    }
                }
            }
        }
        #endregion

        #region Event On Clicked for grid View Menu...........
        // For Grid View
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Compares the sender against all 15 stack slots; unfilled slots are null and never
            // match.
            try
            {
                for (int i = 0; i < 15; i++)
                {
                    if (sender == stack[i])
                    {
                        if (keys[i].Equals("1"))
                        {
                            string pageUrl = "";

                            if (url[i].Contains("http"))
                            {
                                pageUrl = url[i];
                            }
                            else
                            {
                                // Relative tile URLs are prefixed with the value of config key
                                // "2", unlike the list path, which uses the urlMode lookup.
                                pageUrl = new ConfigClass().GetKey("2") + url[i];
                            }
                            WebViewPage webViewPage = new WebViewPage(pageUrl, LangID.ToString());
                            await Navigation.PushModalAsync(webViewPage);
                        }
                        else if (keys[i].Equals("0") && !url[i].Equals("-1"))
                        {
                            LoginPage loginPage = new LoginPage(LangID);
                            await Navigation.PushModalAsync(loginPage);
                        }
                        else if (keys[i].Equals("0") && keys2[i].Equals("1"))
                        {
                            string mapUrl = new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + "map/map.aspx";
                            WebViewPage mapPage = new WebViewPage(mapUrl, LangID.ToString());
                            await Navigation.PushModalAsync(mapPage);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

    }
}
