using System;
using System.Collections.Generic;
using IMPClient.Model;
using IMPClient_V1._0;
using IMPClient_V1._0.Model;
using Xamarin.Forms;

/*
 * this class turns the server answers (records ';', fields '#', sections '$') into the models,
 * and holds the session helpers (logout, location, credentials)
 * */
namespace IMPClient.ViewModel
{
    /// <summary>
    /// Turns the server's text answers into model lists and holds the session helpers. Every parser
    /// reads only the text before the first '$'. Each field is taken by a fixed index, so a record
    /// with fewer fields than its layout throws IndexOutOfRangeException.
    /// </summary>
    public class ConvertResponse
    {
        //clear the session and show the home page again
        public void getLogout(int langId)
        {
            // -1 marks the session as expired. getTime() is about a billion minutes, so getTime()
            // minus -1 is larger than any session time and SesstionCheck then returns true.
            App.SesstionNow = -1;
            App.MainMenuResponse = "";
            App.ServicesResponse = "";
            App.AdditionalString = "";
            App.FullName = "";
            App.UserName = "";
            App.Tel = "";
            App.RunTransactionLocation = false;
            App.IsPasswordExpared = false;
            App.backButton = false;
            App.QrData = "";
            App.Base64 = "";

            // The home menu replaces the whole page stack, so Back cannot return to the signed-in
            // pages.
            Application.Current.MainPage = App.HomeMenuPage(langId);
        }

        //ask the user to turn the GPS on when it is off
        public void getLocation()
        {
            IGPS gps = DependencyService.Get<IGPS>();
            // EnableGPS is only asked for when the GPS is off. A GPS that is already on is left
            // alone.
            if (!gps.CheckGPS())
                gps.EnableGPS();
        }

        //AccountInfo: [0] user name, [1] password as sent at login, [3] CustomerID
        public string getCredintials(string[] accountInfo)
        {
            // The user name and password are escaped so characters like '&' cannot split the
            // query, e.g. "a&b" becomes "a%26b". Slot [2] is not sent.
            return "&Username=" + Uri.EscapeDataString(accountInfo[0]) + "&Password=" + Uri.EscapeDataString(accountInfo[1]) + "&CustomerID=" + accountInfo[3];
        }

        //records of the first section, each split into its fields
        private List<string[]> Records(string response)
        {
            List<string[]> records = new List<string[]>();
            foreach (string record in response.Split('$')[0].Split(';'))
            {
                if (!string.IsNullOrEmpty(record))
                    records.Add(record.Split('#'));
            }
            return records;
        }

        /// <summary>
        /// Returns "" for a trailing field the record does not have, so short rows still fill every
        /// column.
        /// </summary>
        private string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index] : "";
        }

        //ID#LabelNameAR#LabelNameEN#imageIcon#imageIconURL#key#key1#key2#URL
        public List<menuItem> GetMenuItem(string response)
        {
            List<menuItem> list = new List<menuItem>();
            foreach (string[] f in Records(response))
            {
                // Needs all 9 fields. int.Parse throws FormatException when the ID is not a whole
                // number.
                list.Add(new menuItem { ID = int.Parse(f[0]), LabelNameAR = f[1], LabelNameEN = f[2], imageIcon = f[3], imageIconURL = f[4], key = f[5], key1 = f[6], key2 = f[7], URL = f[8] });
            }
            return list;
        }

        //key#key2#LabelNameAR#LabelNameEN#imageIcon#imageIconURL
        public List<SubMenuItem> GetSubMenuItem(string response)
        {
            List<SubMenuItem> list = new List<SubMenuItem>();
            foreach (string[] f in Records(response))
            {
                list.Add(new SubMenuItem { key = f[0], key2 = f[1], LabelNameAR = f[2], LabelNameEN = f[3], imageIcon = f[4], imageIconURL = f[5] });
            }
            return list;
        }

        //key#key2#screenkey#perantkey#LabelNameAR#LabelNameEN#imageIcon#imageIconURL
        public List<SubMenuItemData> GetSubMenuItemData(string response)
        {
            List<SubMenuItemData> list = new List<SubMenuItemData>();
            foreach (string[] f in Records(response))
            {
                list.Add(new SubMenuItemData { key = f[0], key2 = f[1], screenkey = f[2], perantkey = f[3], LabelNameAR = f[4], LabelNameEN = f[5], imageIcon = f[6], imageIconURL = f[7] });
            }
            return list;
        }

        //MenuID#ServiceID#IconImage#IconPath
        public List<SideMenuModel> GetSideMenuData(string response)
        {
            List<SideMenuModel> list = new List<SideMenuModel>();
            foreach (string[] f in Records(response))
            {
                list.Add(new SideMenuModel { MenuID = f[0], ServieID = f[1], IconIamge = f[2], IconPath = f[3] });
            }
            return list;
        }

        //FormId#ParameterID#ParametertypeID#ArabicLabel#EngilshLabel#ParameterKeyName#HeaderArabicLabel#HeaderEnglishLabel#values
        //values: value*ArabicLabel*EnglishLabel joined by '|'
        public List<ServicesParametersInput> GetServicesParametersInput(string response)
        {
            List<ServicesParametersInput> list = new List<ServicesParametersInput>();
            foreach (string[] f in Records(response))
            {
                List<paramterValue> values = new List<paramterValue>();
                // Empty entries are skipped, so an empty field 8 or a trailing '|' gives no value.
                // "1*A*B|2*C*D" gives two values, and each entry needs all three '*' parts.
                foreach (string value in f[8].Split('|'))
                {
                    if (string.IsNullOrEmpty(value))
                        continue;
                    string[] v = value.Split('*');
                    values.Add(new paramterValue { value = v[0], ArabicLabel = v[1], EnglishLabel = v[2] });
                }
                list.Add(new ServicesParametersInput
                {
                    FormId = f[0],
                    ParameterID = f[1],
                    ParametertypeID = f[2],
                    ArabicLabel = f[3],
                    EngilshLabel = f[4],
                    ParameterKeyName = f[5],
                    HeaderArabicLabel = f[6],
                    HeaderEnglishLabel = f[7],
                    ParameterValues = values
                });
            }
            return list;
        }

        //acountId#LabelNameEN#LabelNameAR#imageIcon
        public List<AcountItem> GetAcountItem(string response)
        {
            List<AcountItem> list = new List<AcountItem>();
            foreach (string[] f in Records(response))
            {
                list.Add(new AcountItem { acountId = f[0], LabelNameEN = f[1], LabelNameAR = f[2], imageIcon = f[3] });
            }
            return list;
        }

        //MetarNo#LabelNameEN#LabelNameAR#imageIcon
        public List<ServicesAccountItems> GetServicesAcountItem(string response)
        {
            List<ServicesAccountItems> list = new List<ServicesAccountItems>();
            foreach (string[] f in Records(response))
            {
                list.Add(new ServicesAccountItems { MetarNo = f[0], LabelNameEN = f[1], LabelNameAR = f[2], imageIcon = f[3] });
            }
            return list;
        }

        //receipt lines; a line Image:<label>#<b64>#<b64> carries images
        public List<ReceiptResponse> ReceiptView(string response)
        {
            List<ReceiptResponse> list = new List<ReceiptResponse>();
            foreach (string line in response.Split('$')[0].Split(';'))
            {
                if (string.IsNullOrEmpty(line))
                    continue;
                int i = line.IndexOf('#');
                if (line.StartsWith("Image:") && i > 0)
                {
                    // Splits at the first '#' only. "Image:Sign#AAA#BBB" gives Responce
                    // "Image:Sign" and ImageBase64 "AAA#BBB", and the prefix stays in Responce.
                    list.Add(new ReceiptResponse { Responce = line.Substring(0, i), ImageBase64 = line.Substring(i + 1) });
                }
                else
                {
                    list.Add(new ReceiptResponse { Responce = line, ImageBase64 = "" });
                }
            }
            return list;
        }

        //records text#icon
        public List<ReceiptResponse> ReceiptViewWithImage(string response)
        {
            List<ReceiptResponse> list = new List<ReceiptResponse>();
            foreach (string[] f in Records(response))
            {
                list.Add(new ReceiptResponse { Responce = f[0], IconIamge = f[1] });
            }
            return list;
        }

        //statement table: rows ';', cells '#', the first row the heading
        public List<table4Col> BanckStatmentResponse(string response)
        {
            List<table4Col> list = new List<table4Col>();
            List<string[]> rows = Records(response);
            // The column count comes from the heading row. An answer with no rows throws here.
            App.TableColumeNo = rows[0].Length;
            foreach (string[] f in rows)
            {
                // Every row needs at least 4 cells. Columns 5 and 6 become "" when absent.
                list.Add(new table4Col { col1 = f[0], col2 = f[1], col3 = f[2], col4 = f[3], col5 = Field(f, 4), col6 = Field(f, 5) });
            }
            return list;
        }

        //CurrencyEN#Value1#Value2#Value3
        public List<ExchangeRateModel> ExchangeRate(string response)
        {
            List<ExchangeRateModel> list = new List<ExchangeRateModel>();
            foreach (string[] f in Records(response))
            {
                list.Add(new ExchangeRateModel { CurrencyEN = f[0], CurrencyValue1 = f[1], CurrencyValue2 = f[2], CurrencyValue3 = f[3] });
            }
            return list;
        }
    }
}
