namespace Ixvatro.Vivid.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class ContextMenusOverlay : ResourceDictionary
    {
    }
}
