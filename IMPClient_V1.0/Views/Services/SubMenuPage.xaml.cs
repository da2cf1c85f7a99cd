/*
 * Builds a service submenu from the items whose perantkey matches the given menu id and routes the
 * chosen item to its next screen. The SubMenuType config value picks the layout: a ListView or a
 * grid of tapped tiles. The constructor reads styling from ConfigClass and language text from
 * txtClass, and checks the session first, logging out after an alert when SesstionCheck returns
 * true. Both selection handlers write the chosen item's key, screen key and label into the shared
 * account array. They then pick a destination from the first '1' at fixed positions of the screen
 * key: a parameter page, an account page, a second input page, a payment POST leading to a
 * receipt, or a web view. The account array is held by reference, so those writes reach every page
 * it is handed to.
 */
using System;
using System.Collections.Generic;
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IMPClient_V1._0.Views.Services
{
    public partial class SubMenuPage : ContentPage
    {
        /// <summary>
        /// Created only when SubMenuType is 1; OnItemSelected, which is wired only in that mode,
        /// clears its selection.
        /// </summary>
        ListView listView;
        int MenuTypeId;
        int SubMenuColumnNmber;
        /// <summary>
        /// Grid-mode parallel arrays indexed by an item's position in the filtered list, so index i
        /// in image, label, key, key2, stack and screenKey all describe the same tile; each has 50
        /// slots.
        /// </summary>
        Image[] image;
        Label[] label;
        String[] key;
        String[] key2;
        /// <summary>
        /// Slots past the last tile stay null; the tap handler finds the tapped tile by comparing
        /// the sender against every slot.
        /// </summary>
        StackLayout[] stack = new StackLayout[50];
        string[] screenKey = new string[50];
        /// <summary>
        /// Replaced by the constructor's argument. The handlers read index 4 as the language code,
        /// index 2 as the REST base and config key, and indexes 0, 3 and 6 as query fields; they
        /// overwrite indexes 5, 7, 9, 10 and 14.
        /// </summary>
        string[] AcountInfo = new string[15];
        public SubMenuPage()
        {
            InitializeComponent();
        }

        public SubMenuPage(String menuId, List<SubMenuItemData> db, string[] acountinfo)
        {
            // Assigned before anything else because the session alert and the labels below read
            // it; the array is not copied, so later writes are shared with the caller.
            AcountInfo = acountinfo;
            InitializeComponent();

            image = new Image[50];
            label = new Label[50];


            // When SesstionCheck returns true, the alert is queued on the main thread and both of
            // its buttons lead to getLogout, so the answer does not change the outcome; meanwhile
            // the constructor keeps building the page.
            if (new SessionClass().SesstionCheck())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(new txtClass(AcountInfo[4]).sessionTitle, new txtClass(AcountInfo[4]).sessionbody, new txtClass(AcountInfo[4]).okBtn, "."))
                    {
                        new ConvertResponse().getLogout(Convert.ToInt32(AcountInfo[4]));
                    }
                    else
                    {
                        new ConvertResponse().getLogout(Convert.ToInt32(AcountInfo[4]));
                    }

                });

            }
            // A HeaderIcon of "-1" means no custom icon, so the bundled logo is shown instead.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
            }

            // A missing or empty OtherPageIsColor counts as 0 and leaves the XAML background in
            // place; only a value of 1 applies the configured hex colour.
            if (Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new ConfigClass().GetKey("OtherPageIsColor")) == 1)
            {


                backgroundPage.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));
            }
            Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));

            backLabel.Text = new txtClass(acountinfo[4]).backlabel;
            bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));

            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            backLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            backLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));

            // SubMenuType 1 selects the ListView layout below; any other number builds the grid.
            MenuTypeId = Convert.ToInt32(new ConfigClass().GetKey("SubMenuType"));
            logoutLabel.Text = new txtClass(acountinfo[4]).logout;
            // Header text is the label stored at index 10, which the selection handlers set before
            // pushing child pages.
            labelHeader.Text = acountinfo[10];
            MainMenuLabel.Text = new txtClass(acountinfo[4]).ServicesMenu;
            MainMenuLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            // Only items whose perantkey equals menuId are shown; an empty result gives an empty
            // list, or a grid with no rows.
            List<SubMenuItemData> Model = db.FindAll(x => x.perantkey.Equals(menuId));
            // An empty config value falls back to two columns.
            SubMenuColumnNmber = Convert.ToInt32(string.IsNullOrEmpty(new ConfigClass().GetKey("SubMenuColumnNmber")) ? "2" : new ConfigClass().GetKey("SubMenuColumnNmber"));


            if (MenuTypeId == 1)
            {
                ScrollView scrollView = new ScrollView();
                listView = new ListView();
                scrollView.Content = listView;
                // Language code "1" uses HomeCustomCell; every other code uses the
                // HomeCustomCellAr template.
                if (acountinfo[4] == "1")
                {
                    listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCell));
                }
                else
                {
                    listView.ItemTemplate = new DataTemplate(typeof(HomeCustomCellAr));
                }

                listView.ItemsSource = Model;
                listView.HasUnevenRows = true;
                listView.ItemSelected += OnItemSelected;
                stacklayout.Children.Add(scrollView);



            }

            else
            {
                key = new string[50];
                key2 = new string[50];
                int n = 0;
                // Row count is the ceiling of items over columns: 5 items in 2 columns give 5 % 2
                // = 1, so n = 5 / 2 + 1 = 3 rows, while 4 items give exactly 2.
                if (Model.Count % SubMenuColumnNmber == 0)
                {
                    n = Model.Count / SubMenuColumnNmber;
                }
                else
                {
                    n = Model.Count / SubMenuColumnNmber + 1;
                }
                TapGestureRecognizer[] tapGestureRecognizer = new TapGestureRecognizer[50];
                
                stacklayout.Spacing = 10;

                Grid boxGrid = new Grid
                {
                    RowSpacing = 3,
                    ColumnSpacing = 3,
                   
                };

                // Star-sized rows and columns split the grid space evenly.
                for (int i = 0; i < n; i++)
                {
                    boxGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                }
                for (int i = 0; i < SubMenuColumnNmber; i++)
                {
                    boxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                }
                
                
                int yIndex = 0;
                int xIndex = 0;
                int id = 0;
                // Items fill left to right: with 2 columns, item 0 goes to column 0 row 0, item 1
                // to column 1 row 0, and item 2 wraps to column 0 row 1.
                foreach (SubMenuItemData mData in Model)
                {
                    image[id] = new Image();
                    label[id] = new Label();
                    if (acountinfo[4].Equals("1"))
                    {
                        label[id].Text = mData.LabelNameEN;
                    }
                    else
                    {
                        label[id].Text = mData.LabelNameAR;
                    }
                    label[id].FontSize =Convert.ToInt32(new ConfigClass().GetKey("MenuFontSize"));
                    label[id].TextColor = Color.FromHex(new ConfigClass().GetKey("MenuTextColor"));
                    label[id].HorizontalTextAlignment = TextAlignment.Center;
                    // An imageIconURL of "-1" means a local image held in imageIcon; otherwise the
                    // URL is appended to the config value stored under key "1".
                    if (mData.imageIconURL != "-1")
                    {
                        image[id].Source = ImageSource.FromUri(new Uri(new ConfigClass().GetKey("1") + mData.imageIconURL));
                    }
                    else
                    {
                        image[id].Source = mData.imageIcon;
                    }

                    label[id].Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["labelStyle"];
                    // Key, key2 and screen key are copied into the parallel arrays so the tap
                    // handler can recover them from the tile index.
                    key[id] = mData.key;
                    key2[id] = mData.key2;
                    image[id].Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["buttonStyle"];
                    screenKey[id] = mData.screenkey;
                    tapGestureRecognizer[id] = new TapGestureRecognizer();
                    // One handler serves every tile; it matches the sender against the stack array
                    // to tell the tiles apart.
                    tapGestureRecognizer[id].Tapped += TapGestureRecognizer_Tapped;
                    stack[id] = new StackLayout();
                    stack[id].GestureRecognizers.Add(tapGestureRecognizer[id]);
                    stack[id].Padding = new Thickness(0, 15, 0, 5);
                    stack[id].Children.Add(image[id]);
                    stack[id].Children.Add(label[id]);
                    boxGrid.Children.Add(stack[id], xIndex, yIndex);
                    xIndex++;
                    // Wrap to the next row once the last column is filled.
                    if (xIndex == SubMenuColumnNmber)
                    {
                        xIndex = 0;
                        yIndex++;
                    }
                    id++;
                }
                
                stacklayout.Children.Add(boxGrid);
            }

            Logout.Clicked += Logout_Clicked;


          
        }






        /// <summary>
        /// Handles a row chosen in list mode, following the same routing as
        /// TapGestureRecognizer_Tapped but reading fields straight from the SubMenuItemData.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The client's base is AcountInfo[2], which is also used below as the config key for
            // the web view base.
            RestClient_API restClient_ = new RestClient_API();
            restClient_.setUrl(AcountInfo[2]);
            var item = e.SelectedItem as SubMenuItemData;
            // A null item arrives when the selection is cleared at the end of this method, so that
            // second call does nothing but fall through.
            if (item != null)
            {
                AcountInfo[5] = item.key;
                // The query string begins with '?' because it is appended right after key2 for web
                // view pages; service key 12 and language 1, for example, give
                // ?ServiceID=12&...&LangID=1.
                string URL = "?ServiceID=" + AcountInfo[5] + "&Username=" + AcountInfo[0] + "&CustomerID=" + AcountInfo[3] + "&AccountID=" + AcountInfo[6] + "&LangID=" + AcountInfo[4];
                AcountInfo[9] = "95";
                AcountInfo[7] = item.screenkey;
                if (AcountInfo[4].Equals("1"))
                {
                    AcountInfo[10] = item.LabelNameEN;
                }
                else
                {
                    AcountInfo[10] = item.LabelNameAR;
                }
                // Screen key positions 1, 3, 5, 7, 8, 9 and 10 are tested in that order, and the
                // first '1' picks the page; a later position is read only when the earlier ones
                // are not '1'.
                if (item.screenkey[1].Equals('1'))
                {
                    FirstServiceParamaterPagae firstServiceParamaterPagae = new FirstServiceParamaterPagae(AcountInfo);
                    await Navigation.PushModalAsync(firstServiceParamaterPagae);
                }
                else if (item.screenkey[3].Equals('1'))
                {
                    AcountPage acountPage = new AcountPage(AcountInfo);

                    await Navigation.PushModalAsync(acountPage);
                }
                else if (item.screenkey[5].Equals('1'))
                {
                    SecondInputParameters secondInputParameters = new SecondInputParameters(AcountInfo);
                    await Navigation.PushModalAsync(secondInputParameters);
                }
                else if (item.screenkey[7].Equals('1'))
                {
                    // Any error from the request or the parsing stops the spinner and appears as
                    // an alert showing the exception message.
                    try
                    {
                        load.IsRunning = true;

                        String UrlTo = "ServiceID=" + AcountInfo[5] + "&Username=" + AcountInfo[0] + "&CustomerID=" + AcountInfo[3] + "&AccountID=" + AcountInfo[6] + "&LangID=" + AcountInfo[4];
                        // The response is unwrapped by removing the leading {"d":" and the
                        // trailing "}, then split on commas, so {"d":"00,ABC"} becomes
                        // ["00","ABC"]. Code 00 opens the receipt with the second part; any other
                        // code shows the second part as the error text.
                        string[] parts = (await restClient_.PostAsync(new CustomJsonClass().GetJsonReguset(AcountInfo, null), "Payment.aspx/Payment")).Replace("{\"d\":\"", "").Replace("\"}", "").Split(',');
                        load.IsRunning = false;

                        if (parts[0].Equals("00"))
                        {

                            // This handler stores the query string at index 14 before opening the
                            // receipt.
                            AcountInfo[14] = UrlTo;
                            // Both language branches create the same ReceiptPage, passing 1 as the
                            // second argument.
                            if (AcountInfo[4].Equals("1"))
                            {
                                ReceiptPage receiptPage = new ReceiptPage(parts[1], 1, AcountInfo);
                                await Navigation.PushModalAsync(receiptPage);
                            }
                            else
                            {
                                ReceiptPage receiptPage = new ReceiptPage(parts[1], 1, AcountInfo);
                                await Navigation.PushModalAsync(receiptPage);
                            }
                        }
                        else
                        {
                            await DisplayAlert(new txtClass(AcountInfo[4]).errTitle, parts[1], new txtClass(AcountInfo[4]).okBtn);
                        }
                    }
                    catch (Exception ex) { load.IsRunning = false; await DisplayAlert(new txtClass(AcountInfo[4]).errTitle, ex.Message, new txtClass(AcountInfo[4]).okBtn); }
                }
                else if (item.screenkey[8].Equals('1'))
                {
                    // Positions 8, 9 and 10 each open a web view at the config value for
                    // AcountInfo[2], followed by key2 and the query string.
                    Views.ExtraMenu.WebViewPage webViewPage = new Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + item.key2 + URL, AcountInfo[4]);
                    await Navigation.PushModalAsync(webViewPage);
                }
                else if (item.screenkey[9].Equals('1'))
                {
                    Views.ExtraMenu.WebViewPage webViewPage = new Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + item.key2 + URL, AcountInfo[4]);
                    await Navigation.PushModalAsync(webViewPage);
                }
                else if (item.screenkey[10].Equals('1'))
                {
                    Views.ExtraMenu.WebViewPage webViewPage = new Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + item.key2 + URL, AcountInfo[4]);
                    await Navigation.PushModalAsync(webViewPage);
                }

            }
            // Clearing the selection lets the same row be chosen again; doing so raises
            // ItemSelected once more with a null item.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Asks for confirmation and logs out only on the yes answer, passing the language code as
        /// the argument.
        /// </summary>
        private void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(new txtClass(AcountInfo[4]).titleMessage, new txtClass(AcountInfo[4]).bodyMessage, new txtClass(AcountInfo[4]).YesLabel, new txtClass(AcountInfo[4]).NoLabel))
                {
                    new ConvertResponse().getLogout(Convert.ToInt32(AcountInfo[4]));
                }
            });
        }
        /// <summary>
        /// Shrinks the back button to 60% and restores it, 400 ms each way, then closes this modal
        /// page; any failure is ignored.
        /// </summary>
        private async void BackToMainMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Runs the same animation and modal pop as BackToMainMenu_Clicked.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            try
            {
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Handles a grid tile tap: the loop finds the index whose StackLayout is the sender, then
        /// uses the parallel arrays at that index in place of a SubMenuItemData.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Any exception in the lookup, the request or navigation stops the spinner and shows
            // the full exception text.
            try
            {
                RestClient_API restClient_ = new RestClient_API();
                restClient_.setUrl(AcountInfo[2]);
                // Every slot is checked, including the null ones past the last tile; a null slot
                // never equals the sender.
                for (int i = 0; i < stack.Length; i++)
                {
                    if (sender == stack[i])
                    {
                        AcountInfo[5] = key[i];
                        string URL = "?ServiceID=" + AcountInfo[5] + "&Username=" + AcountInfo[0] + "&CustomerID=" + AcountInfo[3] + "&AccountID=" + AcountInfo[6] + "&LangID=" + AcountInfo[4];
                        AcountInfo[9] = "95";
                        AcountInfo[7] = screenKey[i];
                        // The label text already carries the language chosen when the grid was
                        // built.
                        AcountInfo[10] = label[i].Text;
                        if (screenKey[i][1].Equals('1'))
                        {
                            FirstServiceParamaterPagae firstServiceParamaterPagae = new FirstServiceParamaterPagae(AcountInfo);
                            await Navigation.PushModalAsync(firstServiceParamaterPagae);
                        }
                        else if (screenKey[i][3].Equals('1'))
                        {
                            AcountPage acountPage = new AcountPage(AcountInfo);

                            await Navigation.PushModalAsync(acountPage);
                        }
                        else if (screenKey[i][5].Equals('1'))
                        {
                            SecondInputParameters secondInputParameters = new SecondInputParameters(AcountInfo);
                            await Navigation.PushModalAsync(secondInputParameters);
                        }
                        else if (screenKey[i][7].Equals('1'))
                        {
                            load.IsRunning = true;
                            // Same unwrapping as the list path; a reply with no comma leaves parts
                            // with one element, so reading parts[1] throws into the catch below.
                            string[] parts = (await restClient_.PostAsync(new CustomJsonClass().GetJsonReguset(AcountInfo, null), "Payment.aspx/Payment")).Replace("{\"d\":\"", "").Replace("\"}", "").Split(',');
                            load.IsRunning = false;

                            if (parts[0].Equals("00"))
                            {
                                if (AcountInfo[4].Equals("1"))
                                {
                                    ReceiptPage receiptPage = new ReceiptPage(parts[1], 1, AcountInfo);
                                    await Navigation.PushModalAsync(receiptPage);
                                }
                                else
                                {
                                    ReceiptPage receiptPage = new ReceiptPage(parts[1], 1, AcountInfo);
                                    await Navigation.PushModalAsync(receiptPage);
                                }
                            }
                            else
                            {
                                await DisplayAlert(new txtClass(AcountInfo[4]).errTitle, parts[1], new txtClass(AcountInfo[4]).okBtn);
                            }
                        }

                        else if (screenKey[i][8].Equals('1'))
                        {
                            Views.ExtraMenu.WebViewPage webViewPage = new Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + key2[i] + URL, AcountInfo[4]);
                            await Navigation.PushModalAsync(webViewPage);
                        }
                        else if (screenKey[i][9].Equals('1'))
                        {
                            Views.ExtraMenu.WebViewPage webViewPage = new Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + key2[i] + URL, AcountInfo[4]);
                            await Navigation.PushModalAsync(webViewPage);
                        }
                        else if (screenKey[i][10].Equals('1'))
                        {
                            Views.ExtraMenu.WebViewPage webViewPage = new Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AcountInfo[2]) + key2[i] + URL, AcountInfo[4]);
                            await Navigation.PushModalAsync(webViewPage);
                        }

                    }

                }
            }
            catch (Exception ex) { load.IsRunning = false; await DisplayAlert(new txtClass(AcountInfo[4]).errTitle, ex.ToString(), new txtClass(AcountInfo[4]).okBtn); }
        }

    }
}
