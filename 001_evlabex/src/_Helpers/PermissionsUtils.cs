using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace evlabex._Helpers
{
    public static class PermissionsUtils
    {
        /// <summary>
        /// Checks the permission and asks the user for it when it is not granted yet; returns the
        /// resulting status. Only the location permission is used by the app.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            switch (permission)
            {
                case Permission.Location:
                    return await CheckPermissions<LocationPermission>();
                default:
                    return PermissionStatus.Unknown;
            }
        }

        static async Task<PermissionStatus> CheckPermissions<T>() where T : BasePermission, new()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<T>();
            if (status != PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<T>();
            }

            return status;
        }
    }
}
