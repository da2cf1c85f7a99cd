using Android.Content;
using Android.Locations;
using Android.Provider;
using Xamarin.Forms;

[assembly: Dependency(typeof(GetLocation.Droid.CheckEnableGPS))]

namespace GetLocation.Droid
{
    public class CheckEnableGPS : IMPClient_V1._0.IGPS
    {
        public bool CheckGPS()
        {
            LocationManager lm = Forms.Context.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
            bool gpsEnabled = lm.IsProviderEnabled(LocationManager.GpsProvider);
            if (gpsEnabled)
            {
                return true;
            }
            return false;
        }

        public void EnableGPS()
        {
            LocationManager lm = Forms.Context.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
            bool gpsEnabled = lm.IsProviderEnabled(LocationManager.GpsProvider);
            if (!gpsEnabled)
            {
                var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                Forms.Context.StartActivity(intent);
            }
            
        }
    }


}
