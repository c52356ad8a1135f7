/*
 * Stand-in for the commercial Actipro SyntaxEditor: how typed text is matched against completion
 * items.
 */
using System;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// Completion matching options.
    /// </summary>
    [Flags]
    public enum CompletionMatchOptions
    {
        /// <summary>Case-sensitive matching.</summary>
        None = 0,

        /// <summary>Matching ignores case.</summary>
        IsCaseInsensitive = 1,
    }
}
