/*
 * Builds the main services menu page and sends the user on to the next page for the item they
 * pick. The constructor styles the header from config keys, checks the session and starts
 * GetServiceID, which decides whether the notification button shows. It then calls createSubMenu,
 * which fetches the menu and services responses (or reuses the cached App copies), parses them and
 * renders either a ListView or a tile grid. Taps and list selections choose ServicesAccountsPage
 * or SubMenuPage from an item's key2 and pass the parsed service data (db) and the shared
 * AccountInfo array. That array carries state between pages: slot 4 holds the language, 10 the
 * selected title and 5 the service id.
 */
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IMPClient_V1._0.Views.Services
{
    public partial class MainMenuPage : ContentPage
    {
        /// <summary>
        /// Shared account array handed to every child page: slots 0 and 1 go to the menu requests
        /// as user and pass, 2 is the client base URL, 4 the language id ("1" selects English text,
        /// anything else Arabic), 5 the service id and 10 the chosen item's title.
        /// </summary>
        string[] AccountInfo = new string[15];
        ListView listView;
        string ServiceId = "";
        int MenuTypeId;
        Image[] image;
        Label[] label;
        /// <summary>
        /// Grid-mode slots shared with image, label, key and key2 by one counter index, so slot i
        /// in each array belongs to the same menu item; unused slots stay null.
        /// </summary>
        StackLayout[] stack = new StackLayout[100];
        string[] arrayResponse;
        string[] arrayResponseServices;
        string[] key = new string[100];
        string[] key2 = new string[100];
        /// <summary>
        /// Parsed services response; it is passed unchanged to every page opened from this menu and
        /// stays null if parsing fails.
        /// </summary>
        List<SubMenuItemData> db;
        List<SubMenuItem> MainMenuItem;
        int LangID;
        int MainMenuColumnNumber;
        /// <summary>
        /// Set by the Reload button so the next createSubMenu run drops the first child of
        /// stacklayout before adding new content.
        /// </summary>
        bool netWorkErrorReload = false;
        /// <summary>
        /// When true, createSubMenu reuses App.MainMenuResponse and App.ServicesResponse instead of
        /// calling the API.
        /// </summary>
        bool isloaded;
        /// <summary>
        /// Runs only the XAML setup; no account data is loaded and no menu is built.
        /// </summary>
        public MainMenuPage()
        {
            InitializeComponent();
        }

        public MainMenuPage(string[] accountInfo ,bool isloaded)
        {
            InitializeComponent();
            AccountInfo = accountInfo;

            // The hamburger button shows only when this key is exactly "1".
            string IsShowMenu = new ConfigClass().GetKey("MainMenuWithMasterDetails");
            OnpenMaster.Source = "hamburger.png";
            OnpenMaster.IsVisible = IsShowMenu.Equals("1") ? true : false;

            // "-1" in App.HeaderIcon means no custom icon, so the bundled logo is used.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
               
            }
            // Starts the session clock on the first page load only; later pages keep the stored
            // start time.
            if (App.SesstionNow == -1)
            {
                App.SesstionNow = new SessionClass().getTime();
            }

            if (new SessionClass().SesstionCheck())
            {
                // Both buttons of the expired-session alert log out, so the user can only
                // acknowledge it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AccountInfo[4]).sessionTitle, new txtClass(AccountInfo[4]).sessionbody, new txtClass(AccountInfo[4]).okBtn, "."))
                    {
                        new ConvertResponse().getLogout(System.Convert.ToInt32(AccountInfo[4]));
                    }
                    else
                    {
                        new ConvertResponse().getLogout(System.Convert.ToInt32(AccountInfo[4]));
                    }
                });
            }
            if (accountInfo[4].Equals("1"))
            {
                labelHeader.Text = "Services ";

            }
            else
            {
                labelHeader.Text = "الخدمات";
                labelHeader.HorizontalTextAlignment = TextAlignment.Start;
            }

            LangID = Convert.ToInt32(accountInfo[4]);
            // Not awaited: it runs on its own and toggles StackNotification when its response
            // arrives.
            GetServiceID();

            // Must be set before createSubMenu below, which reads it to choose between cached and
            // fresh responses.
            this.isloaded = isloaded;
            logoutLabel.Text = new txtClass(AccountInfo[4]).logout;
            Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.FontSize = Convert.ToInt32(new ConfigClass().GetKey("headerFontSize"));
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            MenuTypeId = Convert.ToInt32(new ConfigClass().GetKey("MenuType"));

            // Defaults to 2 columns when the key is missing or empty.
            MainMenuColumnNumber = Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("MainMenuColumnNumber")) ? "2" : new ConfigClass().GetKey("MainMenuColumnNumber"));
            // The custom page background applies only when OtherPageIsColor is 1; a missing key is
            // read as 0.
            if (Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new ConfigClass().GetKey("OtherPageIsColor")) == 1)
                backgroundPage.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));

            createSubMenu(accountInfo[0], accountInfo[1]);

        }
        /// <summary>
        /// Pulls the service id out of the additional-data response, fetching it only when
        /// App.AdditionalBoferLogin is empty. It takes the part after the first '$', splits it on
        /// ';', takes entry 3 and then the third '#' field; for an entry like "a#b#X" the id is
        /// "X".
        /// </summary>
        private async void GetServiceID()
        {
            try
            {
                string response = string.IsNullOrEmpty(App.AdditionalBoferLogin) ? await App.GetAdditionalData() : App.AdditionalBoferLogin;
                // Throws when there is no '$' or fewer than four entries; the catch then hides the
                // notification button.
                string[] arrayResponse = response.Split('$')[1].Split(';');
                string resposn = string.IsNullOrEmpty(response) ? "" : arrayResponse[3];
                if (!string.IsNullOrEmpty(resposn))
                {
                    ServiceId = resposn.Split('#')[2];
                }
                // An empty id or "-1" means there is no service to notify about, so the button is
                // hidden.
                if (string.IsNullOrEmpty(ServiceId) || ServiceId== "-1")
                {
                    StackNotification.IsVisible = false;
                }
                else
                {
                    StackNotification.IsVisible = true;
                }
            }
            catch (Exception)
            {
                StackNotification.IsVisible = false;
            }
        }
        /// <summary>
        /// Builds the menu in four steps: fetch or reuse the menu response, parse it into
        /// MainMenuItem, fetch or reuse the services response into db, then render by MenuTypeId.
        /// Responses are comma-split with "00" in field 0 meaning success and the payload in field
        /// 1, so anything after a second comma is ignored.
        /// </summary>
        public async void createSubMenu(string user, string pass)
        {
            try
            {
                // Fresh 100-slot arrays on each run, so a reload does not reuse controls from an
                // earlier attempt.
                image = new Image[100];
                label = new Label[100];
                load.IsRunning = true;
                MainMenuItem = new List<SubMenuItem>();
                if (netWorkErrorReload)
                {
                    // On a retry from the Reload button, the first child of stacklayout is removed
                    // before the rebuilt content is appended.
                    stacklayout.Children.RemoveAt(0);
                }
                RestClient_API client = new RestClient_API();
                client.setUrl(AccountInfo[2]);
                if (isloaded)
                {
                    arrayResponse = App.MainMenuResponse.Split(',');
                }
                else
                {
                    var response = await client.GetMenuData(1, "", user, pass);
                    // Caches the raw response so later page instances created with isloaded true
                    // skip the request.
                    App.MainMenuResponse = response;
                    arrayResponse = response.Split(',');
                }
                if (arrayResponse[0].Equals("00"))
                {
                    

                        MainMenuItem = new ConvertResponse().GetSubMenuItem(arrayResponse[1]);
                        if (isloaded)
                        {
                            arrayResponseServices = App.ServicesResponse.Split(',');
                        }
                        else
                        {
                            var responseServices = await client.GetServiceData(13, user, pass);
                            App.ServicesResponse = responseServices;
                            arrayResponseServices = responseServices.Split(',');
                        }
                        // The spinner stops here whatever the services response says; it is hidden
                        // only when the services data parses.
                        load.IsRunning = false;
                        if (arrayResponseServices[0].Equals("00"))
                        {
                            try
                            {
                                // A parse failure is swallowed, leaving db as it was and the
                                // loader visible while the menu still renders.
                                db = new ConvertResponse().GetSubMenuItemData(arrayResponseServices[1]);
                                load.IsVisible = false;
                            }
                            catch (Exception)
                            {

                            }
                        }

                    // MenuType 1 renders a list whose cell template follows the language; any
                    // other value renders the tile grid.
                    if (MenuTypeId == 1)
                    {
                        var scrollView = new ScrollView();
                        listView = new ListView();
                        scrollView.Content = listView;
                        if (LangID == 1)
                        {
                            listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                        }
                        else
                        {
                            listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));
                        }

                        listView.ItemsSource = MainMenuItem;
                        listView.ItemSelected += OnItemSelected;
                        listView.HasUnevenRows = true;
                        stacklayout.Children.Add(scrollView);

                    }
                    else
                    {

                        // Row count is the ceiling of items over columns: 5 items in 2 columns
                        // give 5 / 2 = 2 plus 1 for the remainder, so 3 rows.
                        int numofrows = 0;
                        if (MainMenuItem.Count % MainMenuColumnNumber == 0)
                            numofrows = MainMenuItem.Count / MainMenuColumnNumber;
                        else
                            numofrows = (MainMenuItem.Count / MainMenuColumnNumber) + 1;
                        TapGestureRecognizer[] tapGues = new TapGestureRecognizer[100];

                        stacklayout.Spacing = 10;


                        var Grid = new Grid
                        {
                            RowSpacing = 3,
                            ColumnSpacing = 3
                        };

                        for (int i = 0; i < numofrows; i++)
                        {
                            Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        }

                        for (int i = 0; i < MainMenuColumnNumber; i++)
                        {
                            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        }

                        int row = 0;
                        int column = 0;
                        int counter = 0;

                        // Items fill the grid left to right and wrap at MainMenuColumnNumber; with
                        // 2 columns, item 0 goes to (column 0, row 0), item 1 to (1, 0) and item 2
                        // to (0, 1).
                        foreach (var item in MainMenuItem)
                        {


                            image[counter] = new Image();
                            label[counter] = new Label();

                            //Text used to convert the text from String to UTF-8 byte arry then convert it to string again
                            if (LangID == 1)
                            {
                                string mytext = "";
                                // English labels wrap at every space when the first word is longer
                                // than 6 characters: "Transfers Money" becomes "Transfers" over
                                // "Money", while "Pay Bills" stays on one line.
                                if (item.LabelNameEN.Split(' ')[0].Length > 6)
                                {
                                    mytext = item.LabelNameEN.Replace(' ', '\n');
                                }
                                else
                                {
                                    mytext = item.LabelNameEN;
                                }
                                label[counter].Text = mytext;
                            }
                            else
                            {


                                string mytext = item.LabelNameAR;
                                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(mytext);
                                mytext = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                                label[counter].Text = mytext;

                            }

                            label[counter].Style = (Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                            label[counter].FontSize = Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                            label[counter].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                            label[counter].HorizontalTextAlignment = TextAlignment.Center;

                            // "-1" means no remote icon; otherwise the relative URL is appended to
                            // the base held in config key "1".
                            if (item.imageIconURL != "-1")
                            {
                                image[counter].Source = ImageSource.FromUri(new Uri(new ConfigClass().GetKey("1") + item.imageIconURL));
                            }
                            else
                            {
                                image[counter].Source = item.imageIcon;
                            }

                            image[counter].Style = (Style)Xamarin.Forms.Application.Current.Resources["buttonStyle"];
                            // Keys are stored by slot so TapGestureRecognizer_Tapped can find the
                            // item from the tapped StackLayout alone.
                            key[counter] = item.key;
                            key2[counter] = item.key2;
                            tapGues[counter] = new TapGestureRecognizer();
                            // All tiles share one handler, which tells them apart by comparing the
                            // sender with the stack array.
                            tapGues[counter].Tapped += TapGestureRecognizer_Tapped;

                            stack[counter] = new StackLayout();
                            stack[counter].GestureRecognizers.Add(tapGues[counter]);
                            stack[counter].Padding = new Thickness(0, 15, 0, 5);

                            stack[counter].Children.Add(image[counter]);
                            stack[counter].Children.Add(label[counter]);

                            Grid.Children.Add(stack[counter], column, row);
                            column++;
                            if (column == MainMenuColumnNumber)
                            {
                                column = 0;
                                row++;
                            }
                            counter++;

                        }
                        stacklayout.Children.Add(Grid);
                    }


                }
                else if (arrayResponse[0].Equals("-2"))
                {
                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle,arrayResponse[1], new txtClass(AccountInfo[4]).okBtn);
                  
                    // A "-2" code adds a Reload button that reruns the whole build with the stored
                    // credentials.
                    Button loadingt = new Button() { Text = "Reload" };
                    loadingt.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    loadingt.Clicked += ((object s, EventArgs e) =>
                    {
                        netWorkErrorReload = true;
                        createSubMenu(AccountInfo[0], AccountInfo[1]);
                    });
                    stacklayout.Children.Add(loadingt);
                }
                else
                {
                    // Other failure codes only show the message carried in field 1; no retry
                    // control is offered.
                    await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, arrayResponse[1], new txtClass(AccountInfo[4]).okBtn);

                }
            }
            catch (Exception ex)
            {
                load.IsRunning = false;
                await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ex.Message, new txtClass(AccountInfo[4]).okBtn);
                return;
            }
        }
        /// <summary>
        /// List-mode selection: stores the item's title in the current language as AccountInfo[10],
        /// then opens ServicesAccountsPage when key2 is "0" and SubMenuPage otherwise.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {


            var item = e.SelectedItem as SubMenuItem;
            if (item != null)
            {
                if (AccountInfo[4].Equals("1"))
                {
                    AccountInfo[10] = item.LabelNameEN;
                }
                else
                {
                    AccountInfo[10] = item.LabelNameAR;
                }
                if (item.key2.Equals("0"))
                {
                    ServicesAccountsPage servicesAccountsPage = new ServicesAccountsPage(item.key, db, AccountInfo);
                    await Navigation.PushModalAsync(servicesAccountsPage);
                }
                else
                {
                    SubMenuPage subMenuPage = new SubMenuPage(item.key, db, AccountInfo);
                    await Navigation.PushModalAsync(subMenuPage);
                }
            }


            //Don't retain selections.


            listView.SelectedItem = null;
        }

        /// <summary>
        /// Logs out only after the user confirms in the Yes/No dialog.
        /// </summary>
        private void Logout_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage, new txtClass(AccountInfo[4]).bodyMessage, new txtClass(AccountInfo[4]).YesLabel, new txtClass(AccountInfo[4]).NoLabel))
                    {
                        new ConvertResponse().getLogout(System.Convert.ToInt32(AccountInfo[4]));
                    }
                });
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Reapplies text for the current LangID. In list mode it swaps the cell template and
        /// stops; in grid mode it resets each tile label by index to the plain item name, without
        /// the line-break wrapping createSubMenu applies. Any exception leaves the labels as they
        /// were.
        /// </summary>
        private void language()
        {
            try
            {
                if (MenuTypeId == 1)
                {
                    listView.ItemTemplate = new DataTemplate(LangID == 1 ? typeof(HomeCustomCell) : typeof(HomeCustomCellAr));
                    return;
                }
                int subMenuIndex = 0;
                foreach (var item in MainMenuItem)
                {
                    if (LangID == 2)
                        label[subMenuIndex].Text = item.LabelNameAR;
                    else
                        label[subMenuIndex].Text = item.LabelNameEN;
    
                    subMenuIndex++;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Toggles between 2 and 1, so any other starting value becomes 2. language() reads only
        /// LangID, so updating AccountInfo[4] afterwards still reaches later pages. The header
        /// label and logout text are not changed.
        /// </summary>
        private void Lang_Switch_Clicked(object sender, EventArgs e)
        {

            if (LangID == 2)
            {
                LangID = 1;
                language();
                AccountInfo[4] = "1";
            }
            else
            {
                LangID = 2;
                language();
                AccountInfo[4] = "2";
            }
        }
        /// <summary>
        /// Finds the tapped tile by scanning every stack slot for the sender, which is the
        /// StackLayout holding the recognizer. Null slots never match, so only the tapped item
        /// navigates. Its label text, including any inserted line breaks, becomes AccountInfo[10].
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                int counter = 0;
                while (counter < stack.Length)
                {
                    if (sender == stack[counter])
                    {
                        AccountInfo[10] = label[counter].Text;
                        if (key2[counter].Equals("0"))
                        {
                            ServicesAccountsPage servicesAccountsPage = new ServicesAccountsPage(key[counter], db, AccountInfo);
                            await Navigation.PushModalAsync(servicesAccountsPage);
                        }
                        else
                        {
                            SubMenuPage subMenuPage = new SubMenuPage(key[counter], db, AccountInfo);
                            await Navigation.PushModalAsync(subMenuPage);
                        }
                    }
                    counter++;
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Returning true consumes the back press; the logout confirmation runs later on the main
        /// thread and logs out on Yes. False is returned only if scheduling the dialog throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage, new txtClass(AccountInfo[4]).bodyMessage, new txtClass(AccountInfo[4]).YesLabel, new txtClass(AccountInfo[4]).NoLabel))
                    {
                        new ConvertResponse().getLogout(System.Convert.ToInt32(AccountInfo[4]));
                    }
                });

                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        private void OnpenMaster_Clicked(object sender, EventArgs e)
        {
            // Broadcasts "OpenMenu" with EventArgs.Empty as the sender for a MessagingCenter
            // subscriber to open the master menu.
            MessagingCenter.Send(EventArgs.Empty, "OpenMenu");
        }
        private async void Notification_Clicked(object sender, EventArgs e)
        {
            try
            {
                RestClient_API client = new RestClient_API();
                client.setUrl(AccountInfo[2]);
                // Writes the service id into the shared array so the JSON request built from
                // AccountInfo carries it.
                AccountInfo[5] = ServiceId;
                string response = await client.PostAsync(new CustomJsonClass().GetJsonReguset(AccountInfo, "{}"), "Payment.aspx/Payment");
                // Strips the {"d":"..."} wrapper from the web-method response to leave the raw
                // reply text.
                response = response.Replace("{\"d\":\"", "");
                response = response.Replace("\"}", "");
                // The first two characters are the status and the receipt starts after the
                // character at index 2: "00;text" gives status "00" and receipt "text". A reply
                // shorter than 3 characters throws and shows the error alert.
                string Approved = response.Substring(0, 2);
                string Receipt = response.Substring(3, response.Length - 3);

                // Any status other than "00" is ignored without a message.
                if (Approved.Equals("00"))
                {
                    ReceiptPage ReceiptPages = new ReceiptPage(Receipt, 1, AccountInfo);
                    await Navigation.PushModalAsync(ReceiptPages);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ex.Message, new txtClass(AccountInfo[4]).okBtn);
            }

        }
    }
}
