// Stand-in for the Plugin.Permissions package (not served on NuGet): answers from the Device's granted permissions.
using System.Threading.Tasks;
using Android;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new();
    }

    public class Permissions
    {
        /// <summary>
        /// Ignores its argument and checks fine location only; the plugin checks the requested
        /// permission.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(Device.Granted.Contains(Manifest.Permission.AccessFineLocation) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public bool OpenAppSettings()
        {
            Device.Print("intent: " + Android.Provider.Settings.ActionApplicationDetailsSettings);
            return true;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Location }
    public enum PermissionStatus { Denied, Granted }
}
