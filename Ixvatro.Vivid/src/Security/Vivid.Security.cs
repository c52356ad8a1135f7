/*
 * Pairs a permission status with a text description, both set at construction and still writable
 * afterwards.
 */
using Ixvatro.ReportInterface;


namespace Ixvatro.Vivid.Security
{
    public class PermissionResult
    {
        public PermissionResult(PermissionStatus status, string description)
        {
            PermissionStatus = status;
            Description = description;
        }

        public PermissionStatus PermissionStatus { get; set; }
        public string Description { get; set; }
    }
}
