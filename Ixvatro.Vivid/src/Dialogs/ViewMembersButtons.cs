/*
 * Names the two dialog actions: adding to the filter, or closing.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics.CodeAnalysis;
    using Ixvatro.Vivid.Model;

    public enum ViewMembersButtons
    {
        AddToFilter,
        Close
    }
}
