/*
 * Error in the syntax of a template, with the place in the template where it was found.
 */
using System;
using Mono.TextTemplating;

namespace Ixvatro.Utility.TextTemplating.Engine.Tokens
{
    /// <summary>
    /// A template that cannot be parsed.
    /// </summary>
    [Serializable]
    public class ParserException : Exception
    {
        /// <summary>
        /// Creates the error with its message and place.
        /// </summary>
        public ParserException(string message, Location location)
            : base(message)
        {
            Location = location;
        }

        /// <summary>
        /// File, line and column of the error.
        /// </summary>
        public Location Location { get; private set; }
    }
}
