// Stand-in for Xamarin.Forms (value types): Color, Thickness, LayoutOptions, Easing, ImageSource.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Xamarin.Forms
{
    public struct Color
    {
        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Red = new Color(1, 0, 0);
        public static readonly Color Gray = new Color(0.5, 0.5, 0.5);

        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double r, double g, double b, double a) { R = r; G = g; B = b; A = a; }

        public double R { get; private set; }
        public double G { get; private set; }
        public double B { get; private set; }
        public double A { get; private set; }

        // #RGB, #ARGB, #RRGGBB or #AARRGGBB; anything else gives Default
        public static Color FromHex(string hex)
        {
            uint v;
            if (hex == null || !uint.TryParse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return Default;
            switch (hex.TrimStart('#').Length)
            {
                case 3: return new Color((v >> 8) / 15.0, ((v >> 4) & 15) / 15.0, (v & 15) / 15.0);
                case 4: return new Color(((v >> 8) & 15) / 15.0, ((v >> 4) & 15) / 15.0, (v & 15) / 15.0, (v >> 12) / 15.0);
                case 6: return new Color((v >> 16) / 255.0, ((v >> 8) & 255) / 255.0, (v & 255) / 255.0);
                case 8: return new Color(((v >> 16) & 255) / 255.0, ((v >> 8) & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
                default: return Default;
            }
        }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static implicit operator Thickness(double uniform) { return new Thickness(uniform); }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; private set; }
        public bool Expands { get; private set; }
    }

    public class Easing
    {
        public static readonly Easing CubicOut = new Easing();
        public static readonly Easing CubicInOut = new Easing();
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) { return new FileImageSource { File = file }; }
        public static ImageSource FromUri(Uri uri) { return new UriImageSource { Uri = uri }; }
        public static ImageSource FromStream(Func<Stream> stream) { return new StreamImageSource { Stream = stream }; }

        // A resource of the given assembly, or else of the calling one
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
        {
            var assembly = sourceAssembly ?? Assembly.GetCallingAssembly();
            return new StreamImageSource { Stream = () => assembly.GetManifestResourceStream(resource), Name = "resource " + resource };
        }

        public static implicit operator ImageSource(string source)
        {
            Uri uri;
            return Uri.TryCreate(source, UriKind.Absolute, out uri) && uri.Scheme.StartsWith("http") ? FromUri(uri) : FromFile(source);
        }
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() { return File; }
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() { return Uri == null ? null : Uri.ToString(); }
    }

    public class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }
        public string Name { get; set; } = "stream";
        public override string ToString() { return Name; }
    }
}
