// Stands in for the NuGet package Plugin.Permissions (generic BasePermission API): runtime permissions
// start not granted and are granted when the app requests them.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public class BasePermission
    {
        public BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location)
        {
        }
    }

    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> _statuses = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(StatusOf(new T().Permission));
        }

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var permission = new T().Permission;
            // Unlike the plugin, which asks the user through the system dialog and can return
            // Denied, this stub grants every request at once, even over a status set with
            // SetStatus.
            _statuses[permission] = PermissionStatus.Granted;
            return Task.FromResult(StatusOf(permission));
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            // This stub always answers false; the plugin asks the platform whether a rationale
            // should be shown.
            return Task.FromResult(false);
        }

        /// <summary>The status the user left in the device settings (e.g. Denied: not allowed, asked again on request).</summary>
        public void SetStatus(Permission permission, PermissionStatus status)
        {
            _statuses[permission] = status;
        }

        PermissionStatus StatusOf(Permission permission)
        {
            return _statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown;
        }
    }

    public static class CrossPermissions
    {
        static readonly PermissionsImplementation _current = new PermissionsImplementation();

        public static IPermissions Current => _current;
    }
}
