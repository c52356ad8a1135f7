/*
 * Place where shared helpers report problems, such as a file or assembly that cannot be found,
 * without knowing the kind of reporter the program uses.
 */
using System;

namespace Ixvatro.Utility.Validation
{
    /// <summary>
    /// Receives the errors found by shared helpers.
    /// </summary>
    public interface IReporter
    {
        /// <summary>
        /// True once an error has been reported.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Reports an error at a position of a file.
        /// </summary>
        void ReportError(string fileName, string filePath, int line, int offset, Exception exception, string message, string recommendation);
    }
}
