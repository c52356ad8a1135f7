/*
 * Strongly typed access to the library's embedded resources: the data grid and drag-and-drop
 * cursor files, as bytes (Properties/Resources.resx).
 */
namespace Ixvatro.Windows.Controls.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Ixvatro.Windows.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up the cursor file DataGridCellSelectorCursor (a blank placeholder).
        /// </summary>
        internal static byte[] DataGridCellSelectorCursor
        {
            get { return (byte[])ResourceManager.GetObject("DataGridCellSelectorCursor", resourceCulture); }
        }

        /// <summary>
        /// Looks up the cursor file DataGridDragDropCursor (a blank placeholder).
        /// </summary>
        internal static byte[] DataGridDragDropCursor
        {
            get { return (byte[])ResourceManager.GetObject("DataGridDragDropCursor", resourceCulture); }
        }

        /// <summary>
        /// Looks up the cursor file DataGridRowSelectorCursor (a blank placeholder).
        /// </summary>
        internal static byte[] DataGridRowSelectorCursor
        {
            get { return (byte[])ResourceManager.GetObject("DataGridRowSelectorCursor", resourceCulture); }
        }

        /// <summary>
        /// Looks up the cursor file DragDropDeleteCursor (a blank placeholder).
        /// </summary>
        internal static byte[] DragDropDeleteCursor
        {
            get { return (byte[])ResourceManager.GetObject("DragDropDeleteCursor", resourceCulture); }
        }
    }
}
