/*
 * Abstract collection of a range's conditional formats, reached through Range.FormatConditions.
 * AddIconSetCondition creates an icon-set condition, and the integer indexer returns existing
 * conditions as IIconSetCondition.
 */
using Ixvatro.ReportInterface;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class FormatConditions
    {
        /// <summary>
        /// Adds the icon set condition.
        /// </summary>
        /// <returns></returns>
        public abstract IIconSetCondition AddIconSetCondition();

        /// <summary>
        /// Gets the <see cref="IIconSetCondition"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="IIconSetCondition"/>.
        /// </value>
        public abstract IIconSetCondition this[int index]
        {
            get;
        }
    }
}
