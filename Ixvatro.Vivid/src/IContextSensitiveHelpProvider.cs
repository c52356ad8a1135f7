/*
 * Lets an element supply the documentation path for its context-sensitive help.
 */
using System.Windows;

namespace Ixvatro.Vivid
{
    using System.Windows.Controls;

    public interface IContextSensitiveHelpProvider
    {
        string DocumentationPath { get; }
    }
}
