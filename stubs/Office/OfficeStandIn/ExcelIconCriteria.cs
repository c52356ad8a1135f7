/*
 * Stand-in for Excel interop: the criteria of an in-memory icon-set condition, one per icon.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The criteria of an icon-set condition, by 1-based position.
    /// </summary>
    public class ExcelIconCriteria : IconCriteria
    {
        private readonly List<ExcelIconCriterion> _criteria = new List<ExcelIconCriterion>();

        public IconCriterion this[object Index]
        {
            get
            {
                int index = Arguments.ToInt(Index, 0);
                if (index < 1 || index > _criteria.Count) throw Arguments.BadIndex(Index);
                return _criteria[index - 1];
            }
        }

        /// <summary>
        /// Keeps one criterion per icon; the first has no threshold, the others split by percent.
        /// </summary>
        internal void Resize(int count)
        {
            _criteria.Clear();
            for (int i = 0; i < count; i++)
                _criteria.Add(new ExcelIconCriterion { Type = XlConditionValueTypes.xlConditionValuePercent, Value = 100.0 * i / count, Operator = 7 });
        }

        public IEnumerator GetEnumerator()
        {
            return _criteria.ToArray().GetEnumerator();
        }
    }
}
