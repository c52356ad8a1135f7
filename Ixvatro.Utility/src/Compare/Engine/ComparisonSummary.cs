/*
 * Outcome of comparing actual results with expected ones. Each difference found is reported with
 * the objects and values involved and a message; other errors met on the way are kept as text.
 * The comparison passed when Differences is empty.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Ixvatro.Utility.Compare.Engine
{
    /// <summary>
    /// Differences and other errors found by a comparison.
    /// </summary>
    public class ComparisonSummary
    {
        /// <summary>
        /// Creates an empty summary.
        /// </summary>
        public ComparisonSummary()
        {
            Differences = new List<string>();
            OtherErrors = new List<string>();
        }

        /// <summary>
        /// One formatted message per reported difference.
        /// </summary>
        public IList<string> Differences { get; private set; }

        /// <summary>
        /// Other errors met during the comparison, as text.
        /// </summary>
        public IList<string> OtherErrors { get; private set; }

        /// <summary>
        /// Reports one difference. The seven leading arguments describe what was compared and are
        /// not part of the text; the message is formatted with the arguments that follow it.
        /// </summary>
        public void Report(object left, object right, object property, object leftValue, object rightValue,
            object leftCount, object rightCount, string message, params object[] arguments)
        {
            string text = arguments == null || arguments.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, arguments);
            Differences.Add(text);
        }
    }
}
