/*
 * Shows a caller-supplied URL in a web view, with a bottom bar for going back, returning to the
 * main menu or logging out. The constructor reads the language code from AccountInfo[4] and uses
 * it to pick every label text and alert text. It sets the bottom bar colour from the "color"
 * config key, and it loads the URL only when the device is online. The navigation events show and
 * hide the loading label. The main-menu handler first checks the session, and then it replaces the
 * app's root page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IMPClient.ViewModel;
using IMPClient.Views;
using IMPClient.RestClinet;
using IMPClient.Config;
using FFImageLoading.Forms;
using IMPClient_V1._0.Views.Services;

namespace IMPClient_V1._0.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefautlServicePage : ContentPage
    {
        string[] AccountInfo = new string[15];
        /// <summary>
        /// The passed array replaces the field's initial array. It must have at least five entries,
        /// because index 4 is read right away as the language code, where "1" selects the English
        /// texts.
        /// </summary>
        public DefautlServicePage(string[] AccountInfo,string url)
        {
            this.InitializeComponent();

            this.AccountInfo = AccountInfo;
            var lang = AccountInfo[4];

            backLabel.Text = new txtClass(lang).logout;
            bottomMenu.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            backLabel.Style = (Style)Application.Current.Resources["labelStyle"];

            okLabel.Text = new txtClass(AccountInfo[4]).MainMenu;
            okLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            // When offline, the web view source is never set, so the page stays empty behind the
            // alert. The alert is not awaited because a constructor cannot await.
            if (new RestClient_API().isOnline())
            {
                if (lang.Equals("1"))
         {
                    LoadingLabel.Text = "Loading...";
                }
                else
                {
                    LoadingLabel.Text = "جاري التحميل ...";
                }

                webView.Source = url;
            }
            else
            {
                DisplayAlert(new txtClass(lang).errTitle
                   , "No Internet Connection!"
                   , new txtClass(lang).okBtn);
            }
        }

        private void CansalButton_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This fires at the start of each navigation, including taps on links inside the loaded
        /// page. It shows the label again after the end handler has hidden it.
        /// </summary>
        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            LoadingLabel.IsVisible=true;
            if (AccountInfo[4].Equals("1"))
            {
                LoadingLabel.Text = "Loading...";
            }
            else
            {
                LoadingLabel.Text = "جاري التحميل ...";
            }
           
        }
        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            LoadingLabel.IsVisible = false;
        }
        private async void Back_Clicked(object sender, EventArgs e)
        {
            try
            {
               // Any exception thrown while popping the modal page is caught and ignored, so the
               // tap then does nothing.
               await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
              
            }
        }
        private async void mainmenu_Clicked(object sender, EventArgs e)
        {
               // The shrink and restore animation takes about 800 ms in total before the session
               // check runs.
               await Okbtn.ScaleTo(0.6, 400, Easing.CubicInOut);
               await Okbtn.ScaleTo(1, 400, Easing.CubicOut);
            // When SesstionCheck returns true, the user is only offered a logout and the main menu
            // is not opened. Answering no leaves the user on this page.
            if (new SessionClass().SesstionCheck())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert(new txtClass(AccountInfo[4]).sessionTitle
                    , new txtClass(AccountInfo[4]).sessionbody
                    , new txtClass(AccountInfo[4]).okBtn
                    , new txtClass(AccountInfo[4]).NoLabel);
                    if (answer)
                    {
                        // The language code is parsed as an integer here, so a non-numeric value
                        // would throw inside the lambda.
                        new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                    }
                });
                return;
            }
            // Assigning MainPage replaces the whole navigation stack instead of pushing onto it,
            // so Back cannot return to this page afterwards.
            if (new ConfigClass().GetKey("MainMenuWithMasterDetails").Equals("1"))
            {
                var page = new IMPClient.Views.MainPageCS(AccountInfo, false);
                Xamarin.Forms.Application.Current.MainPage = page;
            }
            else
            {
                var page = new MainMenuPage(AccountInfo, false);
                // This hides the bar of the NavigationPage wrapper created on the next line.
                NavigationPage.SetHasNavigationBar(page, false);
                Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(page);
            }


        }

        /// <summary>
        /// This asks for confirmation with yes and no labels, and logs out only when the user picks
        /// yes.
        /// </summary>
        void Logout_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert(new txtClass(AccountInfo[4]).titleMessage
                , new txtClass(AccountInfo[4]).bodyMessage
                , new txtClass(AccountInfo[4]).YesLabel
                , new txtClass(AccountInfo[4]).NoLabel);
                if (answer)
                {
                    new ConvertResponse().getLogout(Convert.ToInt32(AccountInfo[4]));
                }
            });
          
        }
    }
}
