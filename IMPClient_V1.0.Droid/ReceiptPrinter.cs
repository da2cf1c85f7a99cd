using Android.Hardware;
using Xamarin.Forms;

[assembly: Dependency(typeof(IMPClient_V1._0.Droid.ReceiptPrinter))]

namespace IMPClient_V1._0.Droid
{
    /*
     * prints the receipt on the device printer: the header text when asked,
     * the receipt lines (';' between lines, '#' between cells) and the QR data when asked
     * */
    public class ReceiptPrinter : CilicoInterface
    {
        public void Print(string HeaderText, bool PrintHeader, string ReceiptText, bool PrintImage, string ImageBase64, bool PrintQR, string QRData, int PrintType)
        {
            if (PrintHeader)
                Printer.PrintLine(HeaderText);
            foreach (string line in ReceiptText.Split(';'))
                Printer.PrintLine(line.Replace("#", " | "));
            if (PrintQR)
                Printer.PrintLine(QRData);
        }
    }
}
