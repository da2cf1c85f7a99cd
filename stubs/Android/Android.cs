// Stand-in for Mono.Android: the Android types and members the Droid head calls (activities, intents, location, storage, bitmaps), acted out by the device console.
using System;
using System.Collections.Generic;
using System.IO;
using DeviceStandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        Android.Content.PM.ScreenOrientation orientation;

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        internal void Create(Android.OS.Bundle bundle) { OnCreate(bundle); }

        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public void RunOnUiThread(Action action) { Xamarin.Forms.Device.BeginInvokeOnMainThread(action); }

        public Android.Content.PM.ScreenOrientation RequestedOrientation
        {
            get { return orientation; }
            set { orientation = value; Console.WriteLine("ORIENTATION " + value); }
        }
    }

    public static class Application
    {
        // the application's own context, not an activity
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    // Creates activities as Android does and runs the main one
    public static class ActivityLauncher
    {
        public static Activity Current { get; private set; }

        public static void Run(System.Reflection.Assembly app)
        {
            foreach (var type in app.GetTypes())
            {
                var info = (ActivityAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityAttribute));
                if (info != null && info.MainLauncher && typeof(Activity).IsAssignableFrom(type))
                    Start(type);
            }
            Xamarin.Forms.Platform.Android.UiLoop.Run();
        }

        internal static void Start(Type type)
        {
            Xamarin.Forms.Platform.Android.UiLoop.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                Current = activity;
                activity.Create(null);
            });
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public class Context
    {
        public const string LocationService = "location";

        /// <summary>
        /// Only the location service is known here: any other name gives null in this stub, whereas
        /// Android returns the matching system service.
        /// </summary>
        public object GetSystemService(string name) { return name == LocationService ? new Android.Locations.LocationManager() : null; }

        public void StartActivity(Type type) { Android.App.ActivityLauncher.Start(type); }

        // Outward intents are printed: settings screens, the share chooser
        public void StartActivity(Intent intent)
        {
            if (!(this is Android.App.Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            var target = intent.Extras.ContainsKey(Intent.ExtraIntent) ? (Intent)intent.Extras[Intent.ExtraIntent] : intent;
            if (intent.Action.StartsWith("android.settings."))
                Console.WriteLine("SETTINGS " + intent.Action);
            else if (target.Type != null && target.Type.StartsWith("image/") && target.Extras.ContainsKey(Intent.ExtraStream))
                Console.WriteLine("SHARE-IMAGE " + target.Extras[Intent.ExtraStream].ToString().Replace("file://", ""));
            else if (target.Extras.ContainsKey(Intent.ExtraText))
                Console.WriteLine("SHARE " + intent.Extras.GetValueOrDefault(Intent.ExtraTitle) + ": " + target.Extras[Intent.ExtraText]);
            else
                Console.WriteLine("INTENT " + intent.Action);
        }
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action) { Action = action; }

        public string Action { get; private set; }
        public string Type { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.Net.Uri value) { Extras[name] = value; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public ActivityFlags Flags { get; private set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public class PackageManager { }

    public class ApplicationInfo
    {
        /// <summary>
        /// Always gives "IMPClient" in this stub, whereas Android reads the label the app declares.
        /// </summary>
        public string LoadLabel(PackageManager pm) { return "IMPClient"; }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory { get { return new Java.IO.File(Storage.Root); } }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; private set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public override string ToString() { return text; }
    }
}

namespace Android.Locations
{
    // GPS is on when IMP_GPS is set
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider)
        {
            return provider == GpsProvider && !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("IMP_GPS"));
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views
{
    public class Window
    {
        public View DecorView { get; } = new View();
    }

    public class View
    {
        public bool DrawingCacheEnabled { get; set; }
        public Android.Graphics.Bitmap GetDrawingCache(bool autoScale) { return new Android.Graphics.Bitmap(); }
    }
}

namespace Android.Graphics
{
    // A blank picture stands for the screen
    public class Bitmap
    {
        public enum CompressFormat { Jpeg }

        /// <summary>
        /// This stub ignores format and quality and always writes the same fixed blank PNG, whereas
        /// Android encodes the bitmap's pixels in the requested format.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var png = Png.Blank(36, 64);
            stream.Write(png, 0, png.Length);
            return true;
        }
    }
}

namespace Android.Hardware
{
    // The phone's receipt printer: each line goes to the device output and to printer.txt
    public static class Printer
    {
        public static void PrintLine(string line)
        {
            Console.WriteLine("PRINT " + line);
            System.IO.File.AppendAllText(Storage.PathOf("printer.txt"), line + "\n");
        }
    }
}
