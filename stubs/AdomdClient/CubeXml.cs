/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the Analysis Services
 * server behind it: helpers that read the cube file (its format is described in
 * AdomdConnection.cs) and connection strings.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Reading helpers shared by the stand-in's metadata classes.
    /// </summary>
    internal static class CubeXml
    {
        /// <summary>
        /// Returns an attribute's value, or the fallback when the attribute is absent.
        /// </summary>
        internal static string Attr(XElement element, string name, string fallback)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? fallback : attribute.Value;
        }

        /// <summary>
        /// Returns an attribute read as an integer, or the fallback when it is absent.
        /// </summary>
        internal static int Int(XElement element, string name, int fallback)
        {
            string value = Attr(element, name, null);
            return value == null ? fallback : int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns an attribute read as a boolean, or the fallback when it is absent.
        /// </summary>
        internal static bool Bool(XElement element, string name, bool fallback)
        {
            string value = Attr(element, name, null);
            return value == null ? fallback : bool.Parse(value);
        }

        /// <summary>
        /// Returns an attribute read as a date, or DateTime.MinValue when it is absent.
        /// </summary>
        internal static DateTime Date(XElement element, string name)
        {
            string value = Attr(element, name, null);
            return value == null ? DateTime.MinValue : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Puts a name in MDX brackets, doubling any closing bracket: A]B gives [A]]B].
        /// </summary>
        internal static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Collapses every run of white space to one space and trims the ends.
        /// </summary>
        internal static string Normalize(string text)
        {
            return Regex.Replace(text ?? string.Empty, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Splits a connection string into its keys and values, keys ignoring case. Parts without
        /// '=' are skipped and quotes around a value are removed.
        /// </summary>
        internal static Dictionary<string, string> ParseConnectionString(string connectionString)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in (connectionString ?? string.Empty).Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals < 1)
                {
                    continue;
                }

                string value = part.Substring(equals + 1).Trim();
                if (value.Length > 1 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                {
                    value = value.Substring(1, value.Length - 2);
                }

                values[part.Substring(0, equals).Trim()] = value;
            }

            return values;
        }
    }
}
