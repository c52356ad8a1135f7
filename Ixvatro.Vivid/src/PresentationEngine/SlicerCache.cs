/*
 * The add-in's own record of a slicer cache: the source name (the unique name of the hierarchy the
 * slicer filters) of either a cube item that can become a slicer or an Excel slicer cache that
 * already exists. Slicer keeps one per name and uses the source name to find or create the
 * matching workbook slicer cache, whose name CreateSlicerCacheName builds.
 */
using System.Text;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.PresentationEngine
{
    /// <summary>
    /// Source name of a slicer's cache, taken from a cube item or from an Excel slicer cache.
    /// </summary>
    public class SlicerCache
    {
        /// <summary>
        /// Takes the cube item's unique name as the source name, e.g. "[Date].[Calendar]".
        /// </summary>
        /// <param name="item">The cube item the slicer is made for.</param>
        public SlicerCache(CubeItemCache item)
            : this(item.Name)
        {
        }

        /// <summary>
        /// Takes the source name of a slicer cache that already exists in the workbook.
        /// </summary>
        /// <param name="slicerCache">The workbook's slicer cache.</param>
        public SlicerCache(ReportInterface.SlicerCache slicerCache)
            : this(slicerCache.SourceName)
        {
        }

        /// <summary>
        /// Initializes a cache with the given source name.
        /// </summary>
        /// <param name="sourceName">The unique name of the hierarchy or level the slicer filters.</param>
        protected SlicerCache(string sourceName)
        {
            SourceName = sourceName;
        }

        /// <summary>
        /// Gets the unique name of the hierarchy (or, for a level cache, the level) the slicer
        /// filters.
        /// </summary>
        public string SourceName { get; private set; }

        /// <summary>
        /// Builds the name of a new workbook slicer cache from the dimension and hierarchy names in
        /// the form Excel gives its own caches: "Slicer_" and the names joined by underscores, with
        /// every character that may not stand in a name replaced by an underscore. For example,
        /// "Date" and "Calendar Year" give "Slicer_Date_Calendar_Year".
        /// </summary>
        /// <param name="dimensionName">The dimension name, without brackets.</param>
        /// <param name="hierarchyName">The hierarchy name, without brackets.</param>
        /// <returns>The slicer cache name.</returns>
        public static string CreateSlicerCacheName(string dimensionName, string hierarchyName)
        {
            var name = new StringBuilder("Slicer_");
            foreach (char c in dimensionName + "_" + hierarchyName)
            {
                name.Append(char.IsLetterOrDigit(c) ? c : '_');
            }

            return name.ToString();
        }
    }
}
