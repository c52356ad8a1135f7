/*
 * Recognizes how an OLAP date member's key is written and writes keys for a given date in the same
 * shape. ParsePeriod picks the regex table for years, months or days and returns the first tuple
 * whose pattern occurs in the member name. That tuple's second item is a pattern, and its third
 * item, when present, is the reversed reading, such as yyyymmdd against ddmmyyyy for eight digits.
 * GeneratePartialMemberStringFromDate reads such a pattern token by token to print a date, and
 * GenerateMemberStringFromDate wraps that text as a key. The named range list is static and shared
 * by every caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;


namespace Ixvatro.Vivid.Utility
{
    /// <summary>
    /// Date utilities for date parsing to various types of date MDX expressions.
    /// </summary>
    public static class DateParsing
    {
        /// <summary>
        /// Each tuple holds a regex that must occur somewhere in the member name, a pattern for
        /// GeneratePartialMemberStringFromDate, and an alternative pattern or null. The closing
        /// bracket right after the digits keeps the two-digit entry from matching four-digit keys,
        /// so &amp;[2012] fails the first regex and matches the second, giving yyyy.
        /// </summary>
        private static Tuple<string, string, string>[] yearExpressions = new Tuple<
            string, string, string>[]
                                                        {
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d]", 
                                                                "yy", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\d\\d]", 
                                                                "yyyy", 
                                                                null), 
                                                        };

        /// <summary>
        /// Each regex requires some text before the final key, and the pattern's (year), prefix is
        /// skipped when a key is generated. Three non-digits between the brackets are tried before
        /// any run of non-digits. So &amp;[Jan] gives (year),MMM, &amp;[January] falls through to
        /// (year),M+, and a numeric key such as &amp;[3] gives (year),m+.
        /// </summary>
        private static Tuple<string, string, string>[] monthExpressions = new Tuple<
            string, string, string>[]
                                                        {
                                                            new Tuple<string, string, string>(
                                                                ".+&\\[\\d+]", 
                                                                "(year),m+", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                ".+&\\[\\D\\D\\D]", 
                                                                "(year),MMM", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                ".+&\\[\\D+]", 
                                                                "(year),M+", 
                                                                null), 
                                                        };

        /// <summary>
        /// Entries needing three ampersands come first. A composite key such as
        /// [Date].[Day].&amp;[2012]&amp;[3]&amp;[20120315] therefore takes the (year),(month) entry
        /// before the unanchored single-key entries can match its last part. Within each group,
        /// eight digits, six digits and the mixed letter forms are told apart by the closing
        /// bracket, as with years. Where the digits alone cannot show whether the year leads or
        /// trails, the third item gives the reverse reading.
        /// </summary>
        private static Tuple<string, string, string>[] dayExpressions = new Tuple<
            string, string, string>[]
                                                        {
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\d\\d\\d\\d\\d\\d]", 
                                                                "(year),(month),yyyymmdd", 
                                                                "(year),(month),ddmmyyyy"), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\d\\d\\d\\d]", 
                                                                "(year),(month),yymmdd", 
                                                                "(year),(month),ddmmyy"), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\d\\d\\D\\D\\D\\d\\d]", 
                                                                "(year),(month),yyyyMMMdd", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\D\\D\\D\\d\\d\\d\\d]", 
                                                                "(year),(month),ddMMMyyyy", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\D\\D\\D\\d\\d]", 
                                                                "(year),(month),yyMMMdd", 
                                                                "(year),(month),ddMMMyy"), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\d\\d\\D+\\d\\d]", 
                                                                "(year),(month),yyyyM+dd", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\D+\\d\\d\\d\\d]", 
                                                                "(year),(month),ddM+yyyy", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&.+&.+&\\[\\d\\d\\D+\\d\\d]", 
                                                                "(year),(month),ddM+yy", 
                                                                "(year),(month),yyM+dd"), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\d\\d\\d\\d\\d\\d]", 
                                                                "yyyymmdd", 
                                                                "ddmmyyyy"), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\d\\d\\d\\d]", 
                                                                "yymmdd", 
                                                                "ddmmyy"), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\d\\d\\D\\D\\D\\d\\d]", 
                                                                "yyyyMMMdd", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\D\\D\\D\\d\\d\\d\\d]", 
                                                                "ddMMMyyyy", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\D\\D\\D\\d\\d]", 
                                                                "ddMMMyy", 
                                                                "yyMMMdd"), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\d\\d\\D+\\d\\d]", 
                                                                "yyyyM+dd", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\D+\\d\\d\\d\\d]", 
                                                                "ddM+yyyy", 
                                                                null), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\D+\\d\\d]", 
                                                                "yyM+dd", 
                                                                "ddM+yy"), 
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\D+\\d\\d]", 
                                                                "yyM+dd", 
                                                                "ddM+yy"),
                                                            new Tuple<string, string, string>(
                                                                "&\\[\\d\\d\\d\\d-\\d\\d-\\d\\d]", 
                                                                "yyyy-mm-dd??T00:00:00", 
                                                                null)};

        /// <summary>
        /// Pairs a display name with a unit and a signed offset written as text, such as day-1 or
        /// quarter+1; the Day entry carries an empty string instead of an offset.
        /// </summary>
        private static List<Tuple<string, string>> dateIntelligenceNamedSets = new List<Tuple<string, string>>()
                                                                                 {
                                                                                     new Tuple<string, string>("Day", String.Empty),
                                                                                     new Tuple<string, string>("Yesterday", "day-1"),
                                                                                     new Tuple<string, string>("Tomorrow", "day+1"),
                                                                                     new Tuple<string, string>("Last Week", "week-1"),
                                                                                     new Tuple<string, string>("Next Week", "week+1"),
                                                                                     new Tuple<string, string>("Seven Days Ago", "day-7"),
                                                                                     new Tuple<string, string>("Seven Days Forward", "day+7"),
                                                                                     new Tuple<string, string>("Last Month", "month-1"),
                                                                                     new Tuple<string, string>("Next Month", "month+1"),
                                                                                     new Tuple<string, string>("Last Quarter", "quarter-1"),
                                                                                     new Tuple<string, string>("Next Quarter", "quarter+1"),
                                                                                     new Tuple<string, string>("Last Semester", "semester-1"),
                                                                                     new Tuple<string, string>("Next Semester", "semester+1"),
                                                                                     new Tuple<string, string>("Last Year", "year-1"),
                                                                                     new Tuple<string, string>("Next Year", "year+1"),
                                                                                 };

        /// <summary>
        /// Named date intelligence sets list containing the name as first element and the range in date-intelligence-formatted string 
        /// as second element.
        /// </summary>
        public static List<Tuple<string, string>> DateIntelligenceNamedSets
        {
            // Returns the shared static list itself, so any change a caller makes to it is seen by
            // every other caller.
            get { return DateParsing.dateIntelligenceNamedSets; }
        }

        /// <summary>
        /// Parses a string to see if it has a given type of time period, e.g. year, month, day, and returns the format string for such a
        /// period.
        /// </summary>
        /// <param name="memberName">Member to parse.</param>
        /// <param name="dateType">The type of date that constitutes this MDX expression.</param>
        /// <returns>The format string for such a match.</returns>
        public static Tuple<string, string, string> ParsePeriod(string memberName, DateType dateType)
        {
            // Only Year, Month and Day have tables; any other DateType leaves this null, and the
            // method then returns null.
            Tuple<string, string, string>[] expressions;
            switch (dateType)
            {
                case DateType.Year:
                    expressions = yearExpressions;
                    break;
                case DateType.Month:
                    expressions = monthExpressions;
                    break;
                case DateType.Day:
                    expressions = dayExpressions;
                    break;
                default:
                    expressions = null;
                    break;
            }

            if (expressions != null)
            {
                // Tables are scanned in declaration order and the first match wins, which is why
                // the more specific patterns are listed before the looser ones. IsMatch searches
                // anywhere in the name, and a null memberName makes it throw
                // ArgumentNullException.
                foreach (var expression in expressions)
                {
                    string pattern = expression.Item1;
                    Regex regex = new Regex(pattern);
                    if (regex.IsMatch(memberName))
                    {
                        return expression;
                    }
                }
            }

            // Reached when no pattern occurs in the name, so callers must treat null as an
            // unrecognized member.
            return null;
        }

        /// <summary>
        /// Generates a <paramref name="date"/> according to the <paramref name="dayPattern"/>
        /// </summary>
        /// <param name="date">Date to generate a string for.</param>
        /// <param name="dayPattern">Pattern of the string to generate.</param>
        /// <returns>A date string for the day cube.</returns>
        public static string GenerateMemberStringFromDate(DateTime date, string dayPattern)
        {
            StringBuilder sb = new StringBuilder();

            string memberKey = DateParsing.GeneratePartialMemberStringFromDate(date, dayPattern);
            // Wraps the generated text in the key form .&[...]; for 15 March 2012 with yyyymmdd
            // the result is .&[20120315].
            sb.Append(String.Format(CultureInfo.InvariantCulture, ".&[{0}]", memberKey));

            return sb.ToString();
        }

        /// <summary>
        /// Generates a <paramref name="date"/> according to the <paramref name="pattern"/>
        /// </summary>
        /// <param name="date">Date to generate a string for.</param>
        /// <param name="pattern">Pattern of the string to generate.</param>
        /// <returns>A date String.</returns>
        public static string GeneratePartialMemberStringFromDate(DateTime date, string pattern)
        {
            // Everything up to and including the last comma is skipped, so for
            // (year),(month),yyyymmdd only yyyymmdd is read, giving 20120315. A pattern without a
            // comma is read from its start, because LastIndexOf returns -1.
            StringBuilder memberBuilder = new StringBuilder();
            // Start at Index following ',' 
            int i = pattern.LastIndexOf(',') + 1;

            // Every branch advances i by at least one, and the last branch always applies inside
            // the loop, so the loop ends after a single pass over the pattern.
            while (i < pattern.Length)
            {
                // IndexOf with a count equal to the token length can only match at position i,
                // which makes each test a prefix check. The length guard comes first because
                // IndexOf throws ArgumentOutOfRangeException when i plus the count passes the end.
                // yyyy is tried before yy so that four y's print the full year once.
                if (pattern.Length >= i + 4 && 0 <= pattern.IndexOf("yyyy", i, 4, StringComparison.Ordinal))
                {
                    memberBuilder.Append(date.Year.ToString(CultureInfo.InvariantCulture));
                    i += 4;
                }
                else if (pattern.Length >= i + 2 && 0 <= pattern.IndexOf("yy", i, 2, StringComparison.Ordinal))
                {
                    // Drops the first two characters of the invariant year text, so 2012 becomes
                    // 12.
                    memberBuilder.Append(date.Year.ToString(CultureInfo.InvariantCulture).Substring(2));
                    i += 2;
                }
                else if (pattern.Length >= i + 2 && 0 <= pattern.IndexOf("mm", i, 2, StringComparison.Ordinal))
                {
                    // Lower-case mm means the month here, zero-padded, so March gives 03.
                    string m = (date.Month < 10 ? "0" : String.Empty) + date.Month.ToString(CultureInfo.InvariantCulture);
                    memberBuilder.Append(m);
                    i += 2;
                }
                else if (pattern.Length >= i + 2 && 0 <= pattern.IndexOf("m+", i, 2, StringComparison.Ordinal))
                {
                    // m+ prints the month number without padding, so March gives 3; the + is part
                    // of the token and is consumed with it.
                    memberBuilder.Append(date.Month.ToString(CultureInfo.InvariantCulture));
                    i += 2;
                }
                else if (pattern.Length >= i + 3 && 0 <= pattern.IndexOf("MMM", i, 3, StringComparison.Ordinal))
                {
                    // Month names come from the current thread culture, not the invariant one, so
                    // MMM and M+ output depends on that culture. MMM keeps the first three
                    // characters, such as Mar from March under English, and it is tested before
                    // M+.
                    string monthString = Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
                    memberBuilder.Append(monthString.Substring(0, 3));
                    i += 3;
                }
                else if (pattern.Length >= i + 2 && 0 <= pattern.IndexOf("M+", i, 2, StringComparison.Ordinal))
                {
                    // M+ prints the whole month name, so yyyyM+dd for 15 March 2012 under English
                    // gives 2012March15.
                    string monthString = Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
                    memberBuilder.Append(monthString);
                    i += 2;
                }
                else if (pattern.Length >= i + 2 && 0 <= pattern.IndexOf("dd", i, 2, StringComparison.Ordinal))
                {
                    // The day is zero-padded to two digits, so the 5th prints as 05.
                    string d = (date.Day < 10 ? "0" : String.Empty) + date.Day.ToString(CultureInfo.InvariantCulture);
                    memberBuilder.Append(d);
                    i += 2;
                }
                else if (pattern.Length >= i + 1)
                {
                    // Any other character is copied as is, which is how separators pass through:
                    // yyyy-mm-dd??T00:00:00 for 15 March 2012 gives 2012-03-15??T00:00:00.
                    memberBuilder.Append(pattern[i]);
                    i += 1;
                }
            }

            return memberBuilder.ToString();
        }
    }
}
