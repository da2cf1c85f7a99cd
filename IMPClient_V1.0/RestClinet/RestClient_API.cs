using IMPClient_V1._0;
using ModernHttpClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IMPClient.RestClinet
{
    public class RestClient_API
    {
        private string MessageNoInternet = "";
        private string MessageTimeOut = "";
        public RestClient_API()
        {

            if (App.SystemLang.Equals("1"))
            {
                MessageNoInternet = "The internet is disconnected on your device!";
                MessageTimeOut = "Network timeout occurred";
            }
            else
            {
                MessageNoInternet = "الرجاء مراجعة اتصال الجهاز بالانترنت";
                MessageTimeOut = "انتهاء مهلة الاتصال بالشبكة";

            }
        }
        public void setUrl(string key)
        {
            Url = new Config.ConfigClass().GetKey(key);

        }




        private HttpClient client = new HttpClient(new NativeMessageHandler());
        private string Url = "";











        public async Task<string> GetMainMenu(int Lang_Id)
        {
            string MessageNoInternet = "";
            string MessageTimeOut = "";

            if (isOnline())
            {
                try
                {
                    string responsex = await client.GetStringAsync(Url + "GetHomeServices.aspx?LangID=" + Lang_Id);
                    return responsex;
                }
                catch (Exception ex)
                {
                    MessageTimeOut = "Network timeout occurred,انتهاء مهلة الاتصال بالشبكة";
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                MessageNoInternet = "The internet is disconnected on your device!,الرجاء مراجعة اتصال الجهاز بالانترنت";
                return "-2," + MessageNoInternet;
            }
        }


        public async Task<string> userLogin(string username, string password, string versionNo, string deviceIMEI, string deviceCELLID)
        {


            if (isOnline())
            {

                try
                {


                    var response = await client.GetStringAsync(Url + "login.aspx?username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password) + "&VersionNo=" + versionNo + "&DeviceIMEI=" + deviceIMEI + "&DeviceCELLID=" + deviceCELLID);



                    return response;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2,No Internet Connection!,لايوجد اتصال بالانترنت!";
            }
        }
        public async Task<string> userLogin(string username, string password, string versionNo, string lang)
        {

            if (isOnline())
            {

                try
                {
                    string responsex = await client.GetStringAsync(Url + "login.aspx?LangID=" + lang + "&username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password) + "&VersionNo=" + versionNo);

                    return responsex;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }

        public async Task<string> Connect(string username)
        {

            if (isOnline())
            {
                try
                {
                    string responsex = await client.GetStringAsync(Url + "connectSP.aspx?username=" + Uri.EscapeDataString(username));

                    return responsex;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }
        public async Task<string> GetAdditionalData(string username, string password, string lang)
        {

            if (isOnline())
            {
                try
                {
                    string u = string.IsNullOrEmpty(username) ? Url + "GetAdditionalData.aspx" :
                        Url + "GetAdditionalData.aspx?Username=" + Uri.EscapeDataString(username) + "&Password=" + Uri.EscapeDataString(password) + "&LangID=" + lang;
                    string responsex = await client.GetStringAsync(u);

                    return responsex;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }
        public async Task<string> GetMenuData(int menutypeid, string MenuID, string username, string password)
        {

            if (isOnline())
            {
                try
                {
                    var CancelationToken = new System.Threading.CancellationTokenSource(15000).Token;
                    var response = await client.GetStringAsync(Url + "GetMenuData.aspx?" + "MenuTypeID=" + menutypeid + "&MenuID=" + MenuID + "&Username=" + Uri.EscapeDataString(username) + "&Password=" + Uri.EscapeDataString(password), CancelationToken);
                    return response;
                }
                catch (Exception ex)
                {
                    return "-2,TimeOut ,timeout";
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }

        public async Task<string> GetServiceData(int menuId, string username, string password)
        {

            if (isOnline())
            {
                try
                {
                    var response = await client.GetStringAsync(Url + "GetServiceDataCached.aspx?MenuID=" + menuId + "&Username=" + Uri.EscapeDataString(username) + "&Password=" + Uri.EscapeDataString(password));
                    return response;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }
        public async Task<string> GetiMPGetAccounts(int langID, int AccountsGroupID, int AccountType, string ServiceID, string ExtraURL)
        {
            if (isOnline())
            {
                try
                {
                    var response = await client.GetStringAsync(Url + "iMPGetAccounts.aspx?LangID=" + langID + "&AccountsGroupID=" + AccountsGroupID + "&AccountType= " + AccountType + "&ServiceID=" + ServiceID + ExtraURL);
                    return response;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }

        }
        public async Task<string> GetServiceAccounts(int langID, string ServiceID, string ExtraUrl)
        {
            if (isOnline())
            {
                try
                {
                    string responsex = await client.GetStringAsync(Url + "GetServiceAccounts.aspx?" + "ServiceID=" + ServiceID + "&LangID=" + langID + ExtraUrl);

                    return responsex;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }

        }

        public async Task<Model.Menus> GetMenusListAsync()
        {
            if (isOnline())
            {
                try
                {
                    var responsex = await client.GetStringAsync(Url + "GetDynamicMenuList.aspx");
                    return JsonConvert.DeserializeObject<Model.Menus>(responsex);
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        public async Task<List<Model.Menus>> PostAsync(string URL)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                List<Model.Menus> menuData = new List<Model.Menus>();

                HttpContent contentPost = new StringContent("");
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await httpClient.PostAsync(Url + URL, contentPost);
                if (response.IsSuccessStatusCode)
                {
                    var resultStr = await response.Content.ReadAsStringAsync();
                    menuData = JsonConvert.DeserializeObject<List<Model.Menus>>(resultStr);
                }
                return menuData;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public async Task<string> GetServiceProfile(int langID, int ParamaterGroupID, string AccountID, string serviceProvider, string ServiceID, string Username, string extraUrl)
        {
            if (isOnline())
            {
                try
                {
                    var url = "getServiceInputParameters.aspx?ServiceID=" + ServiceID + "&ParamaterGroupID=" + ParamaterGroupID + "&AccountID=" + AccountID + "&LangID=" + langID + extraUrl;
                    var response = await client.GetStringAsync(Url + url);
                    return response;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }

        public async Task<string> ChanagePassword(string username, string CustomerOldPassword, string CustomerNewPassword)
        {


            if (isOnline())
            {
                try
                {
                    var response = await client.GetStringAsync(Url + "ChangeCustomerPassword.aspx?UserName=" + Uri.EscapeDataString(username) +
                        "&CustomerOldPassword=" + Uri.EscapeDataString(CustomerOldPassword) + "&CustomerNewPassword=" + Uri.EscapeDataString(CustomerNewPassword));
                    return response;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }
        public async Task<string> ChangeSystemLang(string LangID, string CustomerID, string LanguageID)
        {

            if (isOnline())
            {
                try
                {
                    var response = await client.GetStringAsync(Url + "ChangeSystemLang.aspx?LangID=" + LangID + "&CustomerID=" + CustomerID + "&LanguageID=" + LanguageID);
                    return response;
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }
        public async Task<string> PostAsync(string obj, string URL)
        {

            try
            {
                using HttpClient httpClient = new HttpClient();
                HttpContent contentPost = new StringContent(obj);
                contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await httpClient.PostAsync(Url + URL, contentPost);
                var resultStr = await response.Content.ReadAsStringAsync();

                return resultStr;
            }
            catch (Exception ex)
            {
                return "-2," + MessageTimeOut;
            }
        }

        public async Task<string> GetPdForSendEmail(string pdForSendEmail, string langId,string extraUrl)
        {
            if (isOnline())
            {
                string u = Url + "PDF/PDF_003.aspx?downloadorsend=" + pdForSendEmail+ extraUrl;
                try
                {
                    var response = await client.GetStringAsync(u);

                    string[] responseArray = response.Split(',');
                    if (responseArray[0].Equals("00"))
                    {
                        if (pdForSendEmail == "1")
                        {
                            return "00," + Url + responseArray[1];
                        }
                        else
                        {
                            return "00," + new ViewModel.txtClass(langId).MessagefromPDF;
                        }
                    }
                    else
                    {
                        return "-1," + responseArray[1];

                    }
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }

        public async Task<string> setUserLocation(string extraUrl)
        {
            if (isOnline())
            {
                string u = Url + "SetCustomerLocation.aspx?" + extraUrl;
                try
                {
                    var response = await client.GetStringAsync(u);

                    string[] responseArray = response.Split(',');
                    if (responseArray[0].Equals("00"))
                    {

                        return "Done";

                    }
                    else
                    {
                        return "-1," + responseArray[1];

                    }
                }
                catch (Exception ex)
                {
                    return "-2," + MessageTimeOut;
                }
            }
            else
            {
                return "-2," + MessageNoInternet;
            }
        }


        public bool isOnline()
        {
            return Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
        }
    }
}
