/*
 * Starts a drag of the given data through the shared DragAndDrop helper and, when that call
 * returns true, deletes the data if it is a ViewModelBase.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.ViewModel
{
    public static class ViewModelDragAndDropHelper
    {
        /// <summary>
        /// Helper method which begins drag and drop on a <see cref="ViewModelBase"/> and in the case that the drop target is
        /// external to the application - removes this item using so it behaves in a similar manor to moving a window within the desktop.
        /// </summary>
        public static void DoDragDrop(MouseEventArgs e, DependencyObject dependencyObject, object data)
        {
            // Data that is not a ViewModelBase is left untouched whatever the drag result.
            if (Ixvatro.Windows.Controls.DragAndDrop.DragAndDrop.DoDragDrop(e, dependencyObject, data))
            {
                var viewModel = data as ViewModelBase;
                if (viewModel != null)
                    viewModel.Delete();
            }
        }
    }
}
