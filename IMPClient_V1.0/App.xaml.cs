using IMPClient.Config;
using IMPClient.RestClinet;
using IMPClient_V1._0.Views;
using Plugin.Geolocator;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IMPClient_V1._0
{
    public partial class App : Application
    {
        public static string SystemLang = "1";
        public static string HeaderIcon = "-1";
        public static string LoginImage = "-1";
        public static int SesstionNow = -1;
        public static int SesstionTime = 10;
        public static string MainMenuResponse = "";
        public static string ServicesResponse = "";
        public static string AdditionalString = "";
        public static string AdditionalBoferLogin = "";
        public static string FullName = "";
        public static string UserName = "";
        public static string Tel = "";
        public static int Screenhight = 640;
        public static int ScreenWidth = 360;
        public static bool RunTransactionLocation = false;
        public static bool IsPasswordExpared = false;
        public static bool backButton = false;
        public static string QrData = "";
        public static string Base64 = "";
        public static int TableColumeNo = 4;

        public App()
        {
            InitializeComponent();

            MainPage = HomeMenuPage(2);
        }

        // The home page that config HomeMenu names (1 HomePage, 2 HomePageWithSignIn, 3 HomeWithSignButtonPage)
        public static NavigationPage HomeMenuPage(int langId)
        {
            Page page;
            string HomeMenuNum = new ConfigClass().GetKey("HomeMenu");
            if (HomeMenuNum.Equals("2"))
                page = new HomePageWithSignIn(langId);
            else if (HomeMenuNum.Equals("3"))
                page = new HomeWithSignButtonPage(langId, false);
            else
                page = new HomePage(langId, false);
            NavigationPage.SetHasNavigationBar(page, false);
            return new NavigationPage(page);
        }

        protected override void OnStart()
        {
            GetAdditionalData();
        }

        // Before login data: <HeaderIcon>#<LoginBackground>$<rec0>;<rec1>;<rec2>;<rec3>
        public static async Task<string> GetAdditionalData()
        {
            try
            {
                RestClient_API client = new RestClient_API();
                client.setUrl(new ConfigClass().GetKey("urlMode"));
                string[] result = (await client.GetAdditionalData("", "", SystemLang)).Split(',');
                if (!result[0].Equals("00"))
                    return "";
                AdditionalBoferLogin = result[1];
                string[] head = result[1].Split('$')[0].Split('#');
                HeaderIcon = head[0].Equals("-1") || head[0].StartsWith("http") ? head[0] : new ConfigClass().GetKey(new ConfigClass().GetKey("urlMode")) + head[0];
                LoginImage = head[1];
                string[] recs = result[1].Split('$')[1].Split(';');
                new ConfigClass("EnableForgatePassword", recs[0].Split('#')[1]);
                new ConfigClass("EnableSaveUserName", recs[1].Split('#')[1]);
                new ConfigClass("EnableRegisterNewUser", recs[2].Split('#')[1]);
                return AdditionalBoferLogin;
            }
            catch (Exception)
            {
                return "";
            }
        }

        // Sends the customer's position every N minutes
        public static void Call(int minutes)
        {
            Device.StartTimer(TimeSpan.FromMinutes(minutes), () =>
            {
                SendLocation();
                return true;
            });
        }

        private static async void SendLocation()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var position = await locator.GetPositionAsync(timeoutMilliseconds: 10000);
                RestClient_API client = new RestClient_API();
                client.setUrl(new ConfigClass().GetKey("urlMode"));
                string data = "UserName=" + UserName + "&FullName=" + FullName + "&longitude=" + position.Longitude +
                    "&latitude=" + position.Latitude + "&Time=" + position.Timestamp +
                    "&Tel=" + Tel + "&LocationFrom=timer&transactionID=0";
                await client.setUserLocation(data);
            }
            catch (Exception) { }
        }

        // Width of a receipt table column: its share (rate of sum) of the screen
        public static double GetColumeRate(int rate, int sum)
        {
            return (double)ScreenWidth * rate / sum;
        }
    }
}
