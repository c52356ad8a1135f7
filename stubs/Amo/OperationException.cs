/*
 * Stand-in for AMO, Analysis Management Objects (Microsoft.AnalysisServices): the error the
 * server reports when an operation on it fails.
 */
namespace Microsoft.AnalysisServices
{
    using System;

    /// <summary>
    /// The error of a failed server operation.
    /// </summary>
    [Serializable]
    public class OperationException : AmoException
    {
        /// <summary>
        /// Creates the error with its message.
        /// </summary>
        public OperationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the error with its message and cause.
        /// </summary>
        public OperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
