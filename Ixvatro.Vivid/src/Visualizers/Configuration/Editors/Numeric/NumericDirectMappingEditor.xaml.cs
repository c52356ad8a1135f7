/*
 * Code-behind for a WPF editor whose markup holds a single combo box; the attributes register it
 * as the direct mapping editor for decimal, long, double, int, short and float values, and the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Numeric
{
    [MappingEditor(typeof(decimal), VisualPropertyMappingType.Direct)]
    [MappingEditor(typeof(long), VisualPropertyMappingType.Direct)]
    [MappingEditor(typeof(double), VisualPropertyMappingType.Direct)]
    [MappingEditor(typeof(int), VisualPropertyMappingType.Direct)]
    [MappingEditor(typeof(short), VisualPropertyMappingType.Direct)]
    [MappingEditor(typeof(float), VisualPropertyMappingType.Direct)]
    public partial class NumericDirectMappingEditor
    {
        public NumericDirectMappingEditor()
        {
            InitializeComponent();
        }
    }
}
