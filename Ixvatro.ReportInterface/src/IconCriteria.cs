/*
 * Abstract collection of an icon set's criteria, each with an operator, value type and threshold,
 * read by integer or string index.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class IconCriteria
    {
        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>
        /// The  index.
        /// </value>
        public abstract IconCriterion this[int index]
        {
            get;
        }

        public abstract IconCriterion this[string index]
        {
            get;
        }
    }
}
