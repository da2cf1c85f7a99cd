using IMPClient_V1._0;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace IMPClient.Views.Authentication
{
    public class CustomScanPage : ContentPage
    {
        ZXingScannerView zxing;
        string[] AccountInfo;

        public CustomScanPage(string[] accountInfo)
        {
            AccountInfo = accountInfo;
            zxing = new ZXingScannerView { IsScanning = true };
            zxing.OnScanResult += (result) =>
            {
                // Scanning is stopped first so that more results cannot queue further pops of the
                // same page.
                zxing.IsScanning = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // QrData is set before the pop, so the page below can read it as soon as it
                    // shows again.
                    App.QrData = result.Text;
                    await Navigation.PopModalAsync();
                });
            };
            Content = zxing;
        }
    }
}
