/*
 * One entry of the overlay's "show values as" menu: a row or column field (a dimension item or a
 * hierarchy level) with the items that can serve as the base item of a calculation such as
 * "% Of" or "Difference From". Items are filled from the visible items of a dimension item, or
 * from the members of a level that are not hidden; each is itself a ShowAsItem whose name is the
 * member's unique name, which becomes the pivot field's base item.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System.Collections.ObjectModel;
    using Ixvatro.Vivid.Model;

    /// <summary>
    /// A base field, or a base item under it, of the "show values as" menu.
    /// </summary>
    public class ShowAsItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowAsItem"/> class.
        /// </summary>
        /// <param name="name">The unique name of the field or item.</param>
        /// <param name="caption">The text shown in the menu.</param>
        public ShowAsItem(string name, string caption)
        {
            Name = name;
            Caption = caption;
            Items = new ObservableCollection<ShowAsItem>();
        }

        public string Name { get; private set; }

        public string Caption { get; private set; }

        /// <summary>
        /// Gets the items that can be chosen as base item; empty until PopulateWithAllVisibleItems.
        /// </summary>
        public ObservableCollection<ShowAsItem> Items { get; private set; }

        /// <summary>
        /// Replaces Items with the visible items of the cache: a level's members that are not
        /// hidden, or a dimension item's visible item names. A visible item's caption is its last
        /// key, so "[Date].[Year].&amp;[2005]" shows as "2005".
        /// </summary>
        /// <param name="cubeItemCache">The level or dimension item of the field.</param>
        public void PopulateWithAllVisibleItems(CubeItemCache cubeItemCache)
        {
            Items.Clear();

            var level = cubeItemCache as LevelCache;
            if (level != null)
            {
                foreach (LevelMemberCache member in level.Members)
                {
                    if (!member.Hidden)
                    {
                        Items.Add(new ShowAsItem(member.Name, member.Caption));
                    }
                }

                return;
            }

            var dimensionItem = cubeItemCache as DimensionItemCache;
            if (dimensionItem != null)
            {
                foreach (string visibleItem in dimensionItem.VisibleItems)
                {
                    Items.Add(new ShowAsItem(visibleItem, LastKey(visibleItem)));
                }
            }
        }

        /// <summary>
        /// The text inside the last pair of brackets, or the whole name when it has none.
        /// </summary>
        private static string LastKey(string uniqueName)
        {
            int start = uniqueName.LastIndexOf('[');
            int end = uniqueName.LastIndexOf(']');
            return start >= 0 && end > start ? uniqueName.Substring(start + 1, end - start - 1) : uniqueName;
        }
    }
}
