// Stand-in for FFImageLoading (.Forms, .Transformations, .Work), SignaturePad.Forms and ZXing.Net.Mobile.Forms: views the pages place, fed by the device stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeviceStandIn;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace FFImageLoading.Work
{
    public interface ITransformation { }
}

namespace FFImageLoading.Transformations
{
    public class GrayscaleTransformation : FFImageLoading.Work.ITransformation { }

    public class CircleTransformation : FFImageLoading.Work.ITransformation { }
}

namespace FFImageLoading.Forms
{
    // Properties are kept; nothing is drawn
    public class CachedImage : View
    {
        public ImageSource Source { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public List<FFImageLoading.Work.ITransformation> Transformations { get; set; } = new List<FFImageLoading.Work.ITransformation>();
    }
}

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png }

    public class SignaturePadView : View
    {
        public Color CaptionTextColor { get; set; }
        public Color ClearTextColor { get; set; }
        public Color PromptTextColor { get; set; }
        public Color SignatureLineColor { get; set; }

        // Strokes drawn by the device, in view points
        public List<PointF[]> Strokes { get; } = new List<PointF[]>();
        public bool IsBlank { get { return Strokes.Count == 0; } }
        public void AddStroke(params PointF[] points) { Strokes.Add(points); }

        // A PNG of the strokes, cropped to them; null when blank
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, float scale = 1f, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);
            const int pad = 4;
            var all = Strokes.SelectMany(s => s).ToList();
            float left = all.Min(p => p.X) - pad, top = all.Min(p => p.Y) - pad;
            float right = all.Max(p => p.X) + pad, bottom = all.Max(p => p.Y) + pad;
            int w = Math.Max(1, (int)((right - left) * scale)), h = Math.Max(1, (int)((bottom - top) * scale));
            var rgb = new byte[w * h * 3];
            for (int i = 0; i < w * h; i++)
                Put(rgb, i, fillColor, Color.White);
            foreach (var stroke in Strokes)
                for (int i = 0; i < stroke.Length; i++)
                {
                    var a = stroke[i];
                    var b = stroke[Math.Min(i + 1, stroke.Length - 1)];
                    int steps = (int)Math.Max(1, Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)) * scale);
                    for (int s = 0; s <= steps; s++)
                    {
                        int x = (int)(((a.X + (b.X - a.X) * s / steps) - left) * scale), y = (int)(((a.Y + (b.Y - a.Y) * s / steps) - top) * scale);
                        for (int dy = -1; dy <= 1; dy++)
                            for (int dx = -1; dx <= 1; dx++)
                                if (x + dx >= 0 && x + dx < w && y + dy >= 0 && y + dy < h)
                                    Put(rgb, (y + dy) * w + x + dx, strokeColor, Color.Black);
                    }
                }
            return Task.FromResult<Stream>(new MemoryStream(Png.Encode(w, h, rgb)));
        }

        static void Put(byte[] rgb, int pixel, Color c, Color fallback)
        {
            if (c.A < 0)
                c = fallback;
            rgb[pixel * 3] = (byte)(c.R * 255);
            rgb[pixel * 3 + 1] = (byte)(c.G * 255);
            rgb[pixel * 3 + 2] = (byte)(c.B * 255);
        }
    }
}

namespace ZXing
{
    public class Result
    {
        public Result(string text) { Text = text; }
        public string Text { get; private set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(ZXing.Result result);

    public class ZXingScannerView : View
    {
        public bool IsScanning { get; set; }
        public event ScanResultDelegate OnScanResult;

        // The camera reads a code: raised only while scanning
        public void SendScanResult(string text)
        {
            if (IsScanning && OnScanResult != null)
                OnScanResult(new ZXing.Result(text));
        }
    }
}
