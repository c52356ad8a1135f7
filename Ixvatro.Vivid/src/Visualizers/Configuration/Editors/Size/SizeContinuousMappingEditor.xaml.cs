/*
 * Provides the editor for continuous mappings of Size values, which the MappingEditor attribute
 * ties to that type and mapping kind.
 */
using System.Windows.Controls;
using Ixvatro.Vivid.Visualizers.Configuration;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Size
{
    /// <summary>
    /// Interaction logic for SizeContinuousMappingEditor.xaml
    /// </summary>
    [MappingEditor(typeof(System.Windows.Size), VisualPropertyMappingType.Continuous)]
    public partial class SizeContinuousMappingEditor : UserControl
    {
       
        public SizeContinuousMappingEditor()
        {
            InitializeComponent();
        }     
    }
}
