/*
 * A WPF user control, tagged by its attribute for continuous Color mappings, whose constructor
 * only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Color
{
    /// <summary>
    /// Interaction logic for ColorContinuousMappingEditor.xaml
    /// </summary>
    [MappingEditor(typeof(System.Windows.Media.Color), VisualPropertyMappingType.Continuous)]
    public partial class ColorContinuousMappingEditor : UserControl
    {
        public ColorContinuousMappingEditor()
        {
            // Builds the XAML tree and fills the named fields, such as minColorGrid; before this
            // call they stay null.
            this.InitializeComponent();
        }
    }
}
