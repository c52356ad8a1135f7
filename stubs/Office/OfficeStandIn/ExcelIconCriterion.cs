/*
 * Stand-in for Excel interop: one criterion of an in-memory icon-set condition.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A threshold of an icon-set condition.
    /// </summary>
    public class ExcelIconCriterion : IconCriterion
    {
        public int Operator { get; set; }

        public XlConditionValueTypes Type { get; set; }

        public object Value { get; set; }
    }
}
