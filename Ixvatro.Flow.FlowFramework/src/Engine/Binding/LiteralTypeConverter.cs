/*
 * Turns literal text into a typed value for a fixed set of primitives, string, TimeSpan, Guid,
 * object and enums. The result is true whenever the type is supported, even if the text does not
 * parse. For example, "abc" as Int32 yields 0 and true, while an unsupported type yields null and
 * false.
 */
#region Using Directives

using System;
using System.Xml;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public static class LiteralTypeConverter
    {
        public static bool TryConvert(Type type, string value, bool isCollection, out object convertedValue)
        {
            // A collection type must be generic, and its first type argument is used. For example,
            // List<int> is converted as Int32.
            if (isCollection)
                type = type.GetGenericArguments()[0];

            convertedValue = null;
            var success = false;

            // Matching is by exact full name, so Nullable<int> falls to the default branch and
            // returns false.
            switch (type.FullName)
            {
                case "System.Boolean":
                    bool tBool;
                    // The TryParse result is ignored, so unparsable text leaves the type's default
                    // value (false here). The numeric and DateTime parses below behave the same
                    // way and use the current culture.
                    Boolean.TryParse(value, out tBool);
                    convertedValue = tBool;
                    success = true;
                    break;
                case "System.Byte":
                    byte tByte;
                    Byte.TryParse(value, out tByte);
                    convertedValue = tByte;
                    success = true;
                    break;
                case "System.Char":
                    char tChar;
                    Char.TryParse(value, out tChar);
                    convertedValue = tChar;
                    success = true;
                    break;
                case "System.DateTime":
                    System.DateTime tDateTime;
                    DateTime.TryParse(value, out tDateTime);
                    convertedValue = tDateTime;
                    success = true;
                    break;
                case "System.Decimal":
                    decimal tDecimal;
                    Decimal.TryParse(value, out tDecimal);
                    convertedValue = tDecimal;
                    success = true;
                    break;
                case "System.Double":
                    double tDouble;
                    Double.TryParse(value, out tDouble);
                    convertedValue = tDouble;
                    success = true;
                    break;
                case "System.Int16":
                    Int16 tInt16;
                    Int16.TryParse(value, out tInt16);
                    convertedValue = tInt16;
                    success = true;
                    break;
                case "System.Int32":
                    Int32 tInt32;
                    Int32.TryParse(value, out tInt32);
                    convertedValue = tInt32;
                    success = true;
                    break;
                case "System.Int64":
                    Int64 tInt64;
                    Int64.TryParse(value, out tInt64);
                    convertedValue = tInt64;
                    success = true;
                    break;
                case "System.String":
                    convertedValue = value;
                    success = true;
                    break;
                case "System.TimeSpan":
                    // XmlConvert expects an xsd:duration such as "PT1H30M", which gives 1 hour 30
                    // minutes; other text throws instead of returning false.
                    convertedValue = XmlConvert.ToTimeSpan(value);
                    success = true;
                    break;
                case "System.Guid":
                    // Malformed text makes the Guid constructor throw, and null does too.
                    convertedValue = new Guid(value);
                    success = true;
                    break;
                case "System.Object":
                    convertedValue = value;
                    success = true;
                    break;
                default:
                    if (type.IsEnum)
                    {
                        success = true;
                        try
                        {
                            // Parsing ignores case and also accepts numeric text. When it fails,
                            // the exceptions are swallowed, so the result is null while success
                            // stays true.
                            convertedValue = Enum.Parse(type, value, true);
                        }
                        catch (ArgumentNullException) { }
                        catch (ArgumentException) { }
                        catch (OverflowException) { }
                    }
                    break;
            }
            return success;
        }
    }
}
