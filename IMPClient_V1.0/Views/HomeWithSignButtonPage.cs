using IMPClient_V1._0.Views.Login;
using Xamarin.Forms;

namespace IMPClient_V1._0.Views
{
    // The home menu of HomePageWithSignIn with a sign-in button in place of its form
    public class HomeWithSignButtonPage : HomePageWithSignIn
    {
        public HomeWithSignButtonPage(int langId, bool isloaded) : base(langId)
        {
            StackLayout signIn = (StackLayout)FindByName("SignInStack");
            Label langLabel = (Label)FindByName("LangLabel");
            // LangLabel names the other language: "English" while the page is Arabic
            langLabel.Text = langId == 1 ? "عربي" : "English";
            Button signButton = new Button { Text = langId == 1 ? "Login" : "تسجيل الدخول" };
            signButton.Style = (Style)Application.Current.Resources["newbuttonStyle"];
            signButton.Clicked += async (s, e) =>
            {
                // The language is read at tap time: a label of "English" means the page is Arabic,
                // so LoginPage gets 2, otherwise 1.
                await Navigation.PushModalAsync(new LoginPage(langLabel.Text.Equals("English") ? 2 : 1));
            };
            // Clearing first makes the button the stack's only child.
            signIn.Children.Clear();
            signIn.Children.Add(signButton);
        }
    }
}
