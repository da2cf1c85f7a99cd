using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace IMPClient_V1._0.ViewModel
{
    /*
     * the picture from the camera or the gallery as Base64 ("" when there is none)
     * */
    public class MediaClass
    {
        public async Task<string> TakePhoto()
        {
            // The plugin must be initialized before any take or pick call.
            await CrossMedia.Current.Initialize();
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
            return ToBase64(file);
        }

        public async Task<string> Browse_Photo()
        {
            await CrossMedia.Current.Initialize();
            MediaFile file = await CrossMedia.Current.PickPhotoAsync();
            return ToBase64(file);
        }

        private string ToBase64(MediaFile file)
        {
            // The file is null when the user cancels, so the caller gets "".
            if (file == null)
                return "";
            using (Stream stream = file.GetStream())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                // The whole picture is held in memory, and Base64 adds a third: 3 MB becomes 4 MB
                // of text.
                return Convert.ToBase64String(memory.ToArray());
            }
        }
    }
}
