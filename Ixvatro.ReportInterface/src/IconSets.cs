/*
 * Abstract collection of conditional-formatting icon sets, returned by Workbook.IconSets, with
 * Count and lookup by position or by IconSetImages value.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class IconSets
    {
        public abstract int Count
        {
            get;
        }
        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>
        /// The  index.
        /// </value>
        public abstract IconSet this[int index]
        {
            get;
        }

        public abstract IconSet this[IconSetImages index]
        {
            get;
        }
    }
}
