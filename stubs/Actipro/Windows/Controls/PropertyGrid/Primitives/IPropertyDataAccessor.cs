/*
 * Stand-in for the commercial Actipro property grid: gives access to the object whose property a
 * property-grid row edits.
 */
namespace ActiproSoftware.Windows.Controls.PropertyGrid.Primitives
{
    /// <summary>
    /// Accesses a property of a target object.
    /// </summary>
    public interface IPropertyDataAccessor
    {
        /// <summary>
        /// Gets the object whose property is accessed.
        /// </summary>
        object Target { get; }
    }
}
