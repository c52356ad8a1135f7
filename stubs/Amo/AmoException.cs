/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the error of a
 * management operation.
 */
namespace Microsoft.AnalysisServices
{
    using System;

    /// <summary>
    /// An error of a management operation.
    /// </summary>
    [Serializable]
    public class AmoException : Exception
    {
        /// <summary>
        /// Creates the error with its message.
        /// </summary>
        public AmoException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the error with its message and cause.
        /// </summary>
        public AmoException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
