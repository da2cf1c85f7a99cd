/*
 * Shows the receipt rows parsed from a server response, lets the user confirm and post a payment,
 * and then opens a receipt page or returns to earlier screens. The constructor does all the setup:
 * it styles the header and bottom bar from ConfigClass keys, warns on a failed session check, and
 * reads an optional language suffix from the response to choose the list cell template. The
 * AccountInfo array set by the constructor is shared by every handler: index 4 is passed to
 * txtClass for texts and to getLogout, index 2 is the payment base URL, index 10 is the header
 * text and index 13 goes into the payment request. Pay_Clicked uses PayStack.IsEnabled as its
 * in-progress flag.
 */
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IMPClient_V1._0.Views.Services
{
    public partial class InquiryPage : ContentPage
    {
        string LangID = "";
        string[] AccountInfo = new string[15];
        /// <summary>
        /// Only builds the XAML, so AccountInfo stays the 15-slot array of null entries.
        /// </summary>
        public InquiryPage()
        {
            InitializeComponent();
        }

        public InquiryPage(string Response, string[] acountInfo)
        {
            InitializeComponent();
            AccountInfo = acountInfo;
            // The value "-1" means there is no custom header icon, so the bundled logo.png is used
            // instead.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
            }
            // When SesstionCheck returns true, an alert is queued on the main thread. Both of its
            // buttons call getLogout, so the user can only acknowledge it. The constructor does
            // not wait for the alert and finishes building the page.
            if (new SessionClass().SesstionCheck())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = await DisplayAlert(new txtClass(AccountInfo[4]).sessionTitle, new txtClass(AccountInfo[4]).sessionbody, new txtClass(AccountInfo[4]).okBtn, ".");
                    if (answer)
                    {
                        new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                    }
                    else
                    {
                        new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                    }

                });

            }

            logoutLabel.Text = new txtClass(AccountInfo[4]).logout;
            Header.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            HeaderLabel.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("headercolor"));
            labelHeader.Text = acountInfo[10];
            labelHeader.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            logoutLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            labelHeader.FontFamily = new ConfigClass().GetKey("fontFamily");
            labelHeader.Style = (Style)Application.Current.Resources["labelStyle"];
            logoutLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            okLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            backLabel.Text = new txtClass(AccountInfo[4]).backlabel;
            okLabel.Text = new txtClass(AccountInfo[4]).okBtn;
            okLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            backLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            // A missing or empty OtherPageIsColor key counts as "0", and only the value 1 applies
            // the page background colour. A non-numeric value makes Convert.ToInt32 throw.
            if (Convert.ToInt32((string.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor")) ? "0" : new ConfigClass().GetKey("OtherPageIsColor"))) == 1)
            {
                mainStack.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));

            }
            MainMenuLabel.Text = new txtClass(AccountInfo[4]).ServicesMenu;
            MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            // The response may carry a language suffix after '$'. For example, "payload$2" gives
            // Response "payload" and LangID "2", and any later '$' parts are ignored. Without a
            // '$', the language comes from AccountInfo[4].
            if (Response.Contains("$"))
            {
                string[] arr = Response.Split('$');
                Response = arr[0];
                LangID = arr[1];
            }
            else
            {
                LangID = AccountInfo[4];
            }
            List<ReceiptResponse> QueryR = new ConvertResponse().ReceiptView(Response);
            // The value "1" selects CustomCell, and every other language value selects
            // CustomCellAR.
            if (LangID.Equals("1"))
            {
                listView.ItemTemplate = new DataTemplate(typeof(CustomCell));
            }
            else
            {
                listView.ItemTemplate = new DataTemplate(typeof(CustomCellAR));
            }

            listView.ItemsSource = QueryR;
            // The list height is fixed at 40 per row, so 3 receipts give 120 and an empty list
            // gives 0.
            listView.HeightRequest = 40 * QueryR.Count;
            listView.SeparatorVisibility = SeparatorVisibility.None;
            Logout.Clicked += Logout_Clicked;
        }

        private void Logout_Clicked(object sender, System.EventArgs e)
        {
            // Only the Yes answer logs out. No does nothing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage, new txtClass(AccountInfo[4]).bodyMessage, new txtClass(AccountInfo[4]).YesLabel, new txtClass(AccountInfo[4]).NoLabel);
                if (answer)
                {
                    new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                }

            });

        }

        public async void Pay_Clicked(object sender, EventArgs e)
        {
            try
            {
                RestClient_API client = new RestClient_API();
                client.setUrl(AccountInfo[2]);
                // PayStack is disabled before the post, so a second tap shows the "payment in
                // progress" alert instead of posting again. Only the catch block enables it again.
                if (PayStack.IsEnabled)
                {

                    if (await DisplayAlert(new txtClass(AccountInfo[4]).ConfirmTitle, new txtClass(AccountInfo[4]).ConfirmPody, new txtClass(AccountInfo[4]).confirmOk, new txtClass(AccountInfo[4]).NoLabel))
                    {
                        PayStack.IsEnabled = false;
                        stLoad.IsVisible = true;
                        Load.IsRunning = true;
                        // Sends the JSON that GetJsonReguset builds from AccountInfo and
                        // AccountInfo[13] to Payment.aspx/Payment on the base URL set above.
                        string PayResult = await client.PostAsync(new CustomJsonClass().GetJsonReguset(AccountInfo, AccountInfo[13]), "Payment.aspx/Payment");
                        stLoad.IsVisible = false;
                        Load.IsRunning = false;
                        // Strips the {"d":"…"} wrapper from the response. For example,
                        // {"d":"00,12345"} gives content "00,12345", ResCode "00", tranNoResult
                        // "12345" (starting at index 3, past the comma) and ResMessageArr
                        // ["00","12345"]. Content shorter than 3 characters makes Substring throw,
                        // which lands in the catch block.
                        string content = (PayResult.Replace("{\"d\":\"", "")).Replace("\"}", "");
                        string ResCode = content.Substring(0, 2);
                        String tranNoResult = content.Substring(3, content.Length - 3);
                        string[] ResMessageArr = content.Split(',');
                        if (ResCode.Equals("00"))
                        {
                            ReceiptPage receiptPage;
                            // Both branches build the same ReceiptPage with mode 1 and the full
                            // AccountInfo.
                            if (AccountInfo[4].Equals("1"))
                            {
                                receiptPage = new ReceiptPage(tranNoResult, 1, AccountInfo);
                                await Navigation.PushModalAsync(receiptPage);
                            }
                            else
                            {
                                ReceiptPage receiptPageAR = new ReceiptPage(tranNoResult, 1, AccountInfo);
                                await Navigation.PushModalAsync(receiptPageAR);
                            }

                        }
                        else
                        {
                            // The second comma-separated field is shown as the error text, then
                            // this page pops itself. A reply with no comma throws here instead and
                            // goes to the catch block.
                            await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ResMessageArr[1], new txtClass(AccountInfo[4]).okBtn);
                            await Navigation.PopModalAsync();

                        }


                    }

                }
                else
                {
                    await DisplayAlert(new txtClass(AccountInfo[4]).paymentawaitTitle, new txtClass(AccountInfo[4]).paymentawaitBody, new txtClass(AccountInfo[4]).okBtn);
                }

            }
            catch (Exception ex)
            {
                // Hides the loader and enables PayStack again, so the user can retry after any
                // failure in the request or in parsing the reply.
                stLoad.IsVisible = false;
                Load.IsRunning = false;
                PayStack.IsEnabled = true;
                await DisplayAlert(new txtClass(AccountInfo[4]).errTitle, ex.Message, new txtClass(AccountInfo[4]).okBtn);
            }
        }

        private void BackToMainMenu_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Replaces the app's MainPage with a new navigation root, which drops the current
                // modal stack instead of popping it. Any exception is ignored and the page stays
                // as it is.
                MainMenuPage mainMenuPage = new MainMenuPage(AccountInfo, true);
                NavigationPage.SetHasNavigationBar(mainMenuPage, false);
                Application.Current.MainPage = new NavigationPage(mainMenuPage);
            }
            catch (Exception)
            {

            }

        }

        private async void CansalButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Shrinks the button to 0.6 and restores it, 400 ms each way, before closing this
                // modal page. Failures are swallowed.
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();

            }
            catch (Exception)
            {

            }

        }

    }
}
