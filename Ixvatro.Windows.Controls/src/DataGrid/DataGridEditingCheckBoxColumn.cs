/*
 * A checkbox grid column whose editing checkbox commits the cell edit each time it is checked or
 * unchecked, so the row item gets the new value at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.DataGrid
{
    public class DataGridEditingCheckBoxColumn : DataGridCheckBoxColumn
    {
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CommitCellEdit((FrameworkElement)sender);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CommitCellEdit((FrameworkElement)sender);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // The base element is cast to CheckBox, the type DataGridCheckBoxColumn generates;
            // each generated element gets its own handlers.
            var editingElement = (CheckBox) base.GenerateEditingElement(cell, dataItem);
            editingElement.Checked += CheckBox_Checked;
            editingElement.Unchecked += CheckBox_Unchecked;
            return editingElement;
        }
    }
}
