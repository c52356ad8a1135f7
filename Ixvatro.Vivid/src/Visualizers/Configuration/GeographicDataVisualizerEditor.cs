/*
 * The data mapping editor pane. It shows the configuration of the map whose host control on the
 * sheet was activated last: the dimension that gives the geography, the pushpin type, and for each
 * pushpin property its mapping kind, its measure and the editor that suits the property's type and
 * mapping kind. Editors are found by their MappingEditor attributes; a new mapping kind brings up
 * the matching editor. With no map activated the pane is empty.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Pane editing the data mappings of the last activated map.
    /// </summary>
    public class GeographicDataVisualizerEditor : UserControl
    {
        private static readonly DependencyPropertyDescriptor MappingTypeDescriptor =
            DependencyPropertyDescriptor.FromProperty(VisualPropertyMapping.VisualPropertyMappingTypeProperty, typeof(VisualPropertyMapping));

        private readonly ContextManager _contextManager;
        private readonly StackPanel _mappingsPanel = new StackPanel();
        private VisualizerConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeographicDataVisualizerEditor"/> class.
        /// </summary>
        /// <param name="contextManager">The context manager that records the last activated map.</param>
        public GeographicDataVisualizerEditor(ContextManager contextManager)
        {
            _contextManager = contextManager;

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Geography" });
            panel.Children.Add(BoundComboBox("AvailableGeographyDimensions", "GeographyDimension", "Caption"));
            panel.Children.Add(new TextBlock { Text = "Pushpin Type" });
            panel.Children.Add(BoundComboBox("AvailableDataPushpinTypes", "DataPushpinType", "Name"));
            panel.Children.Add(_mappingsPanel);
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

            _contextManager.PropertyChanged += ContextManager_PropertyChanged;
            ShowConfiguration();
        }

        private void ContextManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastActivatedWpfHostControl")
            {
                ShowConfiguration();
            }
        }

        /// <summary>
        /// Switches the pane to the configuration of the last activated map, if any.
        /// </summary>
        private void ShowConfiguration()
        {
            if (_configuration != null)
            {
                _configuration.VisualPropertyMappings.CollectionChanged -= VisualPropertyMappings_CollectionChanged;
            }

            WpfHostControl hostControl = _contextManager.LastActivatedWpfHostControl;
            var overlay = hostControl == null ? null : hostControl.WpfChild as GeographicDataVisualizerOverlay;
            _configuration = overlay == null ? null : overlay.VisualizerConfigurationManager;
            DataContext = _configuration;

            if (_configuration != null)
            {
                _configuration.VisualPropertyMappings.CollectionChanged += VisualPropertyMappings_CollectionChanged;
            }

            ShowMappings();
        }

        private void VisualPropertyMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowMappings();
        }

        /// <summary>
        /// Builds one block for each mapping: its name, its mapping kind, its measure and its
        /// editor.
        /// </summary>
        private void ShowMappings()
        {
            _mappingsPanel.Children.Clear();
            if (_configuration == null)
            {
                return;
            }

            foreach (VisualPropertyMapping mapping in _configuration.VisualPropertyMappings)
            {
                var editorHost = new ContentControl { Content = CreateEditor(mapping) };
                VisualPropertyMapping currentMapping = mapping;
                MappingTypeDescriptor.AddValueChanged(mapping, (sender, e) => editorHost.Content = CreateEditor(currentMapping));

                var block = new StackPanel { DataContext = mapping, Margin = new Thickness(0, 6, 0, 0) };
                block.Children.Add(new TextBlock { Text = mapping.Name, FontWeight = FontWeights.Bold });
                block.Children.Add(BoundComboBox("AvailableVisualPropertyMappingTypes", "VisualPropertyMappingType", null));
                block.Children.Add(BoundComboBox("VisualizerConfigurationManager.AvailableMeasures", "MeasureCache", "Caption"));
                block.Children.Add(editorHost);
                _mappingsPanel.Children.Add(block);
            }
        }

        /// <summary>
        /// The editor registered for the mapping's target type and mapping kind, bound to the
        /// mapping, or null when none is registered.
        /// </summary>
        private static FrameworkElement CreateEditor(VisualPropertyMapping mapping)
        {
            var wanted = new MappingEditorAttribute(mapping.TargetTypeName, mapping.VisualPropertyMappingType);
            Type editorType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(type =>
                typeof(FrameworkElement).IsAssignableFrom(type) &&
                type.GetCustomAttributes(typeof(MappingEditorAttribute), false).Contains(wanted));

            if (editorType == null)
            {
                return null;
            }

            var editor = (FrameworkElement)Activator.CreateInstance(editorType);
            editor.DataContext = mapping;
            return editor;
        }

        private static ComboBox BoundComboBox(string itemsPath, string selectedPath, string displayMemberPath)
        {
            var comboBox = new ComboBox { DisplayMemberPath = displayMemberPath };
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(selectedPath) { Mode = BindingMode.TwoWay });
            return comboBox;
        }
    }
}
