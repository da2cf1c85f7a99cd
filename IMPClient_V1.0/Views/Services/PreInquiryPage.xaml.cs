/*
 * A Xamarin.Forms page that lists receipt entries parsed from a response string, with colours
 * taken from ConfigClass keys and captions from txtClass, keyed by AccountInfo[4]. The
 * two-argument constructor stores the account array, styles the header and bottom bar, picks a
 * cell template and binds the list. Every handler reads the shared AccountInfo array: logout asks
 * for confirmation, continuing opens SecondInputParameters modally, back replaces the app's root
 * page with the main menu, and cancel animates the button before closing this modal page.
 */
using IMPClient.Config;
using IMPClient.Model;
using IMPClient.ViewModel;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IMPClient_V1._0.Views.Services
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreInquiryPage : ContentPage
    {
        /// <summary>
        /// Overwritten by the two-argument constructor. Index 4 goes to txtClass and is parsed as
        /// an int for getLogout, index 7 gates continuing, and index 10 is the header title.
        /// </summary>
        string[] AccountInfo = new string[15];
        public PreInquiryPage()
        {
            InitializeComponent();
        }


        public PreInquiryPage(String Response,string[] acountInfo)
        {
            InitializeComponent();
            AccountInfo = acountInfo;
            // A HeaderIcon of "-1" means no custom icon, so the bundled logo.png is shown.
            if (!App.HeaderIcon.Equals("-1"))
            {
                AppHeaderLogo.Source = App.HeaderIcon;
            }
            else
            {
                AppHeaderLogo.Source = "logo.png";
            }
            var session = new SessionClass();
            if (session.SesstionCheck())
            {
                // A constructor cannot await, so the alert is queued on the main thread. Both
                // branches log out, so the answer only decides when logout runs, after the alert
                // is dismissed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert(new txtClass(AccountInfo[4]).sessionTitle, new txtClass(AccountInfo[4]).sessionbody, new txtClass(AccountInfo[4]).okBtn, ".");
                    if (answer)
                    {
                        var log = new ConvertResponse();
                        log.getLogout(Convert.ToInt32(AccountInfo[4]));
                    }
                    else
                    {
                        var log = new ConvertResponse();
                        log.getLogout(Convert.ToInt32(AccountInfo[4]));
                    }
                });
            }
            // An empty or missing OtherPageIsColor counts as "0", so the background changes only
            // when the key parses to 1.
            if (Convert.ToInt32((string.IsNullOrEmpty(new ConfigClass().GetKey("OtherPageIsColor"))) ? "0" : new ConfigClass().GetKey("OtherPageIsColor")) == 1)
            {
                this.mainStack.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("OtherPageBackGroundColor"));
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
            MainMenuLabel.Text = new txtClass(AccountInfo[4]).ServicesMenu;
            MainMenuLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            MainMenuLabel.TextColor = Color.FromHex(new ConfigClass().GetKey("headerTextcolor"));
            // A value of "1" selects CustomCell, and any other value selects CustomCellAR.
            if (AccountInfo[4].Equals("1"))
            {
                listView.ItemTemplate = new DataTemplate(typeof(CustomCell));
            }
            else
            {
                listView.ItemTemplate = new DataTemplate(typeof(CustomCellAR));
            }
            List<ReceiptResponse> lst_Map = new ConvertResponse().ReceiptView(Response);
            listView.ItemsSource = lst_Map;
            // The list is given a fixed 40 units per row, so 5 receipts request a height of 200.
            listView.HeightRequest = 40 * lst_Map.Count;

        }
        void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Logout runs only when the Yes button is chosen. Choosing No leaves the page as
                // it is.
                var answer = await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage, new txtClass(AccountInfo[4]).bodyMessage, new txtClass(AccountInfo[4]).YesLabel, new txtClass(AccountInfo[4]).NoLabel);
                if (answer)
                {
                    var logout = new ConvertResponse();
                    logout.getLogout(Convert.ToInt32(AccountInfo[4]));
                }
            });
        }
        public async void PreInquiry_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This checks the sixth character (index 5) of AccountInfo[7]. If it is not '1',
                // nothing happens, and any exception, such as a shorter string, is swallowed.
                if (AccountInfo[7][5].Equals('1'))
                {
                    var secondInputParameters = new SecondInputParameters(AccountInfo);
                    await Navigation.PushModalAsync(secondInputParameters);
                }
            }
            catch (Exception) { }
        }
        void BackToMainMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Setting MainPage to a new NavigationPage drops the current navigation and modal
                // stacks instead of popping back through them.
                var mainMenuPage = new MainMenuPage(AccountInfo, true);
                NavigationPage.SetHasNavigationBar(mainMenuPage, false);
                Application.Current.MainPage = new NavigationPage(mainMenuPage);
            }
            catch (Exception) { }
        }
        async void CansalButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button shrinks to 0.6 and grows back, 400 ms each, before the modal pop. Any
                // failure, such as an empty modal stack, is ignored.
                await backbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
                await backbtn.ScaleTo(1, 400, Easing.CubicOut);
                await Navigation.PopModalAsync();
            }
            catch (Exception) { }
        }
    }
}
