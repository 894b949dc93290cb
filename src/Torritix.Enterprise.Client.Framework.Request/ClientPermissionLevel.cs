/*
 * Ordered caller levels; Demand relies on a higher number meaning more permission.
 */
namespace Torritix.Enterprise.Client.Framework.Request
{
    public enum ClientPermissionLevel : int
    {
        Guest = 0,
        User = 1,
        PowerUser = 2,
        Administrator = 3,
    }
}
