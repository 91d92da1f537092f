// Stand-in for Xamarin.Essentials 1.8.1 on the Android stand-in: the members the app calls, with the real
// package's namespaces and signatures. Preferences, secure storage and version history are kept in files in
// one app-data folder ($PICKUP_DATA, else ~/.pelsalio-pickup); what a device would open is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory { get; } = Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("PICKUP_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pelsalio-pickup")).FullName;
    }

    /// <summary>Values kept in a JSON file in the app-data folder, written on every change.</summary>
    sealed class Store
    {
        readonly string _path;
        readonly Dictionary<string, string> _values;

        public Store(string name)
        {
            _path = Path.Combine(FileSystem.AppDataDirectory, name + ".json");
            _values = File.Exists(_path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) : new();
        }

        public string this[string key]
        {
            get
            {
                lock (_values)
                    return _values.TryGetValue(key, out var value) ? value : null;
            }
            set
            {
                lock (_values)
                {
                    if (value == null)
                        _values.Remove(key);
                    else
                        _values[key] = value;
                    File.WriteAllText(_path, JsonSerializer.Serialize(_values));
                }
            }
        }
    }

    public static class Preferences
    {
        static readonly Store Values = new Store("preferences");

        public static string Get(string key, string defaultValue) => Values[key] ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);
        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);
        public static void Set(string key, string value) => Values[key] = value;
        public static void Set(string key, bool value) => Values[key] = value.ToString();
        public static void Set(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        static T Get<T>(string key, T defaultValue) =>
            Values[key] is string value ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
    }

    /// <summary>Kept in a plain file here: this machine has no key store.</summary>
    public static class SecureStorage
    {
        static readonly Store Values = new Store("securestorage");

        public static Task<string> GetAsync(string key) => Task.FromResult(Values[key]);

        public static Task SetAsync(string key, string value)
        {
            Values[key] = value ?? throw new ArgumentNullException(nameof(value));
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = Values[key] != null;
            Values[key] = null;
            return had;
        }
    }

    /// <summary>The app's version is the Android head's assembly version; the versions launched are kept in a file.</summary>
    public static class VersionTracking
    {
        static readonly bool FirstLaunchForCurrentVersion;

        static VersionTracking()
        {
            var store = new Store("versiontracking");
            var current = Platform.CurrentActivity?.GetType().Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
            var versions = (store["versions"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
            FirstLaunchForCurrentVersion = !versions.Contains(current);
            if (FirstLaunchForCurrentVersion)
                store["versions"] = string.Join("|", versions.Append(current));
        }

        public static bool IsFirstLaunchForCurrentVersion => FirstLaunchForCurrentVersion;

        public static void Track()
        {
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Stand-in only: the network going off or on (the screen's `net off` / `net on`).</summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }

        internal static void ForgetHandlers() => ConnectivityChanged = null;
    }

    /// <summary>While the network is off, HTTP requests are sent to a proxy that is not there, so they fail as on a device without network.</summary>
    sealed class NoNetworkProxy : IWebProxy
    {
        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:9");

        public bool IsBypassed(Uri host) => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4,
    }

    /// <summary>Every permission the manifest declares is granted, as after the user allowed it once.</summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => false;

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class Flashlight : BasePermission
        {
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[email] to={string.Join(",", message.To ?? new List<string>())} subject={message.Subject}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine($"[dial] {number}");
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[open] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            HttpClient.DefaultProxy = new NoNetworkProxy();
            // Every start here (the launcher's, a test's) stands for a new process on a device, where no
            // connectivity handler of an earlier start is left.
            Connectivity.ForgetHandlers();
        }

        /// <summary>Permissions are granted at once here, so no request is ever waiting for this.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
