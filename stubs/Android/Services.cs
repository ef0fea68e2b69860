// Stand-in for the Android and Java services that the app calls: locations, network, settings, permissions and locale.
// Each answers from the Device's state.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Locations
{
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public enum Availability { OutOfService, TemporarilyUnavailable, Available }
    public enum Accuracy { Fine = 1, Coarse = 2 }
    public enum Power { Low = 1, Medium = 2, High = 3 }

    public class Criteria
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public IList<string> AllProviders => Device.NetworkProvider ? new[] { GpsProvider, NetworkProvider } : new[] { GpsProvider };

        public bool IsProviderEnabled(string provider) => provider == GpsProvider ? Device.GpsOn : Device.NetworkProvider;

        // The network provider meets coarse accuracy at medium power; GPS only once the power requirement is relaxed.
        public string GetBestProvider(Criteria criteria, bool enabledOnly) =>
            new[] { NetworkProvider, GpsProvider }.FirstOrDefault(p => AllProviders.Contains(p) && (!enabledOnly || IsProviderEnabled(p)));

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            Device.Listeners.Add(listener);
            Device.Print("location updates from " + provider);
        }

        public void RemoveUpdates(ILocationListener listener) => Device.Listeners.Remove(listener);
    }
}

namespace Android.Net
{
    public class Uri
    {
        string text;
        public static Uri Parse(string uriString) => new() { text = uriString };
        public override string ToString() => text;
    }

    public class NetworkInfo
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo => Device.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        internal const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V4.App
{
    // The app imports this namespace and uses none of it.
    internal static class Unused { }
}

namespace Android.Runtime
{
    // The app imports this namespace and uses none of it.
    internal static class Unused { }
}

namespace Java.Interop
{
    // The app imports this namespace and uses none of it.
    internal static class Unused { }
}

namespace Java.Lang
{
    public interface ICharSequence { }
}

namespace Java.Util
{
    public class Locale
    {
        readonly string language;
        public Locale(string language) => this.language = language;
        public static Locale Default { get; set; } = new("en");
        public override string ToString() => language;
    }
}
