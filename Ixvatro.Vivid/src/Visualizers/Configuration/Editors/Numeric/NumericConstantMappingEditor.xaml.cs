/*
 * Provides one editor control for constant mappings of numeric values. Repeated MappingEditor
 * attributes register it for double, decimal, short, float, int and long, so each of those
 * property types finds the same control.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Numeric
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NumericConstantMappingEditor.xaml
    /// </summary>
    [MappingEditor(typeof(double), VisualPropertyMappingType.Constant)]
    [MappingEditor(typeof(decimal), VisualPropertyMappingType.Constant)]
    [MappingEditor(typeof(short), VisualPropertyMappingType.Constant)]
    [MappingEditor(typeof(float), VisualPropertyMappingType.Constant)]
    [MappingEditor(typeof(int), VisualPropertyMappingType.Constant)]
    [MappingEditor(typeof(long), VisualPropertyMappingType.Constant)]
    public partial class NumericConstantMappingEditor : UserControl
    {
        public NumericConstantMappingEditor()
        {
            // Loads the control's XAML markup.
            InitializeComponent();
        }
    }
}
