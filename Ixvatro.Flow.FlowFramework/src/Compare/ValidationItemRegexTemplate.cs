/*
 * Scores how closely a ValidationItem matches an expected shape. Text fields are tested against
 * optional regular expressions, Severity is compared exactly, and Line and Offset are compared
 * exactly only when positive. CheckRegexMatch counts how many fields the template tests and how
 * many of those match, and returns both numbers so the caller can rank candidates. ToString lists
 * only the fields the template actually tests, so two templates can be told apart in output.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Tuples;

namespace Ixvatro.Flow.FlowFramework.Compare
{	
    public class ValidationItemRegexTemplate
	{		
		#region Properties        
        public string FileNamePattern { get; set; }
        public string FilePathPattern { get; set; }
        public string InvalidItemNamePattern { get; set; }
        /// <summary>
        /// Null, zero or negative means line is not tested; ValidationItem uses -1 for an unknown
        /// position.
        /// </summary>
        public int? Line { get; set; }
        public string MessagePattern { get; set; }
        public int? Offset { get; set; }
        public string PropertyNamePattern { get; set; }
        public string RecommendationPattern { get; set; }
        /// <summary>
        /// Used for every pattern test; the parameterless constructor leaves it as
        /// RegexOptions.None (case-sensitive), while the nine-argument constructor passes
        /// IgnoreCase.
        /// </summary>
        public RegexOptions RegexOptions { get; set; }
        /// <summary>
        /// Always compared, so every score has at least one expected field and never comes back as
        /// (0, 0).
        /// </summary>
        public Severity Severity { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the ValidationItemRegExTemplate class.
        /// </summary>
        public ValidationItemRegexTemplate()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ValidationItemRegExTemplate class.
        /// </summary>
        /// <param name="invalidItemNamePattern">Name of the invalid item.</param>
        /// <param name="propertyNamePattern">Name of the property.</param>
        /// <param name="messagePattern">Message regex.</param>
        /// <param name="recommendationPattern">Recommendation regex.</param>
        /// <param name="severity">Severity.</param>
        /// <param name="fileNamePattern">The file name related to the item.</param>
        /// <param name="filePathPattern">The file path related to the item.</param>
        /// <param name="line">The line this item relates to.</param>
        /// <param name="offset">The offset this item relates to.</param>
        public ValidationItemRegexTemplate(string invalidItemNamePattern, string propertyNamePattern, string messagePattern, string recommendationPattern, Severity severity, string fileNamePattern, string filePathPattern, int? line, int? offset)
            : this(invalidItemNamePattern, propertyNamePattern, messagePattern, recommendationPattern, severity, fileNamePattern, filePathPattern, line, offset, RegexOptions.IgnoreCase)
        {
        }

		/// <summary>
        /// Initializes a new instance of the ValidationItemRegExTemplate class.
		/// </summary>
		/// <param name="invalidItemNamePattern">Name of the invalid item.</param>
		/// <param name="propertyNamePattern">Name of the property.</param>
		/// <param name="messagePattern">Message regex.</param>
		/// <param name="recommendationPattern">Recommendation regex.</param>
		/// <param name="severity">Severity.</param>
		/// <param name="fileNamePattern">The file name related to the item.</param>
        /// <param name="filePathPattern">The file path related to the item.</param>
        /// <param name="line">The line this item relates to.</param>
        /// <param name="offset">The offset this item relates to.</param>		
		public ValidationItemRegexTemplate(string invalidItemNamePattern, string propertyNamePattern, string messagePattern, string recommendationPattern, Severity severity, string fileNamePattern, string filePathPattern, int? line, int? offset, RegexOptions regexOptions)
		{
            FileNamePattern = fileNamePattern;
            FilePathPattern = filePathPattern;
            InvalidItemNamePattern = invalidItemNamePattern;
            Line = line;
            MessagePattern = messagePattern;
            Offset = offset;
            RegexOptions = regexOptions;
            PropertyNamePattern = propertyNamePattern;
			RecommendationPattern = recommendationPattern;
			Severity = severity;
		}
		#endregion

		/// <summary>
		/// Returns (fields tested, fields matched). For example, a template with only
		/// MessagePattern "timeout" and Severity Error, checked against an item with Message
		/// "Connection timeout" and Severity Warning, tests two fields and matches one, giving (2,
		/// 1). A perfect match has both numbers equal.
		/// </summary>
		public Tuple<int, int> CheckRegexMatch(ValidationItem target)
		{
            int expectedCount = 0;
            int matchCount = 0;

            // InvalidItem is matched against its ToString text, since CheckRegexMatch converts
            // whatever object it receives.
            CheckRegexMatch(target.InvalidItem, InvalidItemNamePattern, ref expectedCount, ref matchCount);
			CheckRegexMatch(target.PropertyName, PropertyNamePattern, ref expectedCount, ref matchCount);
			CheckRegexMatch(target.Message, MessagePattern, ref expectedCount, ref matchCount);
			CheckRegexMatch(target.Recommendation, RecommendationPattern, ref expectedCount, ref matchCount);			
			CheckRegexMatch(target.FileName, FileNamePattern, ref expectedCount, ref matchCount);
            CheckRegexMatch(target.FilePath, FilePathPattern, ref expectedCount, ref matchCount);			
            CheckExactMatch(target.Severity, Severity, ref expectedCount, ref matchCount);			
            if (Line != null && Line > 0) CheckExactMatch(target.Line, Line.Value, ref expectedCount, ref matchCount);            
            if (Offset != null && Offset > 0) CheckExactMatch(target.Offset, Offset.Value, ref expectedCount, ref matchCount);

            // There are 9 fields that can potentially count
			return new Tuple<int, int>(expectedCount, matchCount);
		}

        public override string ToString()
        {
            // Severity is always printed, and each other field appears as "Name=value;" only when
            // set, e.g. "Severity=Error;Message=timeout;Line=12;".
            return string.Format(CultureInfo.InvariantCulture, "Severity={0};{1}{2}{3}{4}{5}{6}{7}{8}", Severity, 
                InvalidItemNamePattern.IsNullOrWhiteSpace() ? string.Empty : string.Format(CultureInfo.InvariantCulture, "InvalidItemName={0};", InvalidItemNamePattern),
                PropertyNamePattern.IsNullOrWhiteSpace() ? string.Empty : string.Format(CultureInfo.InvariantCulture, "PropertyName={0};", PropertyNamePattern),
                MessagePattern.IsNullOrWhiteSpace() ? string.Empty : string.Format(CultureInfo.InvariantCulture, "Message={0};", MessagePattern),
                RecommendationPattern.IsNullOrWhiteSpace() ? string.Empty : string.Format(CultureInfo.InvariantCulture, "Recommendation={0};", RecommendationPattern),
                FileNamePattern.IsNullOrWhiteSpace() ? string.Empty : string.Format(CultureInfo.InvariantCulture, "FileName={0};", FileNamePattern),
                FilePathPattern.IsNullOrWhiteSpace() ? string.Empty : string.Format(CultureInfo.InvariantCulture, "FilePath={0};", FilePathPattern),                
                Line.HasValue && Line.Value > 0 ? string.Format(CultureInfo.InvariantCulture, "Line={0};", Line) : string.Empty,
                Offset.HasValue && Offset.Value > 0 ? string.Format(CultureInfo.InvariantCulture, "Offset={0};", Offset) : string.Empty);
        }

        /// <summary>
        /// Increments the expected count even when a value is null, so a null on either side counts
        /// as a tested field that missed. Equals on the boxed values compares enum and int values,
        /// not references, because both sides have the same type at every call.
        /// </summary>
        private static void CheckExactMatch(object leftData, object rightData, ref int expectedCount, ref int matchCount)
		{
			++expectedCount;

            if (leftData != null && rightData != null)
            {
                matchCount += leftData.Equals(rightData) ? 1 : 0;
            }
		}

		/// <summary>
		/// A blank pattern drops the field from the score entirely rather than counting as a miss.
		/// Null data with a real pattern counts as a miss. Regex.IsMatch succeeds on a match
		/// anywhere in the text unless the pattern is anchored, and it throws ArgumentException for
		/// a malformed pattern.
		/// </summary>
		private void CheckRegexMatch(object data, string pattern, ref int expectedCount, ref int matchCount)
		{
			bool testRegexMatch = !pattern.IsNullOrWhiteSpace();
			if (testRegexMatch)
			{
				++expectedCount;
                matchCount += data != null && Regex.IsMatch(data.ToString(), pattern, RegexOptions) ? 1 : 0;
			}
		}
	}
}
