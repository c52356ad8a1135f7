/*
 * Backs the cube browser panel. It attaches a CubeCacheViewModel as data context and turns
 * selection events from the measure and dimension trees into a name-keyed multi-selection on that
 * view model. It also passes filter text, smart-filter toggles and the overlay switch on to it.
 * Right-click, expand and collapse all end in TreeViewItem_Selected by selecting the item under
 * the pointer. Mouse enter and move together put a placeholder item into a tree that shows nothing
 * and remove it about half a second later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    public partial class PivotTableEditor : System.Windows.Controls.UserControl, IContextSensitiveHelpProvider, System.ComponentModel.INotifyPropertyChanged
    {
        public string DocumentationPath
        {
            get
            {
                return "UsingVividsEnhancedPivotTableFeatures.html";
            }
        }

        public PivotTableEditor()
        {
            this.InitializeComponent();

            // F1KeyBinding exists only after InitializeComponent has run, so the help page name is
            // attached here.
            this.F1KeyBinding.CommandParameter = this.DocumentationPath;
        }

        /// <summary>
        /// Held per instance, so each instance's getter returns the view model assigned to it,
        /// which is also its DataContext.
        /// </summary>
        CubeCacheViewModel _viewModel;

        public CubeCacheViewModel ViewModel 
        { 
            get
            {
                return _viewModel;
            }
            set
            {
                if (value != _viewModel)
                {
                    // Runs before the field is replaced, so the overlay is switched off on the
                    // outgoing view model; if it was already off, the setter does nothing.
                    if(value == null)
                        this.OverlayVisibility = false;
                    if (_viewModel != null)
                        _viewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                    _viewModel = value;
                    this.DataContext = _viewModel;
                    if (_viewModel != null)
                        this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Reruns the matching filter whenever the bound filter text changes, which with
        /// UpdateSourceTrigger=PropertyChanged in the markup is on every keystroke.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DimensionFilterText")
                this.ViewModel.FilterDimensions(this.ViewModel.DimensionFilterText);
            if(e.PropertyName == "MeasureFilterText")
                this.ViewModel.FilterMeasures(this.ViewModel.MeasureFilterText);
        }

        private bool _overlayVisibility;
        public bool OverlayVisibility 
        {
            get
            {
                return _overlayVisibility;
            }
            set
            {
                if (value != _overlayVisibility)
                {
                    _overlayVisibility = value;
                    // Pushes the state to the view model before raising the change, so the bound
                    // toggle button and the pivot table overlay stay in step; a ViewModel must
                    // already be set.
                    ViewModel.SetPivotTableOverlayVisibility(_overlayVisibility);
                    this.OnPropertyChanged("OverlayVisibility");
                }
            }
        }

        public static System.Windows.Controls.Primitives.PlacementMode GetMenuPlacement(DependencyObject obj)
        {
            return (System.Windows.Controls.Primitives.PlacementMode)obj.GetValue(MenuPlacementProperty);
        }

        public static void SetMenuPlacement(DependencyObject obj, System.Windows.Controls.Primitives.PlacementMode value)
        {
            obj.SetValue(MenuPlacementProperty, value);
        }

        /// <summary>
        /// Inheritable attached property with a default of Bottom: set on a container, it flows
        /// down to nested MenuItems, and each change retargets the popup of any MenuItem it
        /// reaches.
        /// </summary>
        public static readonly DependencyProperty MenuPlacementProperty = DependencyProperty.RegisterAttached("MenuPlacement",
                typeof(System.Windows.Controls.Primitives.PlacementMode), typeof(PivotTableEditor),
                    new FrameworkPropertyMetadata(System.Windows.Controls.Primitives.PlacementMode.Bottom, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnMenuPlacementChanged)));

        private static void OnMenuPlacementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MenuItem menuItem = o as MenuItem;
            if (menuItem != null)
            {
                // The popup is part of the MenuItem template, which only exists once the item is
                // loaded, so before that the placement is applied from a Loaded handler.
                if (menuItem.IsLoaded)
                {
                    SetPopupPlacement(menuItem, (System.Windows.Controls.Primitives.PlacementMode)e.NewValue);
                }
                else
                {
                    menuItem.Loaded += delegate { SetPopupPlacement(menuItem, (System.Windows.Controls.Primitives.PlacementMode)e.NewValue); };
                }
            }
        }

        private static void SetPopupPlacement(MenuItem menuItem, System.Windows.Controls.Primitives.PlacementMode placementMode)
        {
            Popup popup = menuItem.Template.FindName("PART_Popup", menuItem) as Popup;
            if (popup != null)
            {
                popup.Placement = placementMode;
            }
        }

        /// <summary>
        /// Builds ViewModel.SelectedItems, keyed by item Name. Without Ctrl the selection is reset
        /// to the clicked item. With Ctrl an unselected item is added and a selected one is
        /// removed, except while the right button is down, so opening a menu on a selected item
        /// keeps the selection.
        /// </summary>
        void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;

            // At the top level the container's owner is the TreeView itself, so the cast yields
            // null and SelectedItemParent is cleared.
            TreeViewItem tviParent = ItemsControl.ItemsControlFromItemContainer(tvi) as TreeViewItem;

            this.ViewModel.SelectedItem = tvi == null ? null : tvi.Header as CubeItemCacheViewModel; 
            this.ViewModel.SelectedItemParent = tviParent == null ? null : tviParent.Header as CubeItemCacheViewModel; 

            if (this.ViewModel.SelectedItem != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    TreeViewItem tmpTvi;

                    if (this.ViewModel.SelectedItems.TryGetValue(this.ViewModel.SelectedItem.Name, out tmpTvi))
                    {
                        if (Mouse.RightButton != MouseButtonState.Pressed)
                        {
                            this.ViewModel.SelectedItems.Remove(this.ViewModel.SelectedItem.Name);

                            // When a Ctrl-removal leaves one item, for example {A, B} minus B, A
                            // becomes the current item again together with its parent.
                            if (this.ViewModel.SelectedItems.Count == 1)
                            {
                                foreach (TreeViewItem tviTmp in this.ViewModel.SelectedItems.Values)
                                {
                                    this.ViewModel.SelectedItem = tviTmp.Header as CubeItemCacheViewModel;
                                    tviParent = ItemsControl.ItemsControlFromItemContainer(tviTmp) as TreeViewItem;
                                    this.ViewModel.SelectedItemParent = tviParent == null ? null : tviParent.Header as CubeItemCacheViewModel;

                                    break;
                                }
                            }

                            // Removing the last item clears every current selection and refreshes
                            // the ribbon's perspective buttons straight away.
                            if (this.ViewModel.SelectedItems.Count == 0)
                            {
                                this.ViewModel.SelectedItem = null;
                                this.ViewModel.SelectedItemParent = null;
                                this.ViewModel.SelectedMeasureItem = null;
                                this.ViewModel.SelectedDimensionItem = null;
                                this.ViewModel.SelectedItemsChanged();

                                Globals.Ribbons.VividRibbon.EnableDisablePerspectivesButtons(VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable);
                            }
                        }
                    }
                    else
                    {
                        this.ViewModel.SelectedItems.Add(this.ViewModel.SelectedItem.Name, tvi);
                    }
                }
                else
                {
                    this.ViewModel.SelectedItems.Clear();
                    this.ViewModel.SelectedItems.Add(this.ViewModel.SelectedItem.Name, tvi);
                }

                this.ViewModel.SelectedItemsChanged();
            }

            TreeView treeView = sender as TreeView;

            if (treeView == null)
                return;
            // The tree that raised the event decides whether the item is stored as the current
            // measure or dimension; Ctrl-selection can span both trees.
            if (treeView.Name == "measureListView")
                this.ViewModel.SelectedMeasureItem = this.ViewModel.SelectedItem;
            if (treeView.Name == "dimensionListView")
                this.ViewModel.SelectedDimensionItem = this.ViewModel.SelectedItem;

            // WPF raises Selected only when the selection changes, so clearing IsSelected lets a
            // later click on the same item raise it again.
            tvi.IsSelected = false;
            Globals.Ribbons.VividRibbon.EnableDisablePerspectivesButtons(VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable);
        }

        private void measureFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.ViewModel == null)
                return;
            this.ViewModel.FilterMeasures(this.ViewModel.MeasureFilterText);
        }

        private void dimensionFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.ViewModel == null)
                return;
            this.ViewModel.FilterDimensions(this.ViewModel.DimensionFilterText);
        }

        /// <summary>
        /// Reports both the dimension and measure lists as changed; Unchecked is routed here too.
        /// </summary>
        private void autoFilterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;
            this.ViewModel.ChangeNotifyDimensions();
            this.ViewModel.ChangeNotifyMeasures();
        }

        private void autoFilterCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.autoFilterCheckBox_Checked(sender, e);
        }

        /// <summary>
        /// Selects the tree item under a right-click in the preview phase, so TreeViewItem_Selected
        /// runs with the right button down.
        /// </summary>
        void TreeViewMouseRightButtonDown_Click(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = Ixvatro.Windows.Controls.WpfHelper.GetVisualTreeAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);

            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Wired to both Expanded and Collapsed, so toggling a node also selects it and goes
        /// through TreeViewItem_Selected.
        /// </summary>
        void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            tvi.IsSelected = true;
        }

        /// <summary>
        /// Wired to both trees: every left press hands the view model to MouseHook and shows the
        /// filter slicer.
        /// </summary>
        private void dimensionListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utility.MouseHook.CubeCacheViewModel = ViewModel;
            Utility.MouseHook.ChangeFilterSlicerVisibility(Visibility.Visible);
        }

        /// <summary>
        /// A scroll extent under half a unit means the tree lays out nothing, so the view model's
        /// dummy item goes into that collection. HasCheckedExtentHeight is set only when a dummy is
        /// added, so the check repeats on each entry until one is.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            CubeCacheViewModel cacheViewModel = this.ViewModel;
            if (cacheViewModel == null || cacheViewModel.CubeCache == null || cacheViewModel.HasCheckedExtentHeight)
                return;

            ScrollViewer svDimension = Ixvatro.Windows.Controls.WpfHelper.GetVisualChild<ScrollViewer>(dimensionListView);

            if (svDimension.ExtentHeight < .5)
            {
                cacheViewModel.CubeCache.Dimensions.Add(cacheViewModel.DummyDimensionModel);
                cacheViewModel.HasCheckedExtentHeight = true;
            }

            ScrollViewer svMeasure = Ixvatro.Windows.Controls.WpfHelper.GetVisualChild<ScrollViewer>(measureListView);

            if (svMeasure.ExtentHeight < .5)
            {
                cacheViewModel.CubeCache.Measures.Add(cacheViewModel.DummyMeasureGroupModel);
                cacheViewModel.HasCheckedExtentHeight = true;
            }
        }

        /// <summary>
        /// Does no work; sleeping on a pool thread only delays the completion handler by 500 ms.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// A BackgroundWorker started from the UI thread raises RunWorkerCompleted on that thread,
        /// so the bound collection is changed there.
        /// </summary>
        void backgroundWorker_RunWorkerCompletedDimensions(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ViewModel.CubeCache.Dimensions.Remove(this.ViewModel.DummyDimensionModel);
        }
        void backgroundWorker_RunWorkerCompletedMeasures(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ViewModel.CubeCache.Measures.Remove(this.ViewModel.DummyMeasureGroupModel);
        }

        /// <summary>
        /// While a dummy is still present, every mouse move starts another worker, so several moves
        /// before removal start several workers.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            CubeCacheViewModel cacheViewModel = this.ViewModel;

            if (cacheViewModel != null && cacheViewModel.CubeCache != null && 
                cacheViewModel.CubeCache.Dimensions != null && cacheViewModel.CubeCache.Dimensions.Contains(cacheViewModel.DummyDimensionModel))
            {
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompletedDimensions);
                backgroundWorker.RunWorkerAsync();
            }

            if (cacheViewModel != null && cacheViewModel.CubeCache != null &&
                cacheViewModel.CubeCache.Measures != null && cacheViewModel.CubeCache.Measures.Contains(cacheViewModel.DummyMeasureGroupModel))
            {
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompletedMeasures);
                backgroundWorker.RunWorkerAsync();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
