using System;

using IMPClient_V1._0;

namespace IMPClient.ViewModel
{
   public class SessionClass
    {
        /*
         * this Funcation for calculte the Current time in minits
         * 
         * */
        public int getTime()
        {
            // Minutes since year 1, about a billion now, which still fits in an int.
            return (int)(System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMinute);
        }
        /*
         * this funcation will check if the GAP in minites is more than the session time
         * 
         * */
        public bool SesstionCheck()
        {

            // True means expired, and the timestamp is not touched. Otherwise each check restarts
            // the clock: with time 5 and last use 100, minute 105 passes and minute 106 expires.
            if (getTime() - App.SesstionNow > App.SesstionTime)
                return true;
            else
            {
                App.SesstionNow = new SessionClass().getTime();
                return false;
            }



        }
    }
}
