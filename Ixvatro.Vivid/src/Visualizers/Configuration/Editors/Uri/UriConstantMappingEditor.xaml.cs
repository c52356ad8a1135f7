/*
 * Provides the editor control that the MappingEditor attribute registers for constant mappings of
 * Uri values.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Uri
{
    /// <summary>
    /// Interaction logic for UriConstantMappingEditor.xaml
    /// </summary>
    [MappingEditor(typeof(System.Uri), VisualPropertyMappingType.Constant)]
    public partial class UriConstantMappingEditor
    {
        public UriConstantMappingEditor()
        {
            // Loads the control's XAML markup.
            InitializeComponent();
        }
    }
}
