namespace IMPClient_V1._0
{
    public interface CilicoInterface
    {
        void Print(string headerText, bool printHeader, string receiptText, bool printImage, string imageBase64, bool printQR, string qrData, int printType);
    }
}
