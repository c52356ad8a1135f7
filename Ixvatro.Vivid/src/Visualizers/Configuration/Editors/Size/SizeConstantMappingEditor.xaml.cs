/*
 * Code-behind for a WPF user control that the attribute registers as the constant-value mapping
 * editor for Size properties; it only loads its markup.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Size
{
    [MappingEditor(typeof(System.Windows.Size), VisualPropertyMappingType.Constant)]
    public partial class SizeConstantMappingEditor : System.Windows.Controls.UserControl
    {
        public SizeConstantMappingEditor()
        {
            this.InitializeComponent();
        }
    }
}
