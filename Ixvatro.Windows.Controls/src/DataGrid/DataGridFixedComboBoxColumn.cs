/*
 * A combo-box column that reapplies its own ItemsSource binding to every generated display and
 * editing element, so the binding resolves against each cell's data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.DataGrid
{
  public class DataGridFixedComboBoxColumn : DataGridComboBoxColumn
  {
    protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
    {
      FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
      CopyItemsSource(element);
      return element;
    }

    protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
    {
      FrameworkElement element = base.GenerateElement(cell, dataItem);
      CopyItemsSource(element);
      return element;
    }

    /// <summary>
    /// Requires the column's ItemsSource to be set as a Binding; otherwise GetBinding returns null
    /// and SetBinding rejects it.
    /// </summary>
    private void CopyItemsSource(FrameworkElement element)
    {
      BindingOperations.SetBinding(element, ItemsControl.ItemsSourceProperty, BindingOperations.GetBinding(this, ItemsControl.ItemsSourceProperty));
    }
  }
}
