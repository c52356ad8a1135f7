/*
 * Stand-in for Excel interop: the conditional formats of an in-memory range, in priority order.
 * Only icon-set conditions can be added.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The conditional formats of a range; the first has the highest priority.
    /// </summary>
    public class ExcelFormatConditions : FormatConditions
    {
        private readonly List<ExcelIconSetCondition> _conditions = new List<ExcelIconSetCondition>();

        public int Count
        {
            get { return _conditions.Count; }
        }

        public IconSetCondition AddIconSetCondition()
        {
            ExcelIconSetCondition condition = new ExcelIconSetCondition(this);
            _conditions.Add(condition);
            return condition;
        }

        /// <summary>
        /// A condition by 1-based priority.
        /// </summary>
        public object Item(object Index)
        {
            int index = Arguments.ToInt(Index, 0);
            if (index < 1 || index > _conditions.Count) throw Arguments.BadIndex(Index);
            return _conditions[index - 1];
        }

        internal void MoveFirst(ExcelIconSetCondition condition)
        {
            _conditions.Remove(condition);
            _conditions.Insert(0, condition);
        }
    }
}
