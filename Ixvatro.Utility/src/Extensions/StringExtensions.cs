/*
 * String checks written as extension methods, so they read naturally on a value that may be null.
 */
namespace Ixvatro.Utility.Extensions
{
    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the string is null, empty or only white space.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
