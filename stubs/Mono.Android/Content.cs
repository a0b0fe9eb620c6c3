// Stand-in for Xamarin.Android's Android.Content, Android.Content.PM, Android.OS, Android.Util, Android.Net,
// Android.Locations, Android.Manifest and Java.Util: only the members the app calls.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>Stand-in for Android.Content.Context.</summary>
    public class Context
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";

        public object GetSystemService(string name)
        {
            if (name == LocationService)
                return new Android.Locations.LocationManager();
            if (name == ConnectivityService)
                return new Android.Net.ConnectivityManager();
            return null;
        }
    }

    /// <summary>Stand-in for Android.Content.Intent: the activity to start and its extras.</summary>
    public class Intent
    {
        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Type Component { get; }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android
{
    /// <summary>Stand-in for Android.Manifest.</summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.OS
{
    /// <summary>Stand-in for Android.OS.Bundle: saved instance state.</summary>
    public class Bundle
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public void PutInt(string key, int value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;

        public int GetInt(string key) => _values.TryGetValue(key, out var v) && v is int i ? i : 0;

        public bool GetBoolean(string key) => _values.TryGetValue(key, out var v) && v is bool b && b;
    }
}

namespace Android.Util
{
    /// <summary>Stand-in for Android.Util.Log: writes to standard error.</summary>
    public static class Log
    {
        public static void Debug(string tag, string message) => Console.Error.WriteLine("D/" + tag + ": " + message);

        public static void Info(string tag, string message) => Console.Error.WriteLine("I/" + tag + ": " + message);

        public static void Error(string tag, string message) => Console.Error.WriteLine("E/" + tag + ": " + message);
    }
}

namespace Android.Net
{
    /// <summary>Stand-in for Android.Net.ConnectivityManager: reports the device's network setting.</summary>
    public class ConnectivityManager
    {
        /// <summary>
        /// The NetworkInfo it returns always reports IsConnected as true. Android reports the real
        /// link state.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => Host.NetworkConnected ? new NetworkInfo() : null;
    }

    public class NetworkInfo
    {
        public bool IsConnected => true;
    }
}

namespace Android.Locations
{
    /// <summary>Stand-in for Android.Locations.LocationManager: the device's position setting.</summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        public Location GetLastKnownLocation(string provider)
        {
            // The provider is ignored. Without the permission this stub throws
            // UnauthorizedAccessException, unlike Android, which throws a SecurityException. It
            // never returns null, while Android can return null when it has no fix.
            if (!Host.Granted.Contains(Android.Manifest.Permission.AccessFineLocation))
                throw new UnauthorizedAccessException("Location permission not granted");
            return new Location { Latitude = Host.Latitude, Longitude = Host.Longitude };
        }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Java.Util
{
    /// <summary>Stand-in for Java.Util.Date: now, in milliseconds since 1970.</summary>
    public class Date
    {
        public long Time { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
