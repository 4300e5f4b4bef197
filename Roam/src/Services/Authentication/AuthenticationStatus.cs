/*
 * Authentication outcomes. Each member has an explicit value, which keeps its number fixed even if
 * members are reordered.
 */
namespace Roam.Services.Authentication
{
    public enum AuthenticationStatus
    {
        Unauthorized = 0,
        Locked = 1,
        Ok = 2,
        Error = 3,
        Cancelled = 4,
        ExpiredPassword = 5
    }
}
