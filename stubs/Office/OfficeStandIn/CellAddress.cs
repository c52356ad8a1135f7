/*
 * Stand-in for Excel interop: parses and writes A1-style cell addresses ("B3", "$A$1", "A1:C4",
 * "A:C", "2:5") for the in-memory Excel's ranges.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace OfficeStandIn
{
    /// <summary>
    /// A1 address arithmetic: column letters, and the bounds of an address relative to the sheet.
    /// </summary>
    internal static class CellAddress
    {
        public const int MaxRow = 1048576;
        public const int MaxColumn = 16384;

        private static readonly Regex Part = new Regex(@"^\$?([A-Za-z]{0,3})\$?([0-9]{0,7})$");

        /// <summary>
        /// Parses an address into its first and last row and column, all 1-based. A whole column
        /// ("A:C") spans every row and a whole row ("2:5") every column.
        /// </summary>
        public static void Parse(string address, out int row1, out int column1, out int row2, out int column2)
        {
            string text = address.Trim();
            int bang = text.LastIndexOf('!');
            if (bang >= 0) text = text.Substring(bang + 1);

            string[] parts = text.Split(':');
            if (parts.Length > 2) throw Arguments.Error("Bad address: " + address);
            int r1, c1, r2, c2;
            ParsePart(parts[0], address, out r1, out c1);
            if (parts.Length == 2) ParsePart(parts[1], address, out r2, out c2);
            else { r2 = r1; c2 = c1; }

            bool wholeColumns = r1 == 0 && r2 == 0;
            bool wholeRows = c1 == 0 && c2 == 0;
            if ((r1 == 0 || r2 == 0) && !wholeColumns) throw Arguments.Error("Bad address: " + address);
            if ((c1 == 0 || c2 == 0) && !wholeRows) throw Arguments.Error("Bad address: " + address);
            if (wholeColumns) { r1 = 1; r2 = MaxRow; }
            if (wholeRows) { c1 = 1; c2 = MaxColumn; }

            row1 = Math.Min(r1, r2); row2 = Math.Max(r1, r2);
            column1 = Math.Min(c1, c2); column2 = Math.Max(c1, c2);
        }

        private static void ParsePart(string part, string address, out int row, out int column)
        {
            Match match = Part.Match(part.Trim());
            if (!match.Success || (match.Groups[1].Length == 0 && match.Groups[2].Length == 0))
                throw Arguments.Error("Bad address: " + address);

            column = 0;
            foreach (char c in match.Groups[1].Value.ToUpperInvariant()) column = column * 26 + (c - 'A' + 1);
            row = match.Groups[2].Length == 0 ? 0 : int.Parse(match.Groups[2].Value);
            if (row > MaxRow || column > MaxColumn) throw Arguments.Error("Bad address: " + address);
        }

        public static string ColumnName(int column)
        {
            StringBuilder name = new StringBuilder();
            for (; column > 0; column = (column - 1) / 26) name.Insert(0, (char)('A' + (column - 1) % 26));
            return name.ToString();
        }

        /// <summary>
        /// Writes one corner in A1 style, with '$' before the absolute parts.
        /// </summary>
        public static string A1(int row, int column, bool rowAbsolute, bool columnAbsolute)
        {
            return (columnAbsolute ? "$" : "") + ColumnName(column) + (rowAbsolute ? "$" : "") + row;
        }

        /// <summary>
        /// Writes one corner in R1C1 style; relative parts are offsets from the given cell.
        /// </summary>
        public static string R1C1(int row, int column, bool rowAbsolute, bool columnAbsolute, int fromRow, int fromColumn)
        {
            return "R" + (rowAbsolute ? row.ToString() : (row == fromRow ? "" : "[" + (row - fromRow) + "]"))
                + "C" + (columnAbsolute ? column.ToString() : (column == fromColumn ? "" : "[" + (column - fromColumn) + "]"));
        }
    }
}
