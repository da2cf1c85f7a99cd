/*
 * Shows a receipt or statement returned by the server and gives the user buttons to share, print,
 * email, get a PDF or open a QR page for it. The constructor does all the work in one pass. It
 * checks the session, styles the header and bottom bar from ConfigClass keys, and reads optional
 * '$'-separated flags that show or hide buttons and can change the layout mode. It then builds one
 * of four layouts into the XAML stackLayout. The click handlers later read the state the
 * constructor leaves in the fields: Result, ReceiptText, AccountInfo, langid and ShareAsImage.
 */
using Plugin.Permissions.Abstractions;
using FFImageLoading.Forms;
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IMPClient_V1._0.Views.Services
{
    public partial class ReceiptPage : ContentPage
    {
        /// <summary>
        /// Parsed receipt lines. The text share in Share_Clicked joins these, so every layout
        /// branch fills this field even when it renders from a different parsed list.
        /// </summary>
        private List<IMPClient.Model.ReceiptResponse> Result;
        /// <summary>
        /// One REST client kept for the page; each server call sets its base URL from
        /// AccountInfo[2] just before the request.
        /// </summary>
        private IMPClient.RestClinet.RestClient_API client = new IMPClient.RestClinet.RestClient_API();
        /// <summary>
        /// The response split on '$' when it has that separator. Index 0 is the receipt text and
        /// indices 5 to 14 are option flags read in the constructor.
        /// </summary>
        private string[] ExternalResponseData;
        /// <summary>
        /// Passed to the print service; nothing in this class assigns it, so it stays empty.
        /// </summary>
        private string EnablePrintQRData = "";
        /// <summary>
        /// Language id, taken from AccountInfo[4] and replaced by flag 12 when that flag is
        /// non-empty. Text lookups in the handlers use it.
        /// </summary>
        private string langid;

        /// <summary>
        /// The text sent to the printer: the part of the response before the first '$', or the
        /// whole response when there is none.
        /// </summary>
        private string ReceiptText;
        
        /// <summary>
        /// Passed to the print service together with EnablePrintQRData; nothing in this class sets
        /// it to true.
        /// </summary>
        private bool EnablePrintQR = false;
        /// <summary>
        /// Set from flag 14. On Android it makes Share capture a screenshot instead of sending
        /// text.
        /// </summary>
        private bool ShareAsImage = false;
        /// <summary>
        /// Replaced by the array given to the main constructor. Index 2 is a config key and URL
        /// source, 4 the language id, 10 the header title, and 5 and 14 are parts of the QR and PDF
        /// requests.
        /// </summary>
        private string[] AccountInfo = new string[15];
        /// <summary>
        /// Receipt label font size; the default 17 is overwritten from the ReceiptFotSize config
        /// key in the main constructor.
        /// </summary>
        private double ReceiptFotSize = 17;
        /// <summary>
        /// Table colours come from config; Rate is a string of single digits giving relative column
        /// widths for the table layout.
        /// </summary>
        private string TableHeaderColor = "", TableHeaderTextColor = "", Rate = "";
        /// <summary>
        /// Only loads the XAML. Every field keeps its default and Result stays null.
        /// </summary>
        public ReceiptPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Response is the raw server text, page picks the layout (1 text rows, 2 table, 3 list, 4
        /// exchange rates) unless flag 5 overrides it, and AccountInfo is the user context the
        /// handlers reuse.
        /// </summary>
        public ReceiptPage(string Response, int page, string[] AccountInfo)
        {
            InitializeComponent();
            langid = AccountInfo[4];
            this.AccountInfo = AccountInfo;
            // When SesstionCheck returns true, an alert is queued on the UI thread. Construction
            // continues meanwhile, so the page is still built behind the alert.
            if (new SessionClass().SesstionCheck())
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Both buttons lead to the same result: the user is logged out, with the
                    // language id from AccountInfo[4] parsed as an integer.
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
            // The string "-1" in App.HeaderIcon means no custom icon, so the bundled logo.png is
            // shown instead.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
            }
            MainMenuLabel.Text = new txtClass(AccountInfo[4]).MainMenu;
            logoutLabel.Text = new txtClass(AccountInfo[4]).logout;
            // All colours come from config hex strings; Color.FromHex needs each key to hold a
            // valid hex value.
            Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];

            ShareLabel.Text = new txtClass(AccountInfo[4]).share;
            ShareLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            ExtratLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            ExtratLabel.Text = new txtClass(AccountInfo[4]).PDF;
            QRlabel.Style = (Style)Application.Current.Resources["labelStyle"];
            QRlabel.Text = new txtClass(AccountInfo[4]).QR;
            SendEmailLabel.Text = new txtClass(AccountInfo[4]).SendEmailLabel;
            SendEmailLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            PranterLabel.Text = new txtClass(AccountInfo[4]).Pranter;
            PranterLabel.Style = (Style)Application.Current.Resources["labelStyle"];


            // Index 10 of the account array is the page title.
            labelHeader.Text = AccountInfo[10];
            bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            ShareLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            ExtratLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            QRlabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            SendEmailLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            PranterLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));

            // Kept in fields because the table layout reads them for every header cell.
            TableHeaderColor = new ConfigClass().GetKey("TableHeaderColor");
            TableHeaderTextColor = new ConfigClass().GetKey("TableHeaderTextColor");
            // Double.Parse throws if this config value is not a number, which stops construction
            // of the page.
            ReceiptFotSize = Double.Parse(new ConfigClass().GetKey("ReceiptFotSize"));
            // A missing or empty OtherPageIsColor counts as "0". Only the value 1 applies the
            // configured page background.
            if (Convert.ToInt32((String.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new ConfigClass().GetKey("OtherPageIsColor"))) == 1)
            {
                backgroundPage.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));
            }
            // A '$' marks an extended response that carries option flags after the receipt text.
            if (Response.Contains("$"))
            {
                // Example: "text$a$b$c$d$1$1$0$1$..." gives field 0 as the text, field 5 "1" to
                // switch to the table layout, field 6 "1" to show the QR button, field 7 "0" to
                // leave PDF hidden, and so on.
                ExternalResponseData = Response.Split('$');
                // The flags are read in a fixed order, and a response with too few fields throws
                // partway through. The empty catch then keeps every flag read before the missing
                // index. With nine fields, for example, flags 8, 7, 6 and 5 apply and the rest
                // keep their defaults.
                try
                {

                    // Flag 8 shows the print button, flag 7 the PDF button and flag 6 the QR
                    // button.
                    if (ExternalResponseData[8].Equals("1"))
                    {
                        Pranter.IsVisible = true;
                    }
                    if (ExternalResponseData[7].Equals("1"))
                    {
                        Extrat.IsVisible = true;
                    }
                    if (ExternalResponseData[6].Equals("1"))
                    {
                        QrButton.IsVisible = true;
                    }
                    // Flag 5 overrides the caller's page argument: "1" selects the table layout
                    // (2) and "2" the list layout (3). Any other value keeps the argument.
                    if (ExternalResponseData[5].Equals("1")) page = 2;
                    if (ExternalResponseData[5].Equals("2")) page = 3;
                    if (ExternalResponseData[9].Equals("1")) SendEmail.IsVisible = true;
                    // Flag 10 works the other way round: "1" hides Share, which is otherwise
                    // visible.
                    if (ExternalResponseData[10].Equals("1")) ShareButton.IsVisible = false;
                    // A non-empty flag 11 gives the column width digits for the table layout.
                    if (!ExternalResponseData[11].Equals(""))
                    {
                        Rate = ExternalResponseData[11];
                    }
                    // A non-empty flag 12 replaces the language id for label lookups and logout.
                    // The list layout still chooses its cell type from AccountInfo[4].
                    if (!ExternalResponseData[12].Equals(""))
                    {
                        langid = ExternalResponseData[12];
                    }
                    // Flag 13 shows a marker image whose file name comes from config, falling back
                    // to CorrectReceipt.png. It is loaded as an embedded resource under the Images
                    // namespace.
                    if (ExternalResponseData[13].Equals("1"))
                    {
                        CurrectIamge.IsVisible = true;
                        String Image = String.IsNullOrEmpty(new ConfigClass().GetKey("CorrectReceiptImageName")) ? "CorrectReceipt.png" : new ConfigClass().GetKey("CorrectReceiptImageName");
                        CurrectIamge.Source = ImageSource.FromResource("IMPClient_V1._0.Images." + Image);
                    }
                    if (ExternalResponseData[14].Equals("1"))
                    {
                        ShareAsImage = true;
                    }
                }
                catch (Exception ex) { }

                // Split always returns at least one element, so index 0 is readable even when the
                // flag block failed.
                ReceiptText = ExternalResponseData[0];
            }
            else
            {
                ReceiptText = Response;
            }

            // Layout 1 gives one full-width white row per receipt line, stacked in a single-column
            // grid inside a ScrollView on a gray page.
            if (page == 1)
            {

                // ConvertResponse parses the full Response string here, not ReceiptText.
                Result = new ConvertResponse().ReceiptView(Response);
                StackLayout[] stackLayout = new StackLayout[1000];
                Grid grid = new Grid();

                ScrollView scrollview = new ScrollView();

                Grid MainGrid = new Grid { RowSpacing = 2, ColumnSpacing = 1 };
                MainGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                   new ColumnDefinition { Width = GridLength.Star } ,
                };
                // Each parsed line gets its own auto-height grid row, and its StackLayout is
                // stored at the same index as the row.
                for (int i = 0; i < Result.Count; i++)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    stackLayout[i] = new StackLayout();

                    stackLayout[i].BackgroundColor = Color.White;
                    stackLayout[i].Padding = new Thickness(0, 10, 0, 10);
                    stackLayout[i].HorizontalOptions = LayoutOptions.FillAndExpand;
                    stackLayout[i].WidthRequest = App.ScreenWidth;
                    // Lines marked "Image:" show a caption followed by one image for each
                    // '#'-separated base64 segment in ImageBase64.
                    if (Result[i].Responce.Contains("Image:"))
                    {
                        // Drops the first six characters, the length of "Image:", so "Image:Photo"
                        // becomes the caption "Photo".
                        String _text = Result[i].Responce.Remove(0, 6);
                        stackLayout[i].Children.Add(new Label { Text = _text, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(10, 0, 10, 0), TextColor = Color.Black, Style = (Style)Application.Current.Resources["labelStyle"] });

                        foreach (String item in Result[i].ImageBase64.Split('#'))
                        {
                            Image imageData = new Image();
                            // Each image gets its own tap recognizer so Tp_Tapped receives the
                            // tapped Image as sender.
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += Tp_Tapped;
                            imageData.GestureRecognizers.Add(tapGestureRecognizer);
                            // Convert.FromBase64String throws FormatException on a segment that is
                            // not valid base64, and nothing here catches it.
                            byte[] Base64Stream = Convert.FromBase64String(item);
                            // The lambda captures the decoded bytes, so each load of the source
                            // gets a fresh MemoryStream over the same array.
                            imageData.Source = ImageSource.FromStream(() => { return new MemoryStream(Base64Stream); });
                            stackLayout[i].Children.Add(imageData);
                        }

                    }
                    else
                    {
                        if (langid == "1")
                            stackLayout[i].Children.Add(new Label { Text = Result[i].Responce, HorizontalTextAlignment = TextAlignment.Start, FontSize = ReceiptFotSize, Margin = new Thickness(10, 0, 10, 0), TextColor = Color.Black, Style = (Style)Application.Current.Resources["labelStyle"] });
                        else
                            stackLayout[i].Children.Add(new Label { Text = Result[i].Responce, HorizontalTextAlignment = TextAlignment.Start, FontSize = ReceiptFotSize, Margin = new Thickness(10, 0, 10, 0), TextColor = Color.Black, Style = (Style)Application.Current.Resources["labelStyle"] });

                    }
                    // Column 0, row i: the only column of the grid.
                    MainGrid.Children.Add(stackLayout[i], 0, i);
                }
                scrollview.Content = MainGrid;
                this.stackLayout.BackgroundColor = Color.Gray;
                this.stackLayout.Children.Add(scrollview);

            }
            else if (page == 2)
            {

                // Cells are stored from index 1 upward with count as the base offset. The array
                // holds six slots for each ';'-separated segment of the response, plus one.
                StackLayout[] stackLayout = new StackLayout[Response.Split(';').Length * 6 + 1];
                Grid grid = new Grid();

                ScrollView scrollview = new ScrollView();

                Grid MainGrid = new Grid { RowSpacing = 1, ColumnSpacing = 1 };
                MainGrid.RowDefinitions = new RowDefinitionCollection();
                // This local list holding the table cells hides the Result field. The next line
                // fills the field separately so Share still has text lines.
                List<table4Col> Result = new ConvertResponse().BanckStatmentResponse(Response);
                this.Result = new ConvertResponse().ReceiptView(Response);

                // One auto-width column per configured column count. Cells for columns 1 to 4 are
                // always built, and columns 5 and 6 only when App.TableColumeNo is 5 or 6.
                for (int x = 0; x < App.TableColumeNo; x++)
                {
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }

                int size = App.TableColumeNo;
                int[] rate;
                int Num = 0;
                // Each character of Rate is parsed as a digit weight and Num is their sum. For
                // Rate "2113", rate is [2,1,1,3] and Num is 7. A non-digit character makes
                // int.Parse throw.
                if (!Rate.Equals(""))
                {
                    rate = new int[Rate.Length];
                    for (int x = 0; x < Rate.Length; x++)
                    {
                        Num = Num + int.Parse(Rate[x] + "");
                        rate[x] = int.Parse(Rate[x] + "");
                    }
                }
                else
                {
                    // Without Rate every column weighs 1 and Num equals the column count. For 4
                    // columns that is rate [1,1,1,1] and Num 4.
                    rate = new int[size];
                    for (int x = 0; x < size; x++)
                    {
                        rate[x] = 1;
                    }
                    Num = size;
                }



                int count = 0;
                // Row 0 of the parsed table is drawn as the header using the configured header
                // colours. Every other row is white with black text.
                for (int i = 0; i < Result.Count; i++)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    stackLayout[count + 1] = new StackLayout();
                    stackLayout[count + 1].Padding = new Thickness(0, 10, 0, 10);
                    // GetColumeRate receives the column's weight and the total weight. The rate
                    // array must have an entry for every column built, so at least four.
                    stackLayout[count + 1].WidthRequest = App.GetColumeRate(rate[0], Num);
                    stackLayout[count + 1].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                    stackLayout[count + 1].Children.Add(new Label { Text = Result[i].col1, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });
                    stackLayout[count + 2] = new StackLayout();
                    stackLayout[count + 2].Padding = new Thickness(0, 10, 0, 10);
                    stackLayout[count + 2].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                    stackLayout[count + 2].WidthRequest = App.GetColumeRate(rate[1], Num);
                    stackLayout[count + 2].Children.Add(new Label { Text = Result[i].col2, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });
                    stackLayout[count + 3] = new StackLayout();
                    stackLayout[count + 3].WidthRequest = App.GetColumeRate(rate[2], Num);
                    stackLayout[count + 3].Padding = new Thickness(0, 10, 0, 10);
                    stackLayout[count + 3].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                    stackLayout[count + 3].Children.Add(new Label { Text = Result[i].col3, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });

                    stackLayout[count + 4] = new StackLayout();
                    stackLayout[count + 4].Padding = new Thickness(0, 10, 0, 10);
                    stackLayout[count + 4].WidthRequest = App.GetColumeRate(rate[3], Num);
                    stackLayout[count + 4].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                    stackLayout[count + 4].Children.Add(new Label { Text = Result[i].col4, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });
                    MainGrid.Children.Add(stackLayout[count + 1], 0, i);

                    MainGrid.Children.Add(stackLayout[count + 2], 1, i);
                    MainGrid.Children.Add(stackLayout[count + 3], 2, i);
                    MainGrid.Children.Add(stackLayout[count + 4], 3, i);
                    // The fifth and sixth columns use rate[4] and rate[5], so Rate needs five or
                    // six digits to match those column counts.
                    if (App.TableColumeNo == 5)
                    {
                        stackLayout[count + 5] = new StackLayout();
                        stackLayout[count + 5].Padding = new Thickness(0, 10, 0, 10);
                        stackLayout[count + 5].WidthRequest = App.GetColumeRate(rate[4], Num);
                        stackLayout[count + 5].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                        stackLayout[count + 5].Children.Add(new Label { Text = Result[i].col5, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });
                        MainGrid.Children.Add(stackLayout[count + 5], 4, i);
                        count += 5;
                    }
                    else if (App.TableColumeNo == 6)
                    {
                        stackLayout[count + 5] = new StackLayout();
                        stackLayout[count + 5].Padding = new Thickness(0, 10, 0, 10);
                        stackLayout[count + 5].WidthRequest = App.GetColumeRate(rate[4], Num);
                        stackLayout[count + 5].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                        stackLayout[count + 5].Children.Add(new Label { Text = Result[i].col5, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });
                        MainGrid.Children.Add(stackLayout[count + 5], 4, i);

                        stackLayout[count + 6] = new StackLayout();
                        stackLayout[count + 6].Padding = new Thickness(0, 10, 0, 10);
                        stackLayout[count + 6].WidthRequest = App.GetColumeRate(rate[5], Num);
                        stackLayout[count + 6].BackgroundColor = i == 0 ? Color.FromHex(TableHeaderColor) : Color.White;
                        stackLayout[count + 6].Children.Add(new Label { Text = Result[i].col6, TextColor = i == 0 ? Color.FromHex(TableHeaderTextColor) : Color.Black, FontSize = 12, Style = (Style)Application.Current.Resources["labelStyle"] });
                        MainGrid.Children.Add(stackLayout[count + 6], 5, i);
                        count += 5;
                    }
                    else
                        count += 4;

                }
                // The table area behind the cells uses the header colour, which shows through the
                // one-unit grid spacing.
                scrollview.Content = MainGrid;
                this.stackLayout.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));
                this.stackLayout.Children.Add(scrollview);
            }
            else if (page == 3)
            {
                Result = new ConvertResponse().ReceiptViewWithImage(Response);
                ScrollView scrollview = new ScrollView();
                ListView Main = new ListView();
                Main.IsPullToRefreshEnabled = true;
                Main.VerticalOptions = LayoutOptions.Fill;
                scrollview.Content = Main;
                if (AccountInfo[4] == "1")
                {
                    Main.ItemTemplate = new DataTemplate(typeof(ReceponseCustomCell));
                }
                else
                {
                    Main.ItemTemplate = new DataTemplate(typeof(ReceponseCustomCellAR));
                }
                Main.ItemsSource = Result;
                // HasUnevenRows lets each cell size itself to its content.
                Main.HasUnevenRows = true;

                Main.ItemTapped += (object s, ItemTappedEventArgs e) =>
                {
                };
                this.stackLayout.Children.Add(Main);

            }
            else if (page == 4)
            {

                StackLayout[] stackLayout = new StackLayout[10000];
                StackLayout[] Header = new StackLayout[4];

                Grid grid = new Grid();

                ScrollView scrollview = new ScrollView();

                Grid MainGrid = new Grid { RowSpacing = 2, ColumnSpacing = 1 };
                MainGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                   new ColumnDefinition { Width = GridLength.Auto } ,
                    new ColumnDefinition { Width = GridLength.Auto } ,
                     new ColumnDefinition { Width = GridLength.Auto } ,
                      new ColumnDefinition { Width = GridLength.Auto }
                };
                for (int i = 0; i < Header.Length; i++)
                {
                    Header[i] = new StackLayout();
                    Header[i].BackgroundColor = Color.White;
                }
                Header[0].Children.Add(new Label { Text = "Currency" });
                Header[1].Children.Add(new Label { Text = "v1" });
                Header[2].Children.Add(new Label { Text = "v2" });
                Header[3].Children.Add(new Label { Text = "v3" });
                for (int i = 0; i < Header.Length; i++)
                {
                    MainGrid.Children.Add(Header[i], i, 0);
                }
                MainGrid.RowDefinitions = new RowDefinitionCollection();
                // This local exchange-rate list hides the field. The next line fills Result with
                // the receipt-line parse for sharing.
                List<ExchangeRateModel> Result = new ConvertResponse().ExchangeRate(Response);
                this.Result = new ConvertResponse().ReceiptView(Response);
                int count = 0;
                for (int i = 0; i < Result.Count; i++)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    stackLayout[count + 1] = new StackLayout();
                    stackLayout[count + 1].BackgroundColor = Color.White;
                    stackLayout[count + 1].Children.Add(new Label { Text = Result[i].CurrencyEN });
                    stackLayout[count + 2] = new StackLayout();
                    stackLayout[count + 2].BackgroundColor = Color.White;
                    stackLayout[count + 2].Children.Add(new Label { Text = Result[i].CurrencyValue1 });
                    stackLayout[count + 3] = new StackLayout();
                    stackLayout[count + 3].BackgroundColor = Color.White;
                    stackLayout[count + 3].Children.Add(new Label { Text = Result[i].CurrencyValue2 });
                    stackLayout[count + 4] = new StackLayout();
                    stackLayout[count + 4].BackgroundColor = Color.White;
                    stackLayout[count + 4].Children.Add(new Label { Text = Result[i].CurrencyValue3 });
                    // Data rows are placed at i + 1 because row 0 holds the header cells.
                    MainGrid.Children.Add(stackLayout[count + 1], 0, i + 1);
                    MainGrid.Children.Add(stackLayout[count + 2], 1, i + 1);
                    MainGrid.Children.Add(stackLayout[count + 3], 2, i + 1);
                    MainGrid.Children.Add(stackLayout[count + 4], 3, i + 1);
                    count += 4;
                }
                scrollview.Content = MainGrid;
                scrollview.HorizontalOptions = LayoutOptions.FillAndExpand;
                this.stackLayout.Children.Add(scrollview);

            }
        }


        /// <summary>
        /// Plays a press animation: shrink to 60% over 400 ms, then back. It then replaces the
        /// app's root page, dropping the current navigation stack. The MainMenuWithMasterDetails
        /// config key picks the master-detail menu when it is "1", and otherwise a NavigationPage
        /// with its bar hidden.
        /// </summary>
        private async void MainMenu_Clicked(object sender, EventArgs e)
        {


            await MainMenu.ScaleTo(0.60, 400, Easing.CubicInOut);
            await MainMenu.ScaleTo(1, 400, Easing.CubicOut);
            if (new ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
            {
                IMPClient.Views.MainPageCS MyPage = new IMPClient.Views.MainPageCS(AccountInfo, false);
                Application.Current.MainPage = MyPage;
            }
            else
            {
                MainMenuPage MyPage = new MainMenuPage(AccountInfo, true);
                NavigationPage.SetHasNavigationBar(MyPage, false);
                // Clears the app-wide back flag before showing the main menu, the same way the
                // logout and back-button paths do.
                App.backButton = false;
                Application.Current.MainPage = new NavigationPage(MyPage);
            }
        }
        /// <summary>
        /// Opens the tapped receipt image full-screen as a modal page; a sender that is not an
        /// Image is ignored.
        /// </summary>
        private void Tp_Tapped(object sender, EventArgs e)
        {
            var s = sender as Image;
            if (s != null)
            {
                Navigation.PushModalAsync(new ShowImagePage(s));
            }
        }
        /// <summary>
        /// Opens a server QR page in a modal web view. The URL is the config value keyed by
        /// AccountInfo[2], then "QR/QR_", AccountInfo[5], ".aspx?" and AccountInfo[14]. For
        /// example, base "B/", 5 = "7" and 14 = "x=1" give "B/QR/QR_7.aspx?x=1".
        /// </summary>
        private async void QR_Clicked(object sender, EventArgs e)
        {
            await QrButton.ScaleTo(0.60, 400, Easing.CubicInOut);
            await QrButton.ScaleTo(1, 400, Easing.CubicOut);

            IMPClient_V1._0.Views.ExtraMenu.WebViewPage MyPage = new IMPClient_V1._0.Views.ExtraMenu.WebViewPage(new ConfigClass().GetKey(AccountInfo[2]) + "QR/QR_" + AccountInfo[5] + ".aspx?" + AccountInfo[14], AccountInfo[4]);

            await Navigation.PushModalAsync(MyPage);
        }
        /// <summary>
        /// Sends ReceiptText to the platform print service with a configured header and print type.
        /// Any exception, such as a non-numeric PrintType or no registered service, is swallowed,
        /// so the button then does nothing visible.
        /// </summary>
        private async void Pranter_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Pranter.ScaleTo(0.60, 400, Easing.CubicInOut);
                await Pranter.ScaleTo(1, 400, Easing.CubicOut);
                int PrintType = int.Parse(new ConfigClass().GetKey("PrintType"));
                String Text = new ConfigClass().GetKey("PrintHeadertxt");

                DependencyService.Get<CilicoInterface>().Print(Text, true, ReceiptText, false, "", EnablePrintQR, EnablePrintQRData, PrintType);
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Asks the server for a PDF with request type "1". The reply is split on commas: code "00"
        /// opens the second part as a URI, and any other code shows the second part as a message.
        /// </summary>
        private async void Extrat_Clicked(object sender, EventArgs e)
        {
            await Extrat.ScaleTo(0.60, 400, Easing.CubicInOut);
            await Extrat.ScaleTo(1, 400, Easing.CubicOut);

            // Sets the client's base URL before each request, because the client is shared with
            // SendEmail_Clicked.
            client.setUrl(AccountInfo[2]);
            String[] url = (await client.GetPdForSendEmail("1", AccountInfo[4], "&" + AccountInfo[14])).Split(',');
            if (url[0].Equals("00"))
            {
                Device.OpenUri(new Uri(url[1]));
            }
            else
            {
                // langid ?? "" keeps a non-null language id for the button text lookup.
                await DisplayAlert("", url[1], new txtClass(langid ?? "").okBtn);
            }
        }
        /// <summary>
        /// Asks for confirmation and logs out only when the user picks Yes. getLogout receives
        /// langid as an integer, which may be the value from flag 12.
        /// </summary>
        private void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(new txtClass(langid + "").titleMessage, new txtClass(langid + "").bodyMessage, new txtClass(langid + "").YesLabel, new txtClass(langid + "").NoLabel))
                {
                    App.backButton = false;
                    new ConvertResponse().getLogout(Convert.ToInt32(langid));


                }

            });
        }
        /// <summary>
        /// Returning true tells the platform the back press is handled, so the page is not popped.
        /// Instead the root is replaced with the main menu on the UI thread. This path always uses
        /// MainMenuPage, whatever MainMenuWithMasterDetails says. If queuing fails, false lets the
        /// default back behaviour run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainMenuPage MyPage = new MainMenuPage(AccountInfo, true);
                    NavigationPage.SetHasNavigationBar(MyPage, false);
                    App.backButton = false;
                    Application.Current.MainPage = new NavigationPage(MyPage);

                });
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Shares the receipt after the press animation. Only Android with ShareAsImage set takes a
        /// screenshot path; every other case shares the Responce text of each line in Result,
        /// ending each with "\n". Result must have been set by one of the four layout branches.
        /// </summary>
        private async void Share_Clicked(object sender, EventArgs e)
        {
            await ShareButton.ScaleTo(0.60, 400, Easing.CubicInOut);
            await ShareButton.ScaleTo(1, 400, Easing.CubicOut);
            if (Device.RuntimePlatform == Device.Android)
            {
                if (ShareAsImage)
                {
                    try
                    {
                        // Checks storage permission first. It shows a rationale alert when the
                        // platform asks for one, then requests the permission and uses the
                        // returned status when the result contains it.
                        var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                        if (status != PermissionStatus.Granted)
                        {
                            if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Need location", "Gunna need that Storage", "OK");
                            }

                            var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                            if (results.ContainsKey(Permission.Storage))
                                status = results[Permission.Storage];
                        }

                        // Granted starts the screenshot capture without awaiting it. A denial
                        // shows an alert, while an Unknown status ends the handler silently.
                        if (status == PermissionStatus.Granted)
                        {
                            DependencyService.Get<IScreenshotShareManager>().CaptureAsync();
                        }
                        else if (status != PermissionStatus.Unknown)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Location Denied", "Can not continue, try again.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                     }
                }
                else
                {
                    StringBuilder sb = new System.Text.StringBuilder();
                    foreach (ReceiptResponse rs in Result)
                    {
                        sb.Append(rs.Responce).Append("\n");
                    }
                    string myString = sb.ToString();
                    await CrossShare.Current.Share(new ShareMessage
                    {
                        Text = myString,
                        Title = "iDCP Share"
                    });
                }
            }
            else
            {
                StringBuilder sb = new System.Text.StringBuilder();
                foreach (ReceiptResponse rs in Result)
                {
                    sb.Append(rs.Responce).Append("\n");
                }
                string myString = sb.ToString();
                await CrossShare.Current.Share(new ShareMessage
                {
                    Text = myString,
                    Title = "iDCP Share"
                });
            }


        }
        /// <summary>
        /// Shows the fields of a selected orderstatus item, one per line, in an alert. A cleared
        /// selection or an item of another type does nothing.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as orderstatus;
            String text = "";
            if (item != null)
            {
                text = item.OrderNo + "\n" + item.OrderDis + "\n" + item.Date + "\n" + item.Ordertype + "\n" + item.address + "\n" + item.Fromdate + "\n" + item.Todate + "\n" + item.OrderStatus;
                await DisplayAlert("Order Status", text, "OK");
            }

        }

        /// <summary>
        /// Asks the server to email the document with request type "2". Both outcomes show the
        /// message part of the comma-separated reply, so "00,Sent" shows "Sent".
        /// </summary>
        private async void SendEmail_Clicked(object sender, EventArgs e)
        {
            await SendEmail.ScaleTo(0.60, 400, Easing.CubicInOut);
            await SendEmail.ScaleTo(1, 400, Easing.CubicOut);

            client.setUrl(AccountInfo[2]);
            String[] url = (await client.GetPdForSendEmail("2", AccountInfo[4], "&" + AccountInfo[14])).Split(',');
            if (url[0].Equals("00"))
            {
                await DisplayAlert("", url[1], new txtClass(langid ?? "").okBtn);
            }
            else
            {
                await DisplayAlert("", url[1], new txtClass(langid ?? "").okBtn);
            }
        }
    }
}
