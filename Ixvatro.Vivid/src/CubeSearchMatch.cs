/*
 * One hit of a cube search: the caption shown on the ribbon's result button, the unique name that
 * adds the item to the pivot table, its description and display folder for the tooltip, and the
 * kind of item, such as "Measure" or "Member", which picks the button's image.
 */
namespace Ixvatro.Vivid
{
    /// <summary>
    /// A cube item whose caption matched the search terms.
    /// </summary>
    public class CubeSearchMatch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CubeSearchMatch"/> class.
        /// </summary>
        public CubeSearchMatch(string name, string uniqueName, string description, string folder, string searchMatchType)
        {
            Name = name;
            UniqueName = uniqueName;
            Description = description;
            Folder = folder;
            SearchMatchType = searchMatchType;
        }

        /// <summary>
        /// Gets the caption of the item.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the unique name of the item in the cube, e.g. "[Product].[Color].&amp;[Red]".
        /// </summary>
        public string UniqueName { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Gets the display folder of the item, or for a member the caption of its hierarchy.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// Gets the kind of item: "Measure", "Dimension", "Attribute", "Hierarchy", "Level", "KPI",
        /// "Named Set", "Member" or "Property".
        /// </summary>
        public string SearchMatchType { get; private set; }
    }
}
