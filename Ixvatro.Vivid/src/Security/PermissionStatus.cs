/*
 * Result of a permission check: denied, granted, or indeterminate.
 */
namespace Ixvatro.Vivid.Security
{
    public enum PermissionStatus
    {
        Denied,
        Granted,
        Indeterminate
    }
}
