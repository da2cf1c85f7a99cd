using System;

using IMPClient_V1._0;

namespace IMPClient.ViewModel
{
   public class SessionClass
    {
        /*
         * this Funcation for calculte the Current minits
         * 
         * */
        public int getTime()
        {
            return System.DateTime.Now.Minute;
        }
        /*
         * this funcation will check if the GAP in minites is more than the session time
         * 
         * */
        public bool SesstionCheck()
        {

            if (((getTime() - (App.SesstionNow)) % 60 + 60) % 60 > App.SesstionTime)
                return true;
            else
            {
                App.SesstionNow = new SessionClass().getTime();
                return false;
            }



        }
    }
}
