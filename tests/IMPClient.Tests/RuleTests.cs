// The rules underneath the pages: the protocol parsers, credentials and encryption, the request bodies,
// the server's refusals, the client's time-out answers, the before-login data and the table columns.
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IMPClient.Config;
using IMPClient.RestClinet;
using IMPClient.ViewModel;
using IMPClient_V1._0;
using IMPClient_V1._0.ViewModel;
using IMPClient_V1._0.Views.Login;
using Xamarin.Forms;
using Xunit;

namespace IMPClient.Tests
{
    /// <summary>
    /// These tests mostly call the client and the parser directly, without pages. Only the last
    /// test drives the UI.
    /// </summary>
    public class RuleTests : AppTest
    {
        /// <summary>
        /// A single parser serves every test. Note that BanckStatmentResponse also sets
        /// App.TableColumeNo.
        /// </summary>
        static readonly ConvertResponse Parse = new ConvertResponse();

        /// <summary>
        /// A fresh client is made for each call and pointed at the configured urlMode.
        /// </summary>
        static RestClient_API Client()
        {
            var client = new RestClient_API();
            client.setUrl(new ConfigClass().GetKey("urlMode"));
            return client;
        }

        /// <summary>
        /// This is the same key rule the login uses: "#" in EncryptKey becomes the user name.
        /// </summary>
        static string Encrypted(string user, string password)
        {
            return Crypto.Encrypt(password, new ConfigClass().GetKey("EncryptKey").Replace("#", user));
        }

        // AccountInfo as LoginPage and the menus fill it: [0] user, [1] password as sent, [2] server key,
        // [3] CustomerID, [4] LangID, [5] service, [6] account
        static string[] Ahmad(string service, string account, string lang = "1")
        {
            // Slots past [6] stay null.
            var info = new string[15];
            info[0] = "ahmad"; info[1] = Encrypted("ahmad", "1234"); info[2] = "1"; info[3] = "1001";
            info[4] = lang; info[5] = service; info[6] = account;
            return info;
        }

        static async Task<string> Post(string[] info, string parameters, string page)
        {
            // The parameters may be null or not valid JSON. Both cases are sent, as the tests
            // below show.
            return await Client().PostAsync(new CustomJsonClass().GetJsonReguset(info, parameters), page);
        }

        [Fact]
        public async Task ListParsersReadTheServersRecordsAndSkipTheExtraSections()
        {
            var creds = Parse.getCredintials(Ahmad("0113", ""));
            // The answer's [1] holds the records followed by "$"-separated flags. Splitting on
            // commas would break a record containing a comma.
            var answer = (await Client().GetServiceProfile(1, 1, "", "", "0113", "ahmad", creds)).Split(',');
            Assert.EndsWith("$0$0$1", answer[1]);                                        // QR, FP, Photo flags after the records
            var inputs = Parse.GetServicesParametersInput(answer[1]);
            Assert.Equal(new[] { "Amount", "ChequeDate", "Bank" }, inputs.Select(p => p.ParameterKeyName));
            Assert.Empty(inputs[0].ParameterValues);
            var bank = inputs[2];
            Assert.Equal(new[] { "1", "2", "City Bank", "بنك آخر", "Bank", "Cheque amount" },
                new[] { bank.ParameterValues[0].value, bank.ParameterValues[1].value, bank.ParameterValues[0].EnglishLabel, bank.ParameterValues[1].ArabicLabel, bank.EngilshLabel, inputs[0].HeaderEnglishLabel });

            var side = Parse.GetSideMenuData((await Client().GetAdditionalData("ahmad", "1234", "1")).Split(',')[1]);
            Assert.Equal(12, side.Count);                                                // "$-1%-1#<user image>" is not a record
            // "-" stands where a record has no icon path.
            Assert.Equal(new[] { "01", "0101", "water.png", "-" }, new[] { side[0].MenuID, side[0].ServieID, side[0].IconIamge, side[0].IconPath });
            var transfer = side.Single(s => s.ServieID == "0105");
            Assert.Equal(new[] { "03", "-1", "Images/transfer.png" }, new[] { transfer.MenuID, transfer.IconIamge, transfer.IconPath });

            var noMeters = (await Client().GetServiceAccounts(1, "0101", creds)).Split(',');  // "00," : an empty list
            Assert.Equal("00", noMeters[0]);
            Assert.Empty(Parse.GetServicesAcountItem(noMeters[1]));
            // An empty input gives an empty list rather than an exception.
            Assert.Empty(Parse.GetMenuItem(""));
            Assert.Empty(Parse.ReceiptView(""));
        }

        [Fact]
        public void ReceiptParsersReadLinesImagesIconsAndRates()
        {
            // Lines split on ";", and everything after the first "$" is trailer. Only the "Image:"
            // line keeps the text after its "#" as ImageBase64. The other lines get "".
            var lines = Parse.ReceiptView("Transaction No: 5001;Image:Signature#AAA=#BBB=;Amount: 1.000 JOD$-$-$-$-$0$0$1$1$0$0$$1$0$0");
            Assert.Equal(new[] { "Transaction No: 5001", "Image:Signature", "Amount: 1.000 JOD" }, lines.Select(l => l.Responce));
            Assert.Equal(new[] { "", "AAA=#BBB=", "" }, lines.Select(l => l.ImageBase64));

            // In these lines "#" separates the text from its icon file name.
            var icons = Parse.ReceiptViewWithImage("Current 10011: 1250.000 JOD#account.png;Nothing to show#info.png$-$-$-$-$2");
            Assert.Equal(new[] { "Current 10011: 1250.000 JOD", "Nothing to show" }, icons.Select(l => l.Responce));
            Assert.Equal(new[] { "account.png", "info.png" }, icons.Select(l => l.IconIamge));

            // Each rate is the currency, then three values split on "#". The "$x" trailer is
            // ignored.
            var rates = Parse.ExchangeRate("USD#0.709#0.708#0.710;EUR#0.770#0.769#0.771$x");
            Assert.Equal(new[] { "USD", "0.709", "0.708", "0.710" }, new[] { rates[0].CurrencyEN, rates[0].CurrencyValue1, rates[0].CurrencyValue2, rates[0].CurrencyValue3 });
            Assert.Equal(new[] { "EUR", "0.771" }, new[] { rates[1].CurrencyEN, rates[1].CurrencyValue3 });
        }

        [Fact]
        public void StatementTablesDrawTheirColumnsSharingTheScreenByTheirWeights()
        {
            // The header row counts as a row. Its five names set TableColumeNo to 5, and the
            // unused col6 stays "".
            var rows = Parse.BanckStatmentResponse("No#Date#Description#Amount#Balance;4901#2024-04-28#Salary#900.000#1250.000$-$-$-$-$1$0$1$0$1$1$12322$1$0$0");
            Assert.Equal(5, App.TableColumeNo);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "4901", "Salary", "1250.000", "" }, new[] { rows[1].col1, rows[1].col3, rows[1].col5, rows[1].col6 });

            // The weights 1+2+3+2+2 add up to 10. Each column gets weight/10 of 360, giving 36,
            // 72, 108, 72, 72, which sum to exactly 360.
            var widths = "12322".Select(w => App.GetColumeRate(w - '0', 10)).ToList();   // weights of 10 on a 360 wide screen
            Assert.Equal(new[] { 36.0, 72, 108, 72, 72 }, widths);
            Assert.Equal(App.ScreenWidth, widths.Sum());
        }

        [Fact]
        public async Task TheEncryptedPasswordAgreesWithTheServerAndTheCredentialsOpenItsPages()
        {
            var password = Encrypted("ahmad", "1234");
            Assert.Equal(ImpServer.Program.Encrypt("1234", "Imp@ahmad2017"), password);
            Assert.Matches("^[0-9a-f]{32}$", password);                                // lower-case hex, safe in a URL
            // The language argument also carries "&PasswordEncrypted=1" into the query. In the
            // answer, [0] "0" means success and [36] is the CustomerID.
            var login = (await Client().userLogin("ahmad", password, "1.0", "1&PasswordEncrypted=1")).Split(',');
            Assert.Equal(new[] { "0", "1001" }, new[] { login[0], login[36] });

            var info = Ahmad("0103", "");
            // The credentials begin with "&" so they can be appended directly to a query.
            Assert.Equal("&Username=ahmad&Password=" + password + "&CustomerID=1001", Parse.getCredintials(info));
            Assert.StartsWith("00,M5501#Home meter", await Client().GetServiceAccounts(1, "0103", Parse.getCredintials(info)));
            info[1] = Encrypted("ahmad", "9999");
            // A refusal comes back as "-1," followed by the server's message.
            Assert.Equal("-1,Wrong user name or password", await Client().GetServiceAccounts(1, "0103", Parse.getCredintials(info)));
        }

        [Fact]
        public async Task RequestBodiesCarryTheTypedParametersOrTheBareInquiry()
        {
            var info = Ahmad("0104", "10011");
            var typed = new CustomJsonClass().GetJsonReguset(info, "{\"Ref\":\"F302\"}");
            // An empty parameter string is replaced by the bare inquiry {"Inq":"1"}. The other
            // fields are the same in both bodies.
            var bare = new CustomJsonClass().GetJsonReguset(info, "");
            foreach (var body in new[] { typed, bare })
            {
                var p = JsonDocument.Parse(body).RootElement.GetProperty("Parameters")[0];
                Assert.Equal(new[] { "0104", "ahmad", "1001", "10011", "1" },
                    new[] { "ServiceID", "Username", "CustomerID", "AccountID", "LangID" }.Select(k => p.GetProperty(k).GetString()));
            }
            Assert.Contains("\"ServiceParameters\":[{\"Inq\":\"1\"}]", bare);

            var one = await Post(info, "{\"Ref\":\"F302\"}", "Inquiry.aspx/Inquiry");
            Assert.StartsWith("{\"d\":\"00,", one);
            Assert.Contains("Bill No: F302", one);
            Assert.Contains("Bill No: F301", await Post(info, null, "Inquiry.aspx/Inquiry"));   // no parameters: the customer's first bill
            Assert.Equal("{\"d\":\"-1,The request is not valid\"}", await Post(info, "{", "Inquiry.aspx/Inquiry"));   // a body that is not JSON is refused
        }

        [Theory]
        [InlineData("1", "Network timeout occurred")]
        [InlineData("2", "انتهاء مهلة الاتصال بالشبكة")]
        public async Task AServerThatDoesNotAnswerGivesTheTimeOutMessageInTheClientsLanguage(string lang, string message)
        {
            StopServer();
            App.SystemLang = lang;
            var client = Client();
            // "-2," marks a time-out, with the message in App.SystemLang.
            Assert.Equal("-2," + message, await client.Connect("ahmad"));
            Assert.Equal("-2," + message, await client.userLogin("ahmad", "1234", "1.0", lang));
            Assert.Equal("-2,Network timeout occurred,انتهاء مهلة الاتصال بالشبكة", await client.GetMainMenu(int.Parse(lang)));   // both, for the home page's language switch
            Assert.Equal("-2," + message, await client.PostAsync(new CustomJsonClass().GetJsonReguset(Ahmad("0101", "10011"), null), "Payment.aspx/Payment"));
        }

        [Theory]
        [InlineData("1", "-1", "-1", "-1", "resource IMPClient_V1._0.Images.LoginBackground.png")]
        [InlineData("0", "Images/logo.png", "Images/bg.png", "http://127.0.0.1:5080/Images/logo.png", "http://127.0.0.1:5080/Images/bg.png")]
        public void BeforeLoginDataSetsTheHeaderIconAndTheLoginPagesLinksAndBackground(string flag, string icon, string background, string headerShown, string backgroundShown)
        {
            // One flag drives all three config keys and all three login-page stacks. An icon or
            // background of "-1" falls back to the built-in resource. Relative paths are prefixed
            // with the server's address.
            Server.ForgatePassword = Server.SaveUserName = Server.RegisterNewUser = flag;
            Server.HeaderIcon = icon; Server.LoginBackground = background;
            Start();
            Assert.Equal(headerShown, App.HeaderIcon);
            // AdditionalBoferLogin starts with "icon#background", then "$ForgatePassword#" and the
            // flag.
            Assert.StartsWith(icon + "#" + background + "$ForgatePassword#" + flag, App.AdditionalBoferLogin);
            foreach (var key in new[] { "EnableForgatePassword", "EnableSaveUserName", "EnableRegisterNewUser" })
                Assert.Equal(flag, new ConfigClass().GetKey(key));

            Choose("تسجيل الدخول");
            Assert.IsType<LoginPage>(Top);
            foreach (var stack in new[] { "SaveNameStack", "ForgatePasswordStack", "NewUserStack" })
                Assert.Equal(flag == "1", Find<StackLayout>(stack).IsVisible);
            Assert.Equal(backgroundShown, Find<Image>("LoginBg").Source.ToString());
        }
    }
}
