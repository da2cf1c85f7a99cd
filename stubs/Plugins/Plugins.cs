// Stand-in for Plugin.Connectivity, Plugin.Settings, Plugin.Geolocator, Plugin.Media, Plugin.Permissions, Plugin.Share and ModernHttpClient: the members the app calls, answered by the device stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Plugin.Connectivity
{
    public class DeviceConnectivity
    {
        // Connected when an interface is up; loopback counts
        public bool IsConnected
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                    || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down));
            }
        }
    }

    public static class CrossConnectivity
    {
        public static DeviceConnectivity Current { get; } = new DeviceConnectivity();
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    // Values kept in settings.json under the device storage
    class FileSettings : ISettings
    {
        static string FilePath { get { return Storage.PathOf("settings.json"); } }

        Dictionary<string, string> Load()
        {
            lock (this)
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetValueOrDefault(key, (string)null), out value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (this)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
                return true;
            }
        }

        public bool AddOrUpdateValue(string key, bool value) { return AddOrUpdateValue(key, value.ToString()); }
    }

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(int timeoutMilliseconds = -1);
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    // The device's position is IMP_GPS ("lat,lon"); unset means the GPS is off
    class DeviceGeolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; }

        public Task<Position> GetPositionAsync(int timeoutMilliseconds = -1)
        {
            var gps = System.Environment.GetEnvironmentVariable("IMP_GPS");
            if (string.IsNullOrEmpty(gps))
                return Task.FromException<Position>(new InvalidOperationException("A geolocation error occured: PositionUnavailable"));
            var parts = gps.Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Timestamp = DateTimeOffset.Now
            });
        }
    }

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new DeviceGeolocator();
    }
}

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions { }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; private set; }
        public Stream GetStream() { return File.OpenRead(Path); }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    // Camera: DCIM/camera.png, gallery: Pictures/gallery.png under the device storage; no file = cancelled
    class DeviceMedia : IMedia
    {
        public Task<bool> Initialize() { return Task.FromResult(true); }
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) { return Task.FromResult(Find("DCIM/camera.png")); }
        public Task<MediaFile> PickPhotoAsync() { return Task.FromResult(Find("Pictures/gallery.png")); }

        static MediaFile Find(string relative)
        {
            var path = Storage.PathOf(relative);
            return File.Exists(path) ? new MediaFile(path) : null;
        }
    }

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Storage }

    public enum PermissionStatus { Granted, Unknown }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    // Every permission is granted
    public class DevicePermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) { return Task.FromResult(PermissionStatus.Granted); }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) { return Task.FromResult(false); }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }

    public static class CrossPermissions
    {
        public static DevicePermissions Current { get; } = new DevicePermissions();
    }
}

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    // The share sheet is the device output
    public class DeviceShare
    {
        public Task<bool> Share(ShareMessage message)
        {
            Console.WriteLine("SHARE " + message.Title + ": " + (message.Text ?? "").TrimEnd());
            return Task.FromResult(true);
        }
    }

    public static class CrossShare
    {
        public static DeviceShare Current { get; } = new DeviceShare();
    }
}

namespace ModernHttpClient
{
    public class NativeMessageHandler : System.Net.Http.HttpClientHandler { }
}
