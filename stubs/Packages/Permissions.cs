// Stands in for Plugin.Permissions' abstractions (Plugin.Permissions): the permission names the app asks about.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera
    }
}
