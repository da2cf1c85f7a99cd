/*
 * Builds a page that shows either the user's service accounts or the sub-menu items of one menu,
 * fetched from a REST service, and opens the next page when an item is picked. The string array
 * passed in carries the session state: index 4 selects English or Arabic text, index 2 the service
 * URL, and other indices feed the requests and the header. That same array object is handed to
 * every page opened from here. Each constructor styles the header and bottom bar from ConfigClass
 * keys and then starts one async loader. The loader renders the items either as a ListView or as a
 * two-column grid of tappable icon tiles, and grid taps are resolved through the parallel stack
 * and key arrays it fills. A small page at the end shows one image at full size with a Back
 * button.
 */
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;

using Plugin.Geolocator;

using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace IMPClient_V1._0.Views.Services
{
    public partial class ServicesAccountsPage : ContentPage
    {
        /// <summary>
        /// Set only by the sub-menu constructor; it is the menu key sent to GetMenuData to fetch
        /// that menu's items.
        /// </summary>
        public string MenuId
        {
            get;
            private set;
        }

        /// <summary>
        /// Parallel to key, image and label: entry i of each belongs to the same grid tile. The
        /// grid branch of either loader replaces them with arrays of exactly re.Count entries, so
        /// the tap handlers' loops cover every tile.
        /// </summary>
        private Xamarin.Forms.StackLayout[] stack = new StackLayout[20];
        /// <summary>
        /// Holds each grid tile's navigation key: the item key for sub-menus, or the meter number
        /// for accounts.
        /// </summary>
        private string[] key = new string[20];
        private ListView listView;
        /// <summary>
        /// Chooses the layout: 1 renders a ListView, and any other value renders the two-column
        /// tile grid.
        /// </summary>
        private int MenuTypeId;
        private Image[] image;
        private Label[] label;
        /// <summary>
        /// The sub-menu data handed on to every SubMenuPage opened from here.
        /// </summary>
        List<SubMenuItemData> db;

        /// <summary>
        /// Replaced by the constructor argument; it keeps this blank 15-slot array only when the
        /// parameterless constructor is used.
        /// </summary>
        string[] AcountInfo = new string[15];
        /// <summary>
        /// Builds only the XAML; no data is loaded and no header styling is applied.
        /// </summary>
        public ServicesAccountsPage()
        {

            InitializeComponent();
        }
        /// <summary>
        /// Account-list mode: the header text comes from acountinfo[10], and the layout type is
        /// read from the ServicesAccMenuType key.
        /// </summary>
        public ServicesAccountsPage(string[] acountinfo)
        {
            InitializeComponent();
            AcountInfo = acountinfo;
            db = new ConvertResponse().GetSubMenuItemData(App.ServicesResponse.Split(',')[1]); // the meters' sub-menus (011, 012) need the services list too

            // When SesstionCheck reports true, an alert is queued on the UI thread. Both buttons
            // of this alert log the user out.
            if (new SessionClass().SesstionCheck())
            {
                var op = new ConvertResponse();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AcountInfo[4]).sessionTitle, new txtClass(AcountInfo[4]).sessionbody,
                       new txtClass(AcountInfo[4]).okBtn, "."))
                    {
                        op.getLogout(Convert.ToInt32(AcountInfo[4]));

                    }
                    else
                    {

                        op.getLogout(Convert.ToInt32(AcountInfo[4]));
                    }
                });
            }
            // "-1" marks that no header icon is set, so the bundled logo.png is shown instead.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
            }

            this.Logout.Clicked += Logout_Clicked;
            //Header Styling
            this.Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
           this.HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));

            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Text = new txtClass(acountinfo[4]).backlabel;
            logoutLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            //Bottom style
            this.bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            // Convert.ToInt32 throws if the configured value is not an integer, and the rest of
            // the page would then never be built.
            MenuTypeId = Convert.ToInt32(new ConfigClass().GetKey("ServicesAccMenuType"));
            MainMenuLabel.Text = new txtClass(acountinfo[4]).ServicesMenu;
            MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.Text = acountinfo[10];
            // Runs as async void, so the constructor returns before the request finishes; tiles or
            // rows are added to stacklayout once the response arrives.
            CreateServicesAccount();
        }
        /// <summary>
        /// Sub-menu mode: this shows the children of menuId, and the layout type is read from the
        /// SubMenuType key.
        /// </summary>
        public ServicesAccountsPage(string menuId, List<SubMenuItemData> db, string[] acountinfo)
        {
            InitializeComponent();
            MenuId = menuId;
            AcountInfo = acountinfo;
            this.db = db;
            // Unlike the account constructor, this alert logs out only when the OK button is
            // chosen; choosing No leaves the page open.
            if (new SessionClass().SesstionCheck())
            {
                var op = new ConvertResponse();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AcountInfo[4]).sessionTitle, new txtClass(AcountInfo[4]).sessionbody,
                        new txtClass(AcountInfo[4]).okBtn, new txtClass(AcountInfo[4]).NoLabel))
                    {
                        op.getLogout(Convert.ToInt32(AcountInfo[4]));
                    }
                });
            }
            this.Logout.Clicked += Logout_Clicked;
            logoutLabel.Text = new txtClass(acountinfo[4]).logout;
            //Header Styling
            this.Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));

            this.HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));

            backLabel.Text = new txtClass(acountinfo[4]).backlabel;
            //Bottom style
            this.bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));

            labelHeader.Text = acountinfo[10];
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");

            // This read happens before CreateOrderSubMenu starts, so the loader sees the sub-menu
            // layout type.
            MenuTypeId = Convert.ToInt32(new ConfigClass().GetKey("SubMenuType"));
            MainMenuLabel.Text = new txtClass(acountinfo[4]).ServicesMenu;
            MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));

            CreateOrderSubMenu();
        }
        /// <summary>
        /// Fetches the items of MenuId and renders them. The reply is a comma-split string: "00"
        /// means success with the item data in the second field, "-2" shows an error alert and
        /// closes this modal page, and any other code shows the second field as text in massegeNET.
        /// </summary>
        public async void CreateOrderSubMenu()
        {
            image = new Image[50];
            label = new Label[50];
            List<SubMenuItem> re = new List<SubMenuItem>();
            RestClient_API rest_api = new RestClient_API();
            rest_api.setUrl(AcountInfo[2]);
            // The spinner runs only while the request is pending and is stopped before the reply
            // is parsed, whatever the result.
            Loading.IsRunning = true;
            string req = await rest_api.GetMenuData(13, MenuId, AcountInfo[0], AcountInfo[1]);
            Loading.IsRunning = false;

            // Only the text up to the next comma reaches resposne[1], and an empty reply leaves no
            // resposne[1] to read.
            string[] resposne = req.Split(',');
            if (resposne[0].Equals("00"))
            {
                re = new ConvertResponse().GetSubMenuItem(resposne[1]);
                if (MenuTypeId == 1)
                {

                    ScrollView liststack = new ScrollView();
                    listView = new ListView { };
                    liststack.Content = listView;
                    // Exchnage ArabicClass
                    if (AcountInfo[4] == "1")
                    {
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                    }
                    else
                    {
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));
                    }
                    listView.ItemsSource = re;
                    listView.HasUnevenRows = true;
                    listView.ItemSelected += OnItemSelected;
                    stacklayout.Children.Add(liststack);
                }
                else
                {
                    // Row count is the item count divided by two, rounded up. For example, 5 items
                    // give 5/2 = 2, plus 1, so 3 rows; 4 items give 2 rows. An empty list gives 0
                    // rows and an empty grid.
                    int count = 0;
                    if (re.Count % 2 == 0)
                    {
                        count = re.Count / 2;
                    }
                    else
                    {
                        count = re.Count / 2 + 1;
                    }
                    TapGestureRecognizer[] label_click = new TapGestureRecognizer[re.Count];
                    stack = new StackLayout[re.Count];
                    key = new string[re.Count];
                    image = new Image[re.Count];
                    label = new Label[re.Count];
                    stacklayout.Spacing = 10;
                    Grid Grid1 = new Grid { RowSpacing = 3, ColumnSpacing = 3 };

                    for (int i = 1; i <= count; i++)
                    {
                        Grid1.RowDefinitions.Add(
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    }

                    Grid1.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Grid1.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    int y = 0;
                    int x = 0;
                    int i1 = 0;
                    // Tiles fill left to right, two per row: x resets to 0 and y advances after
                    // every second item. For example, the fourth item (i1 = 3) lands at column 1,
                    // row 1.
                    foreach (var it in re)
                    {
                        // Exchnage Arabic
                        if (AcountInfo[4].Equals("1"))
                        {
                            label[i1] = new Label { Text = it.LabelNameEN,FontSize= Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize")),
                                TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor")),
                                HorizontalTextAlignment=TextAlignment.Center
                            };
                        }
                        else
                        {
                            label[i1] = new Label { Text = it.LabelNameAR, FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize")),
                                TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor")),
                                HorizontalTextAlignment = TextAlignment.Center
                            };
                        }
                        image[i1] = new Image { };
                        // "-1" means the item has no remote icon, so its local imageIcon is used.
                        // Otherwise the relative imageIconURL is appended to the value stored
                        // under config key "1" to form an absolute Uri.
                        if (it.imageIconURL != "-1")
                        {
                            image[i1].Source = ImageSource.FromUri(new Uri(new ConfigClass().GetKey("1") + it.imageIconURL));
                        }
                        else
                        {
                            image[i1].Source = it.imageIcon;
                        }
                        image[i1].Style = (Style)Application.Current.Resources["buttonStyle"];
                        label[i1].Style = (Style)Application.Current.Resources["labelStyle"];
                        key[i1] = it.key;
                        label_click[i1] = new TapGestureRecognizer();
                        // Every tile shares SubMenuClicked. The recognizer is attached to the
                        // StackLayout, so the handler receives that StackLayout as sender and
                        // matches it against stack[].
                        label_click[i1].Tapped += SubMenuClicked;
                        stack[i1] = new StackLayout { };
                        stack[i1].GestureRecognizers.Add(label_click[i1]);
                        stack[i1].Children.Add(image[i1]);
                        stack[i1].Children.Add(label[i1]);
                        Grid1.Children.Add(stack[i1], x, y);
                        x++;
                        if (x == 2)
                        {
                            x = 0;
                            y++;

                        }
                        i1++;


                    }
                    stacklayout.Children.Add(Grid1);
                }
            }
            else if (resposne[0].Equals("-2"))
            {
                await DisplayAlert(new txtClass(AcountInfo[4]).errTitle, resposne[1], new txtClass(AcountInfo[4]).okBtn);

                await Navigation.PopModalAsync();

            }
            else
            {
                massegeNET.Text = resposne[1];
            }
        }

        void Logout_Clicked(object sender, EventArgs e)
        {
            var op = new ConvertResponse();
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(new txtClass(AcountInfo[4]).titleMessage, new txtClass(AcountInfo[4]).bodyMessage,
                   new txtClass(AcountInfo[4]).YesLabel, new txtClass(AcountInfo[4]).NoLabel)) //"Yes", "No"
                {
                    op.getLogout(Convert.ToInt32(AcountInfo[4]));
                }
            });
        }

        /// <summary>
        /// Fetches the user's service accounts and renders them the same way as CreateOrderSubMenu,
        /// using the same reply codes. Tiles here store the meter number as their key and route
        /// taps through TapGestureRecognizer_Tapped.
        /// </summary>
        public async void CreateServicesAccount()
        {
            image = new Image[10];
            label = new Label[10];
            List<ServicesAccountItems> re = new List<ServicesAccountItems>();
            RestClient_API rest_api = new RestClient_API();
            rest_api.setUrl(AcountInfo[2]);
            // AcountInfo[5] and the credentials built from the whole array are sent. Unlike the
            // sub-menu loader, no spinner is shown during this call.
            string req = await rest_api.GetServiceAccounts(1, AcountInfo[5], new ConvertResponse().getCredintials(AcountInfo));
            string[] resposne = req.Split(',');
            if (resposne[0].Equals("00"))
            {
                re = new ConvertResponse().GetServicesAcountItem(resposne[1]);

                if (MenuTypeId == 1)
                {

                    ScrollView liststack = new ScrollView();
                    listView = new ListView { };
                    liststack.Content = listView;
                    // Exchnage ArabicClass
                    if (AcountInfo[4] == "1")
                    {
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                    }
                    else
                    {
                        listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));
                    }
                    listView.ItemsSource = re;
                    listView.HasUnevenRows = true;
                    listView.ItemSelected += OnItemSelected_Account;
                    stacklayout.Children.Add(liststack);
                }
                else
                {
                    key = new string[re.Count];
                    stack = new StackLayout[re.Count];
                    image = new Image[re.Count];
                    label = new Label[re.Count];
                    int count = 0;
                    if (re.Count % 2 == 0)
                    {
                        count = re.Count / 2;
                    }
                    else
                    {
                        count = re.Count / 2 + 1;
                    }
                    TapGestureRecognizer[] label_click = new TapGestureRecognizer[re.Count];
                    stacklayout.Spacing = 10;
                    Grid Grid1 = new Grid { RowSpacing = 3, ColumnSpacing = 3 };

                    for (int i = 1; i <= count; i++)
                    {
                        Grid1.RowDefinitions.Add(
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    }

                    Grid1.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Grid1.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    int y = 0;
                    int x = 0;
                    int i1 = 0;
                    foreach (var it in re)
                    {
                        label[i1] = new Label
                        {
                            Text = AcountInfo[4].Equals("1") ? it.LabelNameEN : it.LabelNameAR,
                            FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize")),
                            TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor")),
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        // Account tiles always use the local imageIcon; there is no remote-URL
                        // case here.
                        image[i1] = new Image { Source = it.imageIcon };
                        image[i1].Style = (Style)Application.Current.Resources["buttonStyle"];

                        // The key doubles as the routing value: "011" and "012" open a sub-menu,
                        // and any other value is treated as a meter number.
                        key[i1] = it.MetarNo;
                        label_click[i1] = new TapGestureRecognizer();
                        label_click[i1].Tapped += TapGestureRecognizer_Tapped;
                        stack[i1] = new StackLayout { };
                        stack[i1].GestureRecognizers.Add(label_click[i1]);
                        stack[i1].Children.Add(image[i1]);
                        stack[i1].Children.Add(label[i1]);
                        Grid1.Children.Add(stack[i1], x, y);
                        x++;
                        if (x == 2)
                        {
                            x = 0;
                            y++;

                        }
                        i1++;


                    }
                    stacklayout.Children.Add(Grid1);
                }
            }
            else if (resposne[0].Equals("-2"))
            {
                await DisplayAlert(new txtClass(AcountInfo[4]).errTitle, resposne[1], new txtClass(AcountInfo[4]).okBtn);
                await Navigation.PopModalAsync();

            }
            else
            {
                massegeNET.Text = resposne[1];
            }

        }
        /// <summary>
        /// A null SelectedItem, raised by the reset below, is ignored. Clearing the selection lets
        /// the same row fire ItemSelected again the next time it is tapped.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as SubMenuItem;
            if (item != null)
            {
             
                var page = new SubMenuPage(item.key, db, AcountInfo);
                await Navigation.PushModalAsync(page);

            }

            //deselect
            ((ListView)sender).SelectedItem = null;
        }
        async void OnItemSelected_Account(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ServicesAccountItems;
            if (item != null)
            {
                // This writes the meter number into the shared array, so SecondInputParameters and
                // any other holder of the same array see the change.
                AcountInfo[8] = item.MetarNo;
                var page = new SecondInputParameters(AcountInfo);
                await Navigation.PushModalAsync(page);

            }

            //deselect
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// The back button shrinks and regrows over about 0.8 s before the modal page is popped.
        /// Any exception from the animation or the pop is caught and dropped.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            try
            {
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await this.backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();
            }
            catch(Exception k)
            {

            }

        }

        /// <summary>
        /// MainMenuPage is built from the current AcountInfo. Making it the root of a fresh
        /// NavigationPage drops every page stacked above it.
        /// </summary>
        private void BackToMainMenu_Clicked(object sender, EventArgs e)
        {

            try
            {
                var MainMenu_ = new MainMenuPage(AcountInfo, true);
                NavigationPage.SetHasNavigationBar(MainMenu_, false);
                //We reset the navigation stack here by creating a new navigation page;
                //Could probably do it by calling pop X amount of times
                Application.Current.MainPage = new NavigationPage(MainMenu_);
            }
            catch (Exception k)
            {

            }
        }

        /// <summary>
        /// Finds the tapped tile's index by comparing sender with each stack entry, then opens that
        /// key's sub-menu. The loop does not stop at a match, so it would push one page for each
        /// entry equal to sender.
        /// </summary>
        private async void SubMenuClicked(object sender, EventArgs e)
        {

            for (int i = 0; i < stack.Length; i++)
            {
                if (sender == stack[i])
                {

                    var page = new SubMenuPage(key[i], db, AcountInfo);
                    await Navigation.PushModalAsync(page);

                }

            }
        }

        /// <summary>
        /// Meter keys "011" and "012" open a SubMenuPage built from db. Every other key is stored
        /// in AcountInfo[8] before SecondInputParameters opens, matching the ListView path in
        /// OnItemSelected_Account.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            for (int i = 0; i < stack.Length; i++)
            {
                if (sender == stack[i])
                {
                    if (key[i].Equals("011") || key[i].Equals("012"))
                    {
                        var page = new SubMenuPage(key[i], db, AcountInfo);
                        await Navigation.PushModalAsync(page);
                    }
                    else
                    {
                        AcountInfo[8] = key[i];
                        var page = new SecondInputParameters(AcountInfo);
                        await Navigation.PushModalAsync(page);
                    }

                }

            }
        }
    }


    /// <summary>
    /// Shows one image at full size in a scrolling layout above a Back button. It sends
    /// MessagingCenter messages as it appears and disappears, so subscribers can allow landscape
    /// only while it is visible.
    /// </summary>
    public class ShowImagePage : ContentPage
    {
        protected override void OnAppearing()
        {

            base.OnAppearing();
            // Paired with the "preventLandScape" message in OnDisappearing; each appearance is
            // followed by one disappearance message.
            MessagingCenter.Send<ShowImagePage>(this, "allowLandScapePortrait");
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send<ShowImagePage>(this, "preventLandScape");
        }
        public ShowImagePage(Image img)
        {


            Button B = new Button();
            B.Text = "Back";
            B.Clicked += B_Clicked;
            B.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            ScrollView S = new ScrollView();
            StackLayout form = new StackLayout();
            // Only the Source is copied into a new Image, so the caller's Image stays in its own
            // layout instead of being moved into this page.
            form.Children.Add(new Image { Source = img.Source });
            form.Children.Add(B);
            S.Content = form;

            this.Content = S;


        }


        private void B_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop completes.
            Navigation.PopModalAsync();
        }
    }
}
