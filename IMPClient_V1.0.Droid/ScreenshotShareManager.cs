using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Url = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(IMPClient_V1._0.Droid.ScreenshotShareManager))]

namespace IMPClient_V1._0.Droid
{
    public class ScreenshotShareManager : MainActivity , IScreenshotShareManager
    {
        public static Android.App.Activity Activity { get; set; }

        [Obsolete]
        public async Task<byte[]> CaptureAsync()
        {
            if (Activity == null)
            {
                throw new Exception(
                    "You have to set ScreenshotManager.Activity " +
                    "in your Android project");
            }

            var view = Activity.Window.DecorView;
            view.DrawingCacheEnabled = true;
            var bitmap = view.GetDrawingCache(true);
            byte[] bitmapData;

            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                bitmapData = stream.ToArray();
            }

            var filepath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            var appName = Activity.ApplicationInfo.LoadLabel(Activity.PackageManager);
            filepath = filepath + @"/" + appName;

            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
            }

            string absPath = filepath + "/" + appName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            File.WriteAllBytes(absPath, bitmapData);

            new Thread(() =>
            {
                RunOnUiThread(() =>
                {
                    Context context = global::Android.App.Application.Context;

                    var intent = new Intent(Intent.ActionSend);
                    intent.PutExtra(Intent.ExtraText, appName);

                    intent.SetType("image/*");


                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    intent.PutExtra(Intent.ExtraStream, Url.Parse("file://" + absPath));

                    context.StartActivity(Intent.CreateChooser(intent, "Sharing").AddFlags(ActivityFlags.NewTask));
                });
            }).Start();

            return bitmapData;
        }
    }
}
