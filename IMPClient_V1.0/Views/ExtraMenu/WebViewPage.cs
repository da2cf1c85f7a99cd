using IMPClient.Config;
using IMPClient.ViewModel;
using System;
using Xamarin.Forms;

namespace IMPClient_V1._0.Views.ExtraMenu
{
    public class WebViewPage : ContentPage
    {
        Label LoadingLabel;
        WebView webView;

        public WebViewPage(string url, string langId)
        {
            LoadingLabel = new Label
            {
                Text = langId.Equals("1") ? "Loading..." : "جاري التحميل ...",
                HorizontalOptions = LayoutOptions.Center
            };
            webView = new WebView { VerticalOptions = LayoutOptions.FillAndExpand };
            // The label is hidden on the first Navigated whatever its result, and it stays hidden
            // for later navigations.
            webView.Navigated += (s, e) => { LoadingLabel.IsVisible = false; };
            webView.Source = url;

            Button backButton = new Button { Text = new txtClass(langId).backlabel };
            backButton.BackgroundColor = Color.FromHex(new ConfigClass().GetKey("color"));
            backButton.TextColor = Color.FromHex(new ConfigClass().GetKey("bottomBarTextColor"));
            backButton.Clicked += Back_Clicked;

            StackLayout stack = new StackLayout();
            stack.Children.Add(LoadingLabel);
            stack.Children.Add(webView);
            stack.Children.Add(backButton);
            Content = stack;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            // PopModalAsync throws when this page is not on the modal stack. The catch keeps the
            // tap from ending the app.
            try
            {
                await Navigation.PopModalAsync();
            }
            catch (Exception) { }
        }
    }
}
