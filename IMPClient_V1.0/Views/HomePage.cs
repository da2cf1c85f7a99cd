using Xamarin.Forms;

namespace IMPClient_V1._0.Views
{
    // The home menu of HomePageWithSignIn without its sign-in form
    public class HomePage : HomePageWithSignIn
    {
        /// <summary>
        /// Relies on an element named SignInStack in the base XAML. Without it the cast result is
        /// null and this line throws.
        /// </summary>
        public HomePage(int langId, bool isloaded) : base(langId)
        {
            ((View)FindByName("SignInStack")).IsVisible = false;
        }
    }
}
