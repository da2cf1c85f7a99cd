namespace IMPClient_V1._0
{
    public interface IGPS
    {
        bool CheckGPS();
        void EnableGPS();
    }
}
