/*
 * Code-behind for an editor that builds discrete mappings from source values to colours on the
 * VisualPropertyMapping set as DataContext. Add and Remove change its DiscreteMappings collection,
 * which the grid shows through binding. A cell preview handler lets a single click focus and
 * select an editable cell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Color
{
    /// <summary>
    /// Interaction logic for ColorDiscreteMappingEditor.xaml
    /// </summary>
    [MappingEditor(typeof(System.Windows.Media.Color), VisualPropertyMappingType.Discrete)]
    public partial class ColorDiscreteMappingEditor
    {
        public ColorDiscreteMappingEditor()
        {
            InitializeComponent();
        }

        private void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            var visualPropertyMapping = DataContext as VisualPropertyMapping;
            // The new pair is tied to the owning mapping and starts with source 0 and target blue
            // until the user edits it in the grid.
            var mapping = new PropertyMappingPair(visualPropertyMapping);
            mapping.Source = 0d;
            mapping.Target = Colors.Blue;
            visualPropertyMapping.DiscreteMappings.Add(mapping);
        }

        private void RemoveButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The grid is bound to DiscreteMappings, so its selected item is one of that
            // collection's pairs.
            var mapping = mappingsListView.SelectedItem as PropertyMappingPair;

            var visualPropertyMapping = DataContext as VisualPropertyMapping;
            visualPropertyMapping.DiscreteMappings.Remove(mapping);
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                // The cell is focused first, then selected according to the grid's selection unit:
                // the cell itself when cells can be selected, otherwise its whole row.
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                var dataGrid = Helper.FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        var row = Helper.FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }
    }
}
