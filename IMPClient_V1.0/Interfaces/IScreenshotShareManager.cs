using System.Threading.Tasks;

namespace IMPClient_V1._0
{
    public interface IScreenshotShareManager
    {
        Task<byte[]> CaptureAsync();
    }
}
