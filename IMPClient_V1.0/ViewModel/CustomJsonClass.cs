/*
 * Builds a request JSON string by plain string concatenation: one object inside a "Parameters"
 * array, holding account fields picked from AccountInfo by index, fixed ChannelID, AccountGroup
 * and AccountType values, and a "ServiceParameters" array filled from ServiceParameter or with a
 * default.
 */
using IMPClient_V1._0;


/*
 * this fuNCtion created to creat json  base upon the user Session
 * 
 * */
namespace IMPClient.ViewModel
{
    public class CustomJsonClass
    {
        //create reguset
        public string GetJsonReguset(string[] AccountInfo,string ServiceParameter)
        {
            string Result = "";

            // A null, empty or whitespace-only ServiceParameter falls to the else branch, which
            // sends the default [{"Inq":"1"}].
            if (ServiceParameter != null && !string.IsNullOrEmpty(ServiceParameter) && !string.IsNullOrWhiteSpace(ServiceParameter))
            {
                // ServiceParameter is inserted verbatim between [ and ], so it must already be
                // JSON object text; for example, {"X":"5"} yields "ServiceParameters":[{"X":"5"}].
                // AccountInfo needs at least seven entries, because index 6 is read; indices 1 and
                // 2 are never used.
                Result = "{\"Parameters\":[{\"ServiceID\":\"" + AccountInfo[5] + "\"," +
        "\"Username\":\"" + AccountInfo[0] + "\"," +
                    "\"CustomerID\":\"" + AccountInfo[3] + "\"," +
                    "\"AccountID\":\"" + AccountInfo[6] + "\"," +
                    "\"ChannelID\":\"1\"," +
                    "\"AccountGroup\":\"1\"," +
                    "\"AccountType\":\"0\"," +
                    "\"LangID\":\"" + AccountInfo[4] + "\"," +
                    "\"ServiceParameters\":[" + ServiceParameter + "]}]}";
            }
            else
            {
                Result = "{\"Parameters\":[{\"ServiceID\":\"" + AccountInfo[5] + "\"," +
      "\"Username\":\"" + AccountInfo[0] + "\"," +
                    "\"CustomerID\":\"" + AccountInfo[3] + "\"," +
                    "\"AccountID\":\"" + AccountInfo[6] + "\"," +
                    "\"ChannelID\":\"1\"," +
                    "\"AccountGroup\":\"1\"," +
                    "\"AccountType\":\"0\"," +
                    "\"LangID\":\"" + AccountInfo[4] + "\"," +
                    "\"ServiceParameters\":[{\"Inq\":\"1\"}]}]}";

            }



            return Result;
        }

  

    }
}
