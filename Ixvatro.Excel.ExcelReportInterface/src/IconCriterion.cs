/*
 * Wraps one interop icon criterion so the report interface can read and set its operator, value
 * type and threshold value. Every getter throws ArgumentException when no criterion was supplied,
 * while the matching setter silently does nothing. The value type is translated in both directions
 * through EnumMapper.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class IconCriterion : Ixvatro.ReportInterface.IconCriterion
    {
        private readonly Microsoft.Office.Interop.Excel.IconCriterion _iconCriterion;

        public IconCriterion(Microsoft.Office.Interop.Excel.IconCriterion iconCriterion)
        {
            _iconCriterion = iconCriterion;
        }

        // FormatConditionOperator XlFormatConditionOperator
        public override int Operator
        {
            get
            {
                if (_iconCriterion == null) throw new ArgumentException("FormatConditionOperator");
                // The operator is passed through as a raw int, with no enum mapping, so callers
                // must use the interop operator values.
                return _iconCriterion.Operator;
            }
            set
            {
                if (_iconCriterion != null) _iconCriterion.Operator = value;
            }
        }
        // ConditionValueType XlConditionValueType
        public override Ixvatro.ReportInterface.ConditionValueTypes Type
        {
            get
            {
                if (_iconCriterion == null) throw new ArgumentException("ConditionValueType");
                return EnumMapper.XlConditionValueTypesToConditionValueTypes(_iconCriterion.Type);
            }
            set
            {
                if (_iconCriterion != null) _iconCriterion.Type = EnumMapper.ConditionValueTypesToXlConditionValueTypes(value);
            }
        }
        // IconCrierion double
        public override double Value
        {
            get
            {
                if (_iconCriterion == null) throw new ArgumentException("IconCrierion");
                // Value is typed object on the interop side, and an unboxing cast only succeeds
                // when it holds a boxed double; any other boxed type throws InvalidCastException.
                return (double) _iconCriterion.Value;
            }
            set
            {
                if (_iconCriterion != null) _iconCriterion.Value = value;
            }
        }
    }
}
