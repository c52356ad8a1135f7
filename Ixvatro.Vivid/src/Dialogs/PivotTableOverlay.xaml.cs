/*
 * Code-behind for the overlay where users drop fields into the filter, slicer, column, row and
 * value zones. The view model passed in becomes the DataContext, and left mouse presses and
 * releases are forwarded to the owning WpfHost when one is set. A corner thumb resizes the host
 * control, scroll buttons scroll while something is dragged over them, and the value zone's
 * selection is copied into the view model.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for PivotTableOverlay.xaml
    /// </summary>
    public partial class PivotTableOverlay : IOwnerForm
    {
        private PivotTableOverlayViewModel _viewModel;

        public PivotTableOverlay(PivotTableOverlayViewModel viewModel)
        {
            // ViewModel is set before InitializeComponent so bindings see the DataContext while
            // the XAML loads. The F1 binding needs both the view model and the named key binding,
            // so it is set last.
            ViewModel = viewModel;
            InitializeComponent();
            F1KeyBinding.CommandParameter = ViewModel.DocumentationPath;
        }

        #region IOwnerForm Implementation

        public WpfHost OwnerForm { get; set; }

        #endregion

        public PivotTableOverlayViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (_viewModel != value)
                {
                    _viewModel = value;
                    DataContext = _viewModel;
                }
            }
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WpfHost wpfHost = OwnerForm;
            if (wpfHost != null) wpfHost.MouseLeftButtonDown(sender, e);
        }

        private void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WpfHost wpfHost = OwnerForm;
            if (wpfHost != null) wpfHost.MouseLeftButtonUp(sender, e);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The device transform turns the WPF units of the drag into device pixels. For
            // example, at 144 DPI M11 is 1.5, so a width of 300 device pixels plus a change of 20
            // gives 300 + 20 × 1.5, which is 330.
            Matrix deviceTransform = PresentationSource.FromVisual(OwnerForm.HostUserControl.WpfChild).CompositionTarget.TransformToDevice;

            OwnerForm.HostUserControl.Width = (int)Math.Max(MinWidth * deviceTransform.M11, OwnerForm.HostUserControl.Width + e.HorizontalChange * deviceTransform.M11);
            OwnerForm.HostUserControl.Height = (int)Math.Max(MinHeight * deviceTransform.M22, OwnerForm.HostUserControl.Height + e.VerticalChange * deviceTransform.M22);
        }

        private void RepeatButton_PreviewDragOver(object sender, DragEventArgs e)
        {
            var button = sender as RepeatButton;
            if (button != null)
            {
                var scrollViewer = button.CommandTarget as ScrollViewer;
                var command = button.Command as RoutedCommand;
                if (scrollViewer != null && command != null)
                {
                    // On each drag-over event this calls the ScrollViewer method named after the
                    // command, such as LineUp for ScrollBar.LineUpCommand, so the zone scrolls
                    // while a dragged field hovers over the button.
                    scrollViewer.GetType().InvokeMember(command.Name,
                        BindingFlags.InvokeMethod,
                        null,
                        scrollViewer,
                        null,
                        CultureInfo.InvariantCulture);
                }
            }
            // The event is marked handled even when the sender or its target does not match, so no
            // later handler sees this drag-over.
            e.Handled = true;
        }

        public ContextMenu GetContextMenu(string contextMenuName)
        {
            return Helper.GetContextMenu(contextMenuName, this, ViewModel);
        }

        private void valuesDropZone_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as TextBlock;
            if (cell == null)
            {
                return;
            }

            // The item template binds Tag to the item itself, so a right press makes the clicked
            // measure the SelectedItem.
            ViewModel.SelectedItem = cell.Tag as MeasureCacheViewModel;
        }

        private void valuesDropZone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is rebuilt on every change so it always mirrors the zone's full extended
            // selection, keeping only MeasureCacheViewModel items.
            ViewModel.SelectedItems.Clear();

            foreach (var selectedItem in valuesDropZone.SelectedItems)
            {
                var item = selectedItem as MeasureCacheViewModel;
                if (item != null)
                {
                    ViewModel.SelectedItems.Add(item);
                }
            }
        }
    }
}
