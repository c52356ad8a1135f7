/*
 * Describes one model column by id, name and data type, and holds the static rules that turn a
 * data type or summarization type into a default DAX aggregation formula and display name.
 * Data-type strings are mapped to MeasureDataType by substring matching, and summarization strings
 * are mapped to ImplicitMeasureSummarizationType the same way. The formula templates put argument
 * {0} inside single quotes, as a DAX table reference, and {1} inside brackets, as a column. The
 * name templates take a single argument. All of them are String.Format patterns.
 */
using System;

namespace Ixvatro.Vivid.InMemory
{
    public class AttributeItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Set only by the three-argument constructor; the two-argument one leaves the enum's
        /// default value.
        /// </summary>
        public Model.MeasureDataType DataType { get; set; }

        public AttributeItem(string name, string id)
        {
            Id = id;
            Name = name;
        }

        public AttributeItem(string name, string id, string dataType)
        {
            Id = id;
            Name = name;
            DataType = ConvertToDataType(dataType);
        }

        /// <summary>
        /// Numeric types aggregate with SUM, text and variant types with COUNTA, and every other
        /// type, including Date, with COUNT. For example, Double formatted with Sales and Amount
        /// gives SUM('Sales'[Amount]).
        /// </summary>
        public static string DaxFormulaTemplate(Model.MeasureDataType dataType)
        {
            switch (dataType)
            {
                case Model.MeasureDataType.Long:
                case Model.MeasureDataType.Float:
                case Model.MeasureDataType.Double:
                case Model.MeasureDataType.Currency:
                case Model.MeasureDataType.UnsignedShort:
                case Model.MeasureDataType.UnsignedLong:
                    return "SUM('{0}'[{1}])";
                case Model.MeasureDataType.Bstr:
                case Model.MeasureDataType.WideChar:
                case Model.MeasureDataType.Variant:
                case Model.MeasureDataType.Char:
                    return "COUNTA('{0}'[{1}])";
                default:
                    return "COUNT('{0}'[{1}])";
            }
        }
        /// <summary>
        /// Maps each summarization kind to its DAX function. Any other value gives null, and
        /// String.Format with a null format throws, so callers check the result first.
        /// </summary>
        public static string DaxFormulaTemplate(Model.ImplicitMeasureSummarizationType sumType)
        {
            switch (sumType)
            {
                case Model.ImplicitMeasureSummarizationType.Average:
                    return "AVERAGE('{0}'[{1}])";
                case Model.ImplicitMeasureSummarizationType.Count:
                    return "COUNT('{0}'[{1}])";
                case Model.ImplicitMeasureSummarizationType.Max:
                    return "MAX('{0}'[{1}])";
                case Model.ImplicitMeasureSummarizationType.Min:
                    return "MIN('{0}'[{1}])";
                case Model.ImplicitMeasureSummarizationType.Sum:
                    return "SUM('{0}'[{1}])";
                case Model.ImplicitMeasureSummarizationType.CountA:
                    return "COUNTA('{0}'[{1}])";
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Count and CountA share the name Count of {0}, so the name alone does not tell them
        /// apart; unlisted values give null.
        /// </summary>
        public static string DaxNameTemplate(Model.ImplicitMeasureSummarizationType sumType)
        {
            switch (sumType)
            {
                case Model.ImplicitMeasureSummarizationType.Average:
                    return "Average of {0}";
                case Model.ImplicitMeasureSummarizationType.Count:
                    return "Count of {0}";
                case Model.ImplicitMeasureSummarizationType.Max:
                    return "Max of {0}";
                case Model.ImplicitMeasureSummarizationType.Min:
                    return "Min of {0}";
                case Model.ImplicitMeasureSummarizationType.Sum:
                    return "Sum of {0}";
                case Model.ImplicitMeasureSummarizationType.CountA:
                    return "Count of {0}";
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Numeric types get Sum of, matching the SUM chosen by the data-type formula template; all
        /// other types, text and Date alike, get Count of.
        /// </summary>
        public static string DaxNameTemplate(Model.MeasureDataType dataType)
        {
            switch (dataType)
            {
                case Model.MeasureDataType.Long:
                case Model.MeasureDataType.Float:
                case Model.MeasureDataType.Double:
                case Model.MeasureDataType.Currency:
                case Model.MeasureDataType.UnsignedShort:
                case Model.MeasureDataType.UnsignedLong:
                    return "Sum of {0}";
                case Model.MeasureDataType.Bstr:
                case Model.MeasureDataType.WideChar:
                case Model.MeasureDataType.Variant:
                case Model.MeasureDataType.Char:
                    return "Count of {0}";
                default:
                    return "Count of {0}";
            }
        }

        /// <summary>
        /// Gives the summarization that matches the data-type name template: Sum for the six
        /// numeric types, Count for all others.
        /// </summary>
        public static Model.ImplicitMeasureSummarizationType ImplicitMeasureSummarizationType(Model.MeasureDataType dataType)
        {
            switch (dataType)
            {
                case Model.MeasureDataType.Long:
                case Model.MeasureDataType.Float:
                case Model.MeasureDataType.Double:
                case Model.MeasureDataType.Currency:
                case Model.MeasureDataType.UnsignedShort:
                case Model.MeasureDataType.UnsignedLong:
                    return Model.ImplicitMeasureSummarizationType.Sum;
                case Model.MeasureDataType.Bstr:
                case Model.MeasureDataType.WideChar:
                case Model.MeasureDataType.Variant:
                case Model.MeasureDataType.Char:
                    return Model.ImplicitMeasureSummarizationType.Count;
                default:
                    return Model.ImplicitMeasureSummarizationType.Count;
            }
        }

        /// <summary>
        /// Checks run in order, case-insensitively, and the first substring hit wins. CountA is
        /// tested before Count because Count is contained in CountA, so countA maps to CountA. A
        /// string holding two keywords takes the earlier check, e.g. MaxCount gives Count. Null or
        /// empty gives Count, and a string matching nothing gives Sum.
        /// </summary>
        public static Model.ImplicitMeasureSummarizationType ConvertToImplicitMeasureSummarizationType(string stringType)
        {
            if (String.IsNullOrEmpty(stringType))
                return Model.ImplicitMeasureSummarizationType.Count;
            if (stringType.IndexOf("Average", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.ImplicitMeasureSummarizationType.Average;
            if (stringType.IndexOf("CountA", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.ImplicitMeasureSummarizationType.CountA;
            if (stringType.IndexOf("Count", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.ImplicitMeasureSummarizationType.Count;
            if (stringType.IndexOf("Max", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.ImplicitMeasureSummarizationType.Max;
            if (stringType.IndexOf("Min", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.ImplicitMeasureSummarizationType.Min;
            if(stringType.IndexOf("Sum", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.ImplicitMeasureSummarizationType.Sum;

            return Model.ImplicitMeasureSummarizationType.Sum;
        }

        /// <summary>
        /// Also first-hit, case-insensitive substring matching. Date comes first, so DateTime gives
        /// Date. Integer or Long give Long; WChar, String or Char give Char; Float, Double or
        /// Decimal give Float. Null, empty and unmatched strings, e.g. Currency, fall back to Long,
        /// so this method only ever yields Long, Date, Char or Float.
        /// </summary>
        private static Model.MeasureDataType ConvertToDataType(string stringDataType)
        {
            if (String.IsNullOrEmpty(stringDataType))
                return Model.MeasureDataType.Long;
            if (stringDataType.IndexOf("Date", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.MeasureDataType.Date;
            if (stringDataType.IndexOf("Integer", StringComparison.OrdinalIgnoreCase) != -1 ||
                stringDataType.IndexOf("Long", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.MeasureDataType.Long;
            if (stringDataType.IndexOf("WChar", StringComparison.OrdinalIgnoreCase) != -1 ||
                stringDataType.IndexOf("String", StringComparison.OrdinalIgnoreCase) != -1 ||
                stringDataType.IndexOf("Char", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.MeasureDataType.Char;
            if (stringDataType.IndexOf("Float", StringComparison.OrdinalIgnoreCase) != -1 ||
                stringDataType.IndexOf("Double", StringComparison.OrdinalIgnoreCase) != -1 ||
                stringDataType.IndexOf("Decimal", StringComparison.OrdinalIgnoreCase) != -1)
                return Model.MeasureDataType.Float;

            return Model.MeasureDataType.Long;
        }
    }
}
