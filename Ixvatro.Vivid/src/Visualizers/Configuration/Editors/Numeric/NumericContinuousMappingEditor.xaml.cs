/*
 * Provides a single editor for continuous mappings of the common numeric types. Each MappingEditor
 * attribute registers the same control for one of double, float, decimal, int, long or short. All
 * six types therefore share this one view.
 */
using System.Windows.Controls;
using Ixvatro.Vivid.Visualizers.Configuration;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Numeric
{
    /// <summary>
    /// Interaction logic for NumericContinuousMappingEditor.xaml
    /// </summary>
    [MappingEditor(typeof(double), VisualPropertyMappingType.Continuous)]
    [MappingEditor(typeof(float), VisualPropertyMappingType.Continuous)]
    [MappingEditor(typeof(decimal), VisualPropertyMappingType.Continuous)]
    [MappingEditor(typeof(int), VisualPropertyMappingType.Continuous)]
    [MappingEditor(typeof(long), VisualPropertyMappingType.Continuous)]
    [MappingEditor(typeof(short), VisualPropertyMappingType.Continuous)]
    public partial class NumericContinuousMappingEditor : UserControl
    {       
        public NumericContinuousMappingEditor()
        {
            InitializeComponent();
        }
    }
}
