/*
 * Runs drag and drop between item lists through one shared instance. Attached properties turn an
 * ItemsControl into a drag source or a Control into a drop target, and their change handlers hook
 * that instance's mouse and drag events. A left-button press records the source list, its hosting
 * UserControl, the start point and the item under the pointer. A large enough move then starts a
 * blocking DoDragDrop, during which the target handlers work out an insertion index, check whether
 * the item type is allowed, and move a floating preview and an insertion marker. On drop the item
 * is checked against region rules, then moved between lists, pivot layout regions or virtual
 * dimensions, or reordered among folders, and both adorners are removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using Ixvatro.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Interop;
using System.Xml.Xsl;

namespace Ixvatro.Vivid.Utility
{
    /// <summary>
    /// All drag state lives in instance fields of the single object returned by Instance, and the
    /// static change handlers always route events to it, so only one drag is tracked at a time.
    /// </summary>
    public class DragDropHelper : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Custom data format name under which the dragged view model is stored. Every target reads
        /// the data back with format.Name, so data from a drag that started elsewhere comes back
        /// null and is ignored.
        /// </summary>
        private DataFormat format = DataFormats.GetDataFormat("DragDropItemsControl");
        /// <summary>
        /// Re-entrancy guard. DoDragDrop blocks inside the mouse-move handler while it pumps
        /// messages, so further PreviewMouseMove events must return at once. The background delay
        /// loop also polls it.
        /// </summary>
        private bool inPreviewMouseMove;
        /// <summary>
        /// Press position relative to topUserControl. It is used both for the drag threshold and as
        /// the origin from which the dragged preview is offset.
        /// </summary>
        private Point initialMousePosition;
        /// <summary>
        /// View model of the pressed item container. It is cleared on button up, after each drag,
        /// and whenever a move starts with a folder-type model item, so a stale value never starts
        /// a drag.
        /// </summary>
        private object draggedData;
        private DraggedAdorner draggedAdorner;
        private InsertionAdorner insertionAdorner;
        /// <summary>
        /// Nearest UserControl ancestor of the source list. Host drag events and all preview
        /// coordinates are measured against it.
        /// </summary>
        private UserControl topUserControl;
        private ItemsControl sourceItemsControl;
        private FrameworkElement sourceItemContainer;
        /// <summary>
        /// Set on PreviewDragEnter. It is null when the target is a plain Control rather than an
        /// ItemsControl, and that sends DropItem down its slicer and filter icon branch.
        /// </summary>
        private ItemsControl targetItemsControl;
        private Control targetItemControl;
        private FrameworkElement targetItemContainer;
        private bool hasVerticalOrientation;
        /// <summary>
        /// Where the item would be inserted in targetItemsControl: 0 for an empty list, the item
        /// count when the pointer is past the containers, or -1 when the dragged type is refused.
        /// </summary>
        private int insertionIndex;
        /// <summary>
        /// Whether the pointer is in the leading half of targetItemContainer, measured along
        /// hasVerticalOrientation. It decides whether the drop goes before or after the container
        /// and where the marker is drawn.
        /// </summary>
        private bool isInFirstHalf;
        /// <summary>
        /// Static so the static RemoveItemFromLayout and the background delay loop can reach it. It
        /// holds the cube view model of the TreeView a drag last started from and is only
        /// reassigned when a drag starts from a TreeView.
        /// </summary>
        private static Ixvatro.Vivid.ViewModel.CubeCacheViewModel _cubeCacheViewModel;
        /// <summary>
        /// Cursor shown when a drag leaves the host boundary. It is loaded in the constructor and
        /// disposed in Dispose.
        /// </summary>
        private Cursor deleteCursor;
        #endregion

        /// <summary>
        /// One worker for the whole process delays hiding the overlay after a tree drag. Its DoWork
        /// and completion handlers are attached in the constructor, and Instance creates the object
        /// only once.
        /// </summary>
        private static readonly BackgroundWorker backgroundWorker = new BackgroundWorker();

        #region AttachedProperties

        /// <summary>
        /// Holds a type name, compared with the dragged type's Name. A target refuses that type
        /// even when its collection type would accept it.
        /// </summary>
        public static readonly DependencyProperty DoNotAllowDropProperty =
           DependencyProperty.RegisterAttached(
              "DoNotAllowDrop",
              typeof(string),
              typeof(DragDropHelper),
              new UIPropertyMetadata(null));

        /// <summary>
        /// Setting this true on an ItemsControl hooks the mouse handlers that start drags. The
        /// change handler ignores objects that are not ItemsControls.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached(
              "IsDragSource",
              typeof(bool),
              typeof(DragDropHelper),
              new UIPropertyMetadata(false, IsDragSourceChanged));

        /// <summary>
        /// Marks a source list whose item is removed when a Move drag ends without a Move effect
        /// while the owner form is outside the WPF host boundary.
        /// </summary>
        public static readonly DependencyProperty IsDragDeleteProperty =
            DependencyProperty.RegisterAttached(
              "IsDragDelete",
              typeof(bool),
              typeof(DragDropHelper),
              new UIPropertyMetadata(false));

        /// <summary>
        /// Setting this true on any Control turns on AllowDrop and hooks the drop target handlers.
        /// Setting it false turns AllowDrop off and unhooks them.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached(
              "IsDropTarget",
              typeof(bool),
              typeof(DragDropHelper),
              new UIPropertyMetadata(false, IsDropTargetChanged));

        /// <summary>
        /// Data template for the floating drag preview. It is read from the source list, never from
        /// the target.
        /// </summary>
        public static readonly DependencyProperty DragDropTemplateProperty =
            DependencyProperty.RegisterAttached(
              "DragDropTemplate",
              typeof(DataTemplate),
              typeof(DragDropHelper),
              new UIPropertyMetadata(null));

        #endregion

        #region Attached Property Getters/Setters

        /// <summary>
        /// The as-cast makes an unset property return null, and null never equals a type name, so
        /// an unset property refuses nothing.
        /// </summary>
        public static string GetDoNotAllowDrop(DependencyObject obj)
        {
            return obj.GetValue(DragDropHelper.DoNotAllowDropProperty) as string;
        }

        public static void SetDoNotAllowDrop(DependencyObject obj, string value)
        {
            obj.SetValue(DragDropHelper.DoNotAllowDropProperty, value);
        }

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(DragDropHelper.IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(DragDropHelper.IsDragSourceProperty, value);
        }
        
        /// <summary>
        /// GetValue throws InvalidOperationException when called off the object's dispatcher
        /// thread. That case is read as false, so no delete happens.
        /// </summary>
        public static bool GetIsDragDelete(DependencyObject obj)
        {
            try
            {
                return (bool)obj.GetValue(DragDropHelper.IsDragDeleteProperty);
            }
            catch(InvalidOperationException)
            {
                return false;
            }
        }

        public static void SetIsDragDelete(DependencyObject obj, bool value)
        {
            obj.SetValue(DragDropHelper.IsDragDeleteProperty, value);
        }

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(DragDropHelper.IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(DragDropHelper.IsDropTargetProperty, value);
        }

        public static DataTemplate GetDragDropTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(DragDropHelper.DragDropTemplateProperty);
        }

        public static void SetDragDropTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DragDropHelper.DragDropTemplateProperty, value);
        }

        #endregion

        #region Attached Property Changed Handlers

        /// <summary>
        /// PreviewMouseLeftButtonUp and the bubbling MouseLeftButtonUp both go to the same reset
        /// handler, so a release clears draggedData by whichever route reaches the list. Because
        /// the handlers belong to the singleton, unsubscribing with the same method removes the
        /// same delegates.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl dragSource = obj as ItemsControl;

            if(dragSource != null)
            {
                if(Object.Equals(e.NewValue, true))
                {
                    dragSource.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
                    dragSource.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    dragSource.MouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    dragSource.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
                }
                else
                {
                    dragSource.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
                    dragSource.MouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    dragSource.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    dragSource.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
                }
            }
        }
                
        /// <summary>
        /// DragOver is hooked alongside PreviewDragOver only to mark the bubbling event handled.
        /// That keeps the host's handler, which sets the effect to None, from running over a real
        /// target.
        /// </summary>
        private static void IsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Control dropTarget = obj as Control;

            if(dropTarget != null)
            {
                if(Object.Equals(e.NewValue, true))
                {
                    dropTarget.AllowDrop = true;
                    dropTarget.PreviewDrop += Instance.DropTarget_PreviewDrop;
                    dropTarget.PreviewDragEnter += Instance.DropTarget_PreviewDragEnter;
                    dropTarget.PreviewDragOver += Instance.DropTarget_PreviewDragOver;
                    dropTarget.PreviewDragLeave += Instance.DropTarget_PreviewDragLeave;
                    dropTarget.DragOver += Instance.DropTarget_DragOver;
                }
                else
                {
                    dropTarget.AllowDrop = false;
                    dropTarget.PreviewDrop -= Instance.DropTarget_PreviewDrop;
                    dropTarget.PreviewDragEnter -= Instance.DropTarget_PreviewDragEnter;
                    dropTarget.PreviewDragOver -= Instance.DropTarget_PreviewDragOver;
                    dropTarget.PreviewDragLeave -= Instance.DropTarget_PreviewDragLeave;
                    dropTarget.DragOver -= Instance.DropTarget_DragOver;
                }
            }
        }
        #endregion

        #region DragSource

        #region PreviewMouseLeftButtonDown
        /// <summary>
        /// Records what a later drag needs; no drag begins here. Helper.GetItemContainer maps the
        /// clicked visual to its item container. A press on empty space leaves draggedData
        /// unchanged.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sourceItemsControl = (ItemsControl)sender;
            Visual visual = e.OriginalSource as Visual;
            topUserControl = (UserControl)Helper.FindAncestor(typeof(UserControl),sourceItemsControl);
            initialMousePosition = e.GetPosition(topUserControl);
            sourceItemContainer = Helper.GetItemContainer(sourceItemsControl, visual);
            
            if(sourceItemContainer != null)
            {
                draggedData = sourceItemContainer.DataContext;
            }
        }

        #endregion

        /// <summary>
        /// True only for a cube item view model flagged IsInOverlay that is being dragged from a
        /// TreeView. Together with IsBeingDroppedToPte it marks a drag from the overlay tree into
        /// one of the pivot region zones.
        /// </summary>
        bool IsInOverlay(object dragData)
        {
            Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel cubeItemCacheViewModel = dragData as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;

            return cubeItemCacheViewModel != null && cubeItemCacheViewModel.IsInOverlay && sourceItemsControl is TreeView;
        }
                
        /// <summary>
        /// Starts the drag once the pointer has moved far enough from the press point. DoDragDrop
        /// blocks until the drop or cancel, so everything after it is cleanup for that drag. Tree
        /// drags allow only Copy and end ghost mode. List drags allow Move and may delete the item
        /// from the source.
        /// </summary>
        private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {            
            if (inPreviewMouseMove)
            {
                return;
            }

            inPreviewMouseMove = true;

            DependencyObject senderObject = sender as DependencyObject;
            TreeView senderAsTreeView = sender as TreeView;

            if (senderObject == null)
            {
                return;
            }

            // Measure group, dimension and display folder model objects never start a drag. For
            // them draggedData is cleared instead, so a later move cannot reuse it.
            if (draggedData != null && !(draggedData is Ixvatro.Vivid.Model.MeasureGroupCache) && !(draggedData is Ixvatro.Vivid.Model.DimensionCache) && !(draggedData is Ixvatro.Vivid.Model.DisplayFolderCache))
            {
                if (Helper.IsMovementBigEnough(initialMousePosition, e.GetPosition(topUserControl)))
                {
                    // Wraps the view model under the custom format, where every target reads it
                    // back with GetData(format.Name).
                    DataObject data = new DataObject(format.Name, draggedData);
                    // AllowDrop on the host is forced on during the drag so its DragEnter and
                    // DragOver handlers can show the preview and refuse drops outside real
                    // targets. The old value is restored after DoDragDrop returns.
                    bool bAllowDrop = topUserControl.AllowDrop;
                    topUserControl.AllowDrop = true;

                    topUserControl.DragEnter += new DragEventHandler(TopWindow_DragEnter);
                    topUserControl.DragOver += new DragEventHandler(TopWindow_DragOver);
                    topUserControl.DragLeave += new DragEventHandler(TopWindow_DragLeave);
                    topUserControl.GiveFeedback += new GiveFeedbackEventHandler(GiveFeedbackHandler);

                    // When the source is a ListBox whose DataContext is the overlay view model,
                    // the mouse hook receives that cube and the filter and slicer zones are made
                    // visible. PreviewDrop collapses them again in its finally block.
                    var listBox = sender as ListBox;

                    if (listBox != null)
                    {
                        var pivotTableOverlayViewModel = listBox.DataContext as Ixvatro.Vivid.Dialogs.PivotTableOverlayViewModel;

                        if (pivotTableOverlayViewModel != null)
                        {
                            var cube = pivotTableOverlayViewModel.Cube;
                            MouseHook.CubeCacheViewModel = cube;
                            MouseHook.ChangeFilterSlicerVisibility(Visibility.Visible);
                        }
                    }


                    if (senderAsTreeView != null)
                    {
                        _cubeCacheViewModel = senderAsTreeView.Tag as Ixvatro.Vivid.ViewModel.CubeCacheViewModel;

                        // Ghost mode and the overlay are turned on only when the overlay is not
                        // already showing and no calculation is running. GhostMode being true
                        // after the drag is what later triggers the delayed hide.
                        if (_cubeCacheViewModel != null && !VividGlobals.VividAddIn.PivotTableEditor.OverlayVisibility && !Ixvatro.Vivid.ViewModel.CubeCacheViewModel.InCalculation)
                        {
                            _cubeCacheViewModel.GhostMode = true;
                            VividGlobals.VividAddIn.PivotTableEditor.OverlayVisibility = true;
                        }

                        // Exceptions from a tree drag are swallowed so they do not escape the
                        // mouse handler. The returned effect is not used.
                        DragDropEffects de;
                        try
                        {
                            de = DragDrop.DoDragDrop(senderObject, data, DragDropEffects.Copy);
                        }
                        catch (System.Exception)
                        {
                            // suppress, 
                        }
                    }
                    else
                    {
                        // List drags allow Move. The item is removed from the source list only if
                        // all of these hold: the target did not report Move, the source is marked
                        // IsDragDelete, the item is not a values item, and the owner form found
                        // through IOwnerForm is not within the WPF host boundary.
                        DragDropEffects de = DragDrop.DoDragDrop(senderObject, data, DragDropEffects.Move);

                        if (DragDropEffects.Move != de && GetIsDragDelete(senderObject) && !(draggedData is Ixvatro.Vivid.ViewModel.SigmaCacheViewModel))
                        {
                            IOwnerForm ownerForm = Helper.GetLogicalParentWithInterface(senderObject, "IOwnerForm") as IOwnerForm;
                            
                            if (ownerForm != null && ownerForm.OwnerForm != null && !Helper.WithinWpfHostBoundary(ownerForm.OwnerForm))
                            {
                                Helper.RemoveItemFromItemsControl(sourceItemsControl, draggedData);
                            }
                        }
                    }

                    // Ends ghost mode and starts the delay that hides the overlay. If the worker
                    // is still running from an earlier drag, it is left to finish and hide the
                    // overlay itself.
                    if (_cubeCacheViewModel != null && _cubeCacheViewModel.GhostMode)
                    {
                        _cubeCacheViewModel.GhostMode = false;

                        if (!backgroundWorker.IsBusy)
                        {
                            backgroundWorker.RunWorkerAsync();
                        }
                    }

                    // This cleanup runs after either kind of drag. It removes the preview, clears
                    // the cursor override that GiveFeedbackHandler set, restores AllowDrop and
                    // detaches the host handlers. A new delegate for the same instance method
                    // compares equal to the one added earlier, so the removals work.
                    draggedData = null;
                    RemoveDraggedAdorner();                        
                    Mouse.OverrideCursor = null;
                    topUserControl.AllowDrop = bAllowDrop;
                    topUserControl.DragEnter -= new DragEventHandler(TopWindow_DragEnter);
                    topUserControl.DragOver -= new DragEventHandler(TopWindow_DragOver);
                    topUserControl.DragLeave -= new DragEventHandler(TopWindow_DragLeave);
                    topUserControl.GiveFeedback -= new GiveFeedbackEventHandler(GiveFeedbackHandler);
                    draggedData = null;
                }
            }
            else
            {
                draggedData = null;
            }

            // Cleared once the drag, or the decision not to drag, is finished, so the next move
            // can start a new drag.
            inPreviewMouseMove = false;
        }


        /// <summary>
        /// Runs on the worker thread. It sleeps in 3-second steps until no drag is in progress and
        /// the pointer is off the pivot table overlay, so the overlay stays up at least 3 seconds
        /// after a tree drag ends.
        /// </summary>
        private void DelayBeforeHidingOverly(object sender, DoWorkEventArgs e)
        {
            do
            {
                System.Threading.Thread.Sleep(3000);
            }
            while (inPreviewMouseMove || _cubeCacheViewModel.PivotTableOverlay.IsMouseOver);
        }

        /// <summary>
        /// RunWorkerCompleted is raised through the synchronization context captured when the
        /// worker started, so in a WPF app the overlay is hidden on the UI thread.
        /// </summary>
        private void DelayCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            VividGlobals.VividAddIn.PivotTableEditor.OverlayVisibility = false;
        }

        /// <summary>
        /// Called repeatedly during the drag to choose the cursor. When the owner form is outside
        /// the host boundary and the item is not a values item, it shows the delete cursor through
        /// Mouse.OverrideCursor, matching the case in which PreviewMouseMove may remove the item.
        /// Otherwise it restores the default drag cursors.
        /// </summary>
        private void GiveFeedbackHandler(object sender, GiveFeedbackEventArgs e)
        {
            IOwnerForm ownerForm = Helper.GetLogicalParentWithInterface((DependencyObject)sender, "IOwnerForm") as IOwnerForm;
            if (ownerForm != null && ownerForm.OwnerForm != null && !Helper.WithinWpfHostBoundary(ownerForm.OwnerForm) && !(draggedData is Ixvatro.Vivid.ViewModel.SigmaCacheViewModel))
            {
                Mouse.OverrideCursor = deleteCursor;
                e.UseDefaultCursors = false;
            }
            else
            {
                Mouse.OverrideCursor = null;
                e.UseDefaultCursors = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Releasing the button without dragging clears the candidate item, so a later move without
        /// a new press starts no drag.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            draggedData = null;
        }
        
        #endregion

        #region DropTarget

        #region PreviewDragEnter

        /// <summary>
        /// Records the target, then places the preview and insertion marker. For a plain Control
        /// target, targetItemsControl stays null and the handler only marks the event handled.
        /// </summary>
        private void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            targetItemsControl = sender as ItemsControl;
            targetItemControl = sender as Control;
            Object data = e.Data.GetData(format.Name);
            
            if(null != targetItemsControl)
            {
                DecideDropTarget(e);

                // Overlay-tree items entering a pivot region get no preview or marker. This return
                // also skips marking the event handled.
                if (IsInOverlay(data) && IsBeingDroppedToPte())
                {
                    return;
                }

                if(data != null)
                {
                    ShowDraggedAdorner(e.GetPosition(topUserControl));
                    // The marker is only created when DecideDropTarget found a container, so empty
                    // lists and refused types get none.
                    CreateInsertionAdorner();
                }
            }

            e.Handled = true;
        }

        #endregion

        private void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        #region PreviewDragOver

        /// <summary>
        /// Repeats the placement calculation on every move, using the targetItemsControl stored by
        /// the last enter. For a plain-control target it does nothing.
        /// </summary>
        private void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            Object data = e.Data.GetData(format.Name);
            
            if (IsInOverlay(data) && IsBeingDroppedToPte())
            {
                return;
            }

            if(null != targetItemsControl)
            {
                DecideDropTarget(e);

                if(data != null)
                {
                    ShowDraggedAdorner(e.GetPosition(topUserControl));
                    UpdateInsertionAdornerPosition();
                }
            }
        }

        #endregion

        /// <summary>
        /// Hit-tests at the current mouse position inside the given visual. It returns the
        /// DataContext of the nearest TreeViewItem above the first hit, or of the TreeView itself
        /// when the hit is not inside an item. Collapsed elements and their children are skipped.
        /// It returns null when no mouse position is returned or nothing is hit.
        /// </summary>
        static public object GetDataAtTreeViewLocation(System.Windows.Media.Visual visual)
        {
            FrameworkElement hitFrameworkElement = null;
            var position = NativeMethods.GetMousePosition(visual);

            if (position.HasValue)
            {
                System.Windows.Media.VisualTreeHelper.HitTest(visual,
                (obj) =>
                {
                    var element = obj as FrameworkElement;
                    if (element != null && element.Visibility == Visibility.Collapsed)
                        return System.Windows.Media.HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    return System.Windows.Media.HitTestFilterBehavior.Continue;
                },
                hitTestResult => 
                    {
                        var fe = hitTestResult.VisualHit as FrameworkElement;
                        hitFrameworkElement = Ixvatro.Windows.Controls.WpfHelper.GetVisualTreeAncestor<TreeViewItem>(fe);

                        if (hitFrameworkElement == null)
                        {
                            hitFrameworkElement = Ixvatro.Windows.Controls.WpfHelper.GetVisualTreeAncestor<TreeView>(fe);
                        }

                        // Stopping after the first result keeps only the topmost visual under the
                        // pointer.
                        return System.Windows.Media.HitTestResultBehavior.Stop;
                    }
                , new PointHitTestParameters(position.Value));
            }
            
            if(hitFrameworkElement != null)
            {
                return hitFrameworkElement.DataContext;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Takes a cube item out of the current pivot layout before the overlay drop places it
        /// again. Regions are tried in the order columns, rows, filters; the first successful
        /// RemoveItem by name ends the search and returns true. Deferred layout is forced on during
        /// removal and restored in finally. Data that is not a cube item returns false.
        /// </summary>
        private static bool RemoveItemFromLayout(object draggedItem)
        {
            Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel cacheViewModel = draggedItem as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;
                
            if (cacheViewModel != null)
            {
                // Set before deferred layout is toggled below, and not reset by this method.
                _cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.NoSyncDeferLayoutOn = true;

                bool isDefferLayoutOn = _cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.IsDeferLayoutOn;
                try
                {
                    _cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.IsDeferLayoutOn = true;

                    if (_cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.ColumnsRegion.RemoveItem(cacheViewModel.Name) == true)
                    {
                        return true;
                    }

                    if (_cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.RowsRegion.RemoveItem(cacheViewModel.Name) == true)
                    {
                        return true;
                    }

                    if (_cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.FiltersRegion.RemoveItem(cacheViewModel.Name) == true)
                    {
                        return true;
                    }
                }
                finally
                {
                    _cubeCacheViewModel.CubeCache.PivotTableManager.CurrentLayout.IsDeferLayoutOn = isDefferLayoutOn;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Adds an attribute or level view model to a virtual dimension when the pointer is over
        /// one. If the item under the pointer has a virtual dimension ancestor and a parent, the
        /// dragged item goes into the parent's VirtualChildren. Otherwise, if the item under the
        /// pointer is itself a virtual dimension, it goes into that one's VirtualChildren. True
        /// means the drop is finished and PreviewDrop does nothing more.
        /// </summary>
        private bool TryDropToVirtualDimension(object draggedItem, DragEventArgs dragEvents)
        {
            var attributeOrLevelViewModel = draggedItem as Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel;

            if (attributeOrLevelViewModel == null)
            {
                return false;
            }

            var treeViewDropTarget = GetDataAtTreeViewLocation(dragEvents.Source as Visual) as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;
            
            if (treeViewDropTarget != null)
            {
                var virtualDim = treeViewDropTarget.FindParent<Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel>();
                
                if (virtualDim != null && treeViewDropTarget.Parent != null)
                {
                    var parent = treeViewDropTarget.Parent as Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel ?? virtualDim;
                    parent.VirtualDimensionCache.VirtualChildren.Add(attributeOrLevelViewModel.DimensionItemCache);
                    return true;
                }

                virtualDim = treeViewDropTarget as Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel;

                if (virtualDim != null)
                {
                    virtualDim.VirtualDimensionCache.VirtualChildren.Add(attributeOrLevelViewModel.DimensionItemCache);

                    return true;
                }
            }
               
            return false;
        }

        /// <summary>
        /// Reports whether the pointer is over a virtual dimension or over something inside one.
        /// DecideDropTarget uses it to accept drops that the collection type check would refuse.
        /// The self check comes first, so a top-level virtual dimension needs no virtual ancestor.
        /// </summary>
        private static bool IsDropTargetVirtualDimension(object dragEventsSource)
        {                       
            var treeViewDropTarget = GetDataAtTreeViewLocation(dragEventsSource as Visual) as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;
            
            if (treeViewDropTarget != null)
            {
                var virtualDim = treeViewDropTarget as Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel;

                if (virtualDim != null)
                {
                    return true;
                }

                virtualDim = treeViewDropTarget.FindParent<Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel>();

                if (virtualDim != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the region rules in order; each refusal shows a message and ends the drop, and
        /// otherwise the item goes to DropItem. The finally block always collapses the filter and
        /// slicer zones and removes both adorners, even after early returns. Exceptions are logged
        /// and not rethrown. Returns inside the try skip the final Handled flag.
        /// </summary>
        private void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            Object data = e.Data.GetData(format.Name);

            if (data == null)
            {
                e.Handled = true;
                return;
            }

            try
            {
                if (!TryDropToVirtualDimension(data, e))
                {
                    // When an overlay-tree item moves into a pivot region, it is first removed
                    // from its current region. If RemoveItemFromLayout finds it in no columns,
                    // rows or filters region, the drop is abandoned.
                    var inPivotOverlay = IsInOverlay(data) && IsBeingDroppedToPte();

                    if (inPivotOverlay)
                    {
                        //If it's a measure and it could go on measures only and was dropped to measures only, just add it there instead to avoid error messages
                        var attributeCacheVM = data as Ixvatro.Vivid.ViewModel.AttributeCacheViewModel;

                        if (attributeCacheVM == null || !attributeCacheVM.IsInMeasuresOnly())
                        {
                            if (!RemoveItemFromLayout(data))
                            {
                                return;
                            }
                        }
                    }
                    

                    // Values items and named sets are never accepted by the filter zone. The type
                    // test comes first, so for other types the target name is never read here.
                    if (data is Ixvatro.Vivid.ViewModel.SigmaCacheViewModel && targetItemsControl.Name == FilterDropZoneName)
                    {
                        MessageBox.Show("Values item may not be moved to Filters", "Values item may not be moved to Filters", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    if (data is Ixvatro.Vivid.ViewModel.NamedDimensionSetViewModel && targetItemsControl.Name == FilterDropZoneName)
                    {
                        MessageBox.Show("Named Sets may not be moved to Filters", "Named Sets may not be moved to Filters", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    var mgcvm = data as Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel;

                    // A measure bound for any zone other than values is refused, unless the same
                    // data is also a measure group view model and the target is measureListView.
                    if (data is Ixvatro.Vivid.ViewModel.MeasureCacheViewModel && (targetItemsControl == null || targetItemsControl.Name != ValuesDropZoneName))
                    {
                        if (mgcvm == null || targetItemsControl == null || targetItemsControl.Name != "measureListView")
                        {
                            MessageBox.Show("Measures may not be moved to hierarchy regions", "Measures may not be moved to hierarchy regions", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    }

                    // A level is never accepted by filters, whether dropped on their zone or on the
                    // page filter icon. Anywhere else it is replaced by its parent hierarchy. If the
                    // hierarchy has levels, the first level's members are populated and each member
                    // is told to DrillDownToLevel the dragged level.
                    Ixvatro.Vivid.ViewModel.LevelCacheViewModel draggedLevel = data as Ixvatro.Vivid.ViewModel.LevelCacheViewModel;

                    if (draggedLevel != null)
                    {
                        if (targetItemsControl != null ? targetItemsControl.Name == FilterDropZoneName : targetItemControl.Name == "pageFilterIconControl")
                        {
                            MessageBox.Show("Levels may not be moved to Filters", "Levels may not be moved to Filters", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        
                        Ixvatro.Vivid.ViewModel.HierarchyCacheViewModel parentHierarchy =
                            draggedLevel.Parent as Ixvatro.Vivid.ViewModel.HierarchyCacheViewModel;

                        // From here on, data is the hierarchy, so the later type checks and
                        // DropItem see a hierarchy, not a level.
                        data = parentHierarchy;

                        var item = parentHierarchy.HierarchyCache;

                        if (item.Levels.Count > 0)
                        {
                            Ixvatro.Vivid.Model.LevelCache.PopulateMembers(item.Levels[0]);

                            foreach (Ixvatro.Vivid.Model.LevelMemberCache member in item.Levels[0].Members)
                            {
                                member.DrillDownToLevel(draggedLevel.LevelCache);
                            }
                        }
                    }

                    // The two tree lists take only their own folder types by exact runtime type.
                    // dimensionListView accepts DimensionCacheViewModel or
                    // VirtualDimensionCacheViewModel, and measureListView accepts
                    // MeasureGroupCacheViewModel. Any other target name, or a null
                    // targetItemsControl, always reaches DropItem.
                    if (targetItemsControl == null || ((targetItemsControl.Name != "dimensionListView" && targetItemsControl.Name != "measureListView") || (targetItemsControl.Name == "dimensionListView" && data != null && (data.GetType() == typeof(Ixvatro.Vivid.ViewModel.DimensionCacheViewModel) || data.GetType() == typeof(Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel)))||(targetItemsControl.Name == "measureListView" && data != null && data.GetType() == typeof(Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel))))
                    {
                        DropItem(e, data);
                    }
                }
            }
            catch(Exception ex)
            {
                Helper.LogMessage(Helper.ExceptionToMessage(ex));               
            }
            finally
            {
                MouseHook.ChangeFilterSlicerVisibility(Visibility.Collapsed);
                RemoveDraggedAdorner();
                RemoveInsertionAdorner();
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Unwraps both view models; the reordering happens on the model collection.
        /// </summary>
        private static void MoveDimensionCacheViewModel(Ixvatro.Vivid.ViewModel.DimensionCacheViewModel anchor, Ixvatro.Vivid.ViewModel.DimensionCacheViewModel mover)
        {
            MoveDimensionCache(anchor.DimensionCache, mover.DimensionCache);
        }

        /// <summary>
        /// Moves mover next to anchor in the cube's Dimensions, and does nothing if either is
        /// absent. The target index is anchor+1 when the anchor is above the mover, else the anchor
        /// index. Example: anchor at 1 and mover at 3 gives Move(3,2); anchor at 2 and mover at 0
        /// gives Move(0,2). With remove-then-insert Move, both land the mover right after the
        /// anchor: [A,B,C,D] becomes [A,B,D,C] or [B,C,A,D].
        /// </summary>
        private static void MoveDimensionCache(Ixvatro.Vivid.Model.DimensionCache anchor, Ixvatro.Vivid.Model.DimensionCache mover)
        {
            var cube = anchor.Cube;
            var anchorIdx = cube.Dimensions.IndexOf(anchor);

            if (anchorIdx == -1)
            {
                return;
            }

            var moverIdx = cube.Dimensions.IndexOf(mover);

            if (moverIdx == -1)
            {
                return;
            }

            if (anchorIdx < moverIdx)
            {
                anchorIdx++;
            }

            cube.Dimensions.Move(moverIdx, anchorIdx);
        }


        private static void MoveMeasureGroupCacheViewModel(Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel anchor, Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel mover)
        {
            MoveMeasureGroupCache(anchor.MeasureGroupCache, mover.MeasureGroupCache);
        }

        /// <summary>
        /// Same placement rule as MoveDimensionCache, applied to the cube's Measures: the mover
        /// ends directly after the anchor, and the call does nothing if either is missing.
        /// </summary>
        private static void MoveMeasureGroupCache(Ixvatro.Vivid.Model.MeasureGroupCache anchor, Ixvatro.Vivid.Model.MeasureGroupCache mover)
        {
            var cube = anchor.Cube;
            var anchorIdx = cube.Measures.IndexOf(anchor);

            if (anchorIdx == -1)
            {
                return;
            }

            var moverIdx = cube.Measures.IndexOf(mover);

            if (moverIdx == -1)
            {
                return;
            }

            if (anchorIdx < moverIdx)
            {
                anchorIdx++;
            }

            cube.Measures.Move(moverIdx, anchorIdx);
        }

        /// <summary>
        /// Performs the move once PreviewDrop has allowed it. Folder reorders are handled first and
        /// end the call. The cube definition is created on first use; if it still cannot be
        /// created, the user is told and nothing moves. List targets get a remove and an insert at
        /// insertionIndex. Plain icon targets add the item to the current layout's slicers or
        /// filters region. InDragDrop is always cleared in finally.
        /// </summary>
        private void DropItem(DragEventArgs e, Object draggedItem)
        {
            try
            {
                Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel cacheViewModel = draggedItem as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;

                if (cacheViewModel == null)
                {
                    return;
                }

                if (MoveHighLevelFolders(draggedItem, e))
                {
                    return;
                }
               
                Ixvatro.Vivid.Model.CubeCache cube = cacheViewModel.Cube;

                if (cube.PivotTableManager.CubeDef == null)
                {
                    cube.PivotTableManager.CubeDef = cube.PivotTableManager.InitializeCubeDef(true);
                }

                if (cube.PivotTableManager.CubeDef == null)
                {
                    MessageBox.Show("Can't connect to cube.", "Can't connect to cube", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Finds the item's index in the source list without removing it; -1 means it is
                // not there.
                int sourceIndex = Helper.RemoveItemLocationWithoutRemoving(sourceItemsControl, draggedItem);
                
                if(targetItemsControl != null)
                {
                    // Skips a drop that would leave the item where it is. Within one list,
                    // removing from before the insertion point shifts that point down by one, so
                    // the comparison uses insertionIndex-1. Example: item at 2 with insertionIndex
                    // 3 gives 2<3, compares with 2, and nothing happens; insertionIndex 1 compares
                    // with 1, and the item moves.
                    if (sourceItemsControl != targetItemsControl || sourceIndex == -1 || sourceIndex != (sourceIndex < insertionIndex ? insertionIndex - 1 : insertionIndex))                    
                    {
                        InDragDrop = true;
                        // The item leaves the source only when the effects include Move. Tree
                        // drags allow only Copy, so the source tree keeps its item.
                        if ((e.Effects & DragDropEffects.Move) != 0)
                        {
                            sourceIndex = Helper.RemoveItemFromItemsControl(sourceItemsControl, draggedItem);
                        }
                        // Keeps the insertion point on the same neighbour after the removal
                        // shortened the list; e.g. item at 1, insertionIndex 4 becomes 3.
                        if (sourceIndex != -1 && sourceItemsControl == targetItemsControl && sourceIndex < insertionIndex)
                        {
                            insertionIndex--;
                        }
                        // InDragDrop is lowered before the insert, so it is raised only while the
                        // item is removed from the source.
                        InDragDrop = false;
                        Helper.InsertItemInItemsControl(targetItemsControl, draggedItem, insertionIndex);
                    }
                }
                else
                {
                    InDragDrop = true;
                    var dragged = draggedItem as Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel;

                    // Slicer icon: any item except a constructed hierarchy is added to the current
                    // layout's SlicersRegion. The added value is the DimensionItemCacheViewModel
                    // cast, which is null for other types.
                    if (targetItemControl.Name == "slicerIconControl" && !(draggedItem is Ixvatro.Vivid.ViewModel.ConstructedHierarchyCacheViewModel))   //Editing Area Slicer
                    {
                        if ((e.Effects & DragDropEffects.Move) != 0)
                        {
                            Helper.RemoveItemFromItemsControl(sourceItemsControl, draggedItem);
                        }

                        LayoutFromDraggedItem(draggedItem).SlicersRegion.Items.Add(dragged);
                    }

                    // Page filter icon: if the filters region refuses the item with
                    // CacheViewModelItemNotAddedException, it is removed again. If it had been
                    // taken from the source, it is reinserted at its old index, undoing the move.
                    if (targetItemControl.Name == "pageFilterIconControl")
                    {
                        int iRes = -1;

                        try
                        {
                            if ((e.Effects & DragDropEffects.Move) != 0)
                            {
                                iRes = Helper.RemoveItemFromItemsControl(sourceItemsControl, draggedItem);
                            }

                            LayoutFromDraggedItem(draggedItem).FiltersRegion.Items.Add(dragged);
                        }
                        catch (Ixvatro.Vivid.PresentationEngine.CacheViewModelItemNotAddedException)
                        {
                            LayoutFromDraggedItem(draggedItem).FiltersRegion.Items.Remove(dragged);

                            if (iRes != -1)
                            {
                                Helper.InsertItemInItemsControl(sourceItemsControl, draggedItem, iRes);
                            }
                        }
                    }
                }
             }
            finally
            {
                InDragDrop = false;
            }
        }

        /// <summary>
        /// Reorders top-level folders. A dragged dimension is placed after the dimension under the
        /// pointer, or after that item's dimension ancestor; a dragged measure group is placed the
        /// same way among measure groups. Returns true for these two types even when nothing is
        /// under the pointer, so DropItem never inserts a folder into a list.
        /// </summary>
        private bool MoveHighLevelFolders(object draggedItem, DragEventArgs e)
        {
            var dimFolder = draggedItem as Ixvatro.Vivid.ViewModel.DimensionCacheViewModel;

            if (dimFolder != null)
            {
                Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel treeViewDropTarget = GetDataAtTreeViewLocation(e.Source as Visual) as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;
                
                if (treeViewDropTarget != null)
                {
                    Ixvatro.Vivid.ViewModel.DimensionCacheViewModel parentDim = treeViewDropTarget as Ixvatro.Vivid.ViewModel.DimensionCacheViewModel;
                    
                    if (parentDim == null)
                    {
                        parentDim = treeViewDropTarget.FindParent<Ixvatro.Vivid.ViewModel.DimensionCacheViewModel>();
                    }

                    MoveDimensionCacheViewModel(parentDim, dimFolder);
                }

                return true;
            }

            var mgFolder = draggedItem as Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel;

            if (mgFolder != null)
            {
                Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel treeViewDropTarget = GetDataAtTreeViewLocation(e.Source as Visual) as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;
                
                if (treeViewDropTarget != null)
                {
                    Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel parentMg = treeViewDropTarget as Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel;
                    
                    if (parentMg == null)
                    {
                        parentMg = treeViewDropTarget.FindParent<Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel>();
                    }

                    MoveMeasureGroupCacheViewModel(parentMg, mgFolder);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the cube's current pivot layout through the dragged item, which must be a
        /// DimensionItemCacheViewModel.
        /// </summary>
        private static Ixvatro.Vivid.PresentationEngine.PivotTableLayout LayoutFromDraggedItem(object draggedItem)
        {
            Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel dragged = draggedItem as Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel;    
            
            Ixvatro.Vivid.Model.CubeCache cube = dragged.Cube;
            return cube.PivotTableManager.CurrentLayout;
        }

        /// <summary>
        /// Only the insertion marker is removed here. The dragged preview stays, because the host
        /// still tracks the pointer.
        /// </summary>
        private void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            Object data = e.Data.GetData(format.Name);
            
            if(data != null)
            {
                RemoveInsertionAdorner();
            }
            
            e.Handled = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Works out where a drop would land. A refused type sets insertionIndex to -1 and the
        /// effect to None. For an accepted type, an empty list gives index 0 with no container. A
        /// pointer over a container gives its index, plus one in its second half. A pointer
        /// elsewhere in a non-empty list targets the end. Example: the lower half of item 2 in a
        /// vertical list gives 3. Data that is not a cube item leaves all values untouched.
        /// </summary>
        private void DecideDropTarget(DragEventArgs e)
        {
            Int32 iItemsControlCount = targetItemsControl.Items.Count;
            Object draggedItem = e.Data.GetData(format.Name);
            Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel cacheViewModel = draggedItem as Ixvatro.Vivid.ViewModel.CubeItemCacheViewModel;

            if (cacheViewModel == null)
            {
                return;
            }

            Ixvatro.Vivid.Model.CubeCache cube = cacheViewModel.Cube;

            if (IsDropDataTypeAllowed(draggedItem, targetItemsControl,cube.IsVertipaq) || IsDropTargetVirtualDimension(e.Source))
            {
                if(iItemsControlCount > 0)
                {
                    // Orientation is read from the first container only and assumed for the whole
                    // list.
                    hasVerticalOrientation = Helper.HasVerticalOrientation(targetItemsControl.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement);
                    targetItemContainer = Helper.GetItemContainer(targetItemsControl, e.OriginalSource as Visual);

                    if(targetItemContainer != null)
                    {
                        Point currentPosition = e.GetPosition(targetItemContainer);
                        isInFirstHalf = Helper.IsInFirstHalf(targetItemContainer, currentPosition, hasVerticalOrientation);
                        insertionIndex = targetItemsControl.ItemContainerGenerator.IndexFromContainer(targetItemContainer);

                        if(isInFirstHalf == false)
                        {
                            insertionIndex++;
                        }
                    }
                    else
                    {
                        // Pointer is over the list but not over an item, so the drop goes after
                        // the last container and the marker draws at its trailing edge.
                        targetItemContainer = targetItemsControl.ItemContainerGenerator.ContainerFromIndex(iItemsControlCount - 1) as FrameworkElement;
                        isInFirstHalf = false;
                        insertionIndex = iItemsControlCount;
                    }
                }
                else
                {
                    targetItemContainer = null;
                    insertionIndex = 0;
                }
            }
            else
            {
                targetItemContainer = null;
                insertionIndex = -1;
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Decides by the element type of the target's ItemsSource. A generic list checks the
        /// dragged type with IsDraggedDataTypeCompatible; an IsVertipaq cube passes any type,
        /// though DoNotAllowDrop can still refuse it by exact type name. A non-generic IList
        /// accepts anything, any other ItemsSource accepts nothing, a missing ItemsSource accepts
        /// anything, and null data is refused.
        /// </summary>
        internal static bool IsDropDataTypeAllowed(Object draggedItem, ItemsControl targetItemsControl, bool isVertipaq)
        {
            Boolean isDropDataTypeAllowed;
            IEnumerable targetItemCollection = targetItemsControl.ItemsSource;

            if(draggedItem != null)
            {
                if (targetItemCollection != null)
                {
                    var draggedType = draggedItem.GetType();
                    Type collectionType = targetItemCollection.GetType();
                    // GetInterface with the name IList`1 finds the generic list interface the
                    // collection implements; its single generic argument is the element type.
                    Type collectionInterface = collectionType.GetInterface("IList`1");
                    if (collectionInterface != null)
                    {
                        Type[] collectionGenericArgs = collectionInterface.GetGenericArguments();
                        isDropDataTypeAllowed = IsDraggedDataTypeCompatible(draggedType, collectionGenericArgs[0]);

                        if (isDropDataTypeAllowed || isVertipaq)
                        {
                            string doNotAllowDrop = GetDoNotAllowDrop(targetItemsControl);

                            if (draggedType.Name.Equals(doNotAllowDrop))
                            {
                                isDropDataTypeAllowed = false;
                            }
                            else
                            {
                                isDropDataTypeAllowed = true;
                            }
                        }
                        // This is sort of a hack to keep DimensionListView from accepting the drop of the 
                        // selected dimension into itself, but also help towards letting someone drag things back to the DimensionListView
                        else if (draggedType == typeof(Ixvatro.Vivid.ViewModel.DimensionCacheViewModel) || draggedType == typeof(Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel))
                        {
                            // Only a target whose exact type is TreeView takes a dimension or
                            // measure group that failed the element check; everywhere else the
                            // false result stands.
                            if (targetItemsControl.GetType() == typeof(TreeView))
                            {
                                isDropDataTypeAllowed = true;
                            }                             
                        }
                    }

                    else if (typeof(IList).IsAssignableFrom(collectionType))
                    {
                        isDropDataTypeAllowed = true;
                    }

                    else
                    {
                        isDropDataTypeAllowed = false;
                    }
                }
                else
                {
                    isDropDataTypeAllowed = true;
                }
            }
            else
            {
                isDropDataTypeAllowed = false;
            }

            return isDropDataTypeAllowed;
        }

        /// <summary>
        /// Accepted when the element type is assignable from the dragged type and the type is not a
        /// folder type. Besides that, a level fits a collection whose exact type is
        /// DimensionItemCacheViewModel, and any dimension item except a whole dimension fits a
        /// VirtualDimensionCacheViewModel collection.
        /// </summary>
        private static bool IsDraggedDataTypeCompatible(Type draggedType, Type collectionType)
        {
            if (collectionType.IsAssignableFrom(draggedType) && CanTypeBeDraggedToOverlay(draggedType))
            {
                return true;
            }
            else if (draggedType == typeof(Ixvatro.Vivid.ViewModel.LevelCacheViewModel))
            {
                if (collectionType == typeof(Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel))
                {
                    return true;
                }
            }
            else if (typeof(Ixvatro.Vivid.ViewModel.DimensionItemCacheViewModel).IsAssignableFrom(draggedType))
            {
                if (collectionType == typeof(Ixvatro.Vivid.ViewModel.VirtualDimensionCacheViewModel))
                {
                    if (draggedType != typeof(Ixvatro.Vivid.ViewModel.DimensionCacheViewModel))
                    {
                        return true;
                    }
                }                
            }
            return false;
        }

        /// <summary>
        /// Dimension and measure group folders never pass the plain element type check, so they can
        /// only reach a list through the TreeView case in IsDropDataTypeAllowed.
        /// </summary>
        private static bool CanTypeBeDraggedToOverlay(Type draggedType)
        {
            if (draggedType == typeof(Ixvatro.Vivid.ViewModel.DimensionCacheViewModel) ||
                draggedType == typeof(Ixvatro.Vivid.ViewModel.MeasureGroupCacheViewModel))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the current target is one of the four pivot zones. A null target, as with icon
        /// controls, counts as not a zone.
        /// </summary>
        private bool IsBeingDroppedToPte()
        {
            if (targetItemsControl == null)
            {
                return false;
            }

            if (targetItemsControl.Name == FilterDropZoneName || targetItemsControl.Name == RowDropZoneName || targetItemsControl.Name == ColumnDropZoneName || targetItemsControl.Name == ValuesDropZoneName)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Top Window Events

        /// <summary>
        /// The host sees only drag events that no real target marked handled. Outside any target,
        /// the preview therefore follows the pointer and the effect is None, which shows the
        /// no-drop cursor.
        /// </summary>
        private void TopWindow_DragEnter(object sender, DragEventArgs e)
        {
            ShowDraggedAdorner(e.GetPosition(topUserControl));
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void TopWindow_DragOver(object sender, DragEventArgs e)
        {
            ShowDraggedAdorner(e.GetPosition(topUserControl));
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Leaving the host removes the preview; ShowDraggedAdorner recreates it on the next enter.
        /// </summary>
        private void TopWindow_DragLeave(object sender, DragEventArgs e)
        {
            RemoveDraggedAdorner();
            e.Handled = true;
        }

        #endregion
        
        #region Dragged Adorner

        /// <summary>
        /// Creates the preview lazily in the source list's adorner layer, using the source's
        /// template and container. It then offsets the preview by how far the pointer has moved
        /// from the press point, both in topUserControl coordinates. Example: press at (40,100) and
        /// pointer at (65,130) place it 25 right and 30 down.
        /// </summary>
        private void ShowDraggedAdorner(Point currentPosition)
        {
            if(draggedAdorner == null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(sourceItemsControl);
                draggedAdorner = new DraggedAdorner(draggedData, DragDropHelper.GetDragDropTemplate(sourceItemsControl), sourceItemContainer, adornerLayer);
            }
            draggedAdorner.SetPosition(currentPosition.X - initialMousePosition.X, currentPosition.Y - initialMousePosition.Y);
        }

        private void RemoveDraggedAdorner()
        {
            if(draggedAdorner != null)
            {
                draggedAdorner.Detach();
                draggedAdorner = null;
            }
        }

        #endregion

        #region Insertion Adorner

        /// <summary>
        /// A marker needs a target container; empty or refused targets have none, so no marker is
        /// made.
        /// </summary>
        private void CreateInsertionAdorner()
        {
            if(targetItemContainer != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(targetItemContainer);
                insertionAdorner = new InsertionAdorner(hasVerticalOrientation, isInFirstHalf, targetItemContainer, adornerLayer);
            }
        }

        /// <summary>
        /// Only the half flag is pushed to the marker before it redraws. The marker's container was
        /// fixed when it was created on drag enter.
        /// </summary>
        private void UpdateInsertionAdornerPosition()
        {
            if(insertionAdorner != null)
            {
                insertionAdorner.IsInFirstHalf = isInFirstHalf;
                insertionAdorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Detaches the marker and forgets it, so the next drag enter creates a new one.
        /// </summary>
        private void RemoveInsertionAdorner()
        {
            if(insertionAdorner != null)
            {
                insertionAdorner.Detach();
                insertionAdorner = null;
            }
        }

        #endregion

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the delete cursor that the constructor loaded from the application
            // resources.
            if (disposing)
            {
                if (deleteCursor != null)
                { 
                    // Dispose managed resources.
                    deleteCursor.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes this widget.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Singleton Implementation

        private static DragDropHelper instance;

        /// <summary>
        /// Created on first use by an attached property change handler. Every hooked control shares
        /// this one instance and its drag state.
        /// </summary>
        private static DragDropHelper Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new DragDropHelper();
                }

                return instance;
            }
        }

        /// <summary>
        /// Static flag that is raised while DropItem takes the item out of the source list, so
        /// other code can tell that the change comes from a drop.
        /// </summary>
        public static bool InDragDrop { get; set; }

        /// <summary>
        /// Resets InDragDrop, loads the delete cursor from an application resource stream, and
        /// attaches the delay and completion handlers to the static worker.
        /// </summary>
        public DragDropHelper()
        {
            InDragDrop = false;
            var cursor = new Uri("pack://application:,,,/Vivid;component/images/DeleteHS.cur", UriKind.RelativeOrAbsolute);
            deleteCursor = new Cursor(System.Windows.Application.GetResourceStream(cursor).Stream);
            backgroundWorker.DoWork += DelayBeforeHidingOverly;
            backgroundWorker.RunWorkerCompleted += DelayCompleted;
        }

        /// <summary>
        /// Names that the pivot zone controls must carry. IsBeingDroppedToPte and the region rules
        /// in PreviewDrop compare targetItemsControl.Name against them.
        /// </summary>
        private const string FilterDropZoneName = "filterDropZone";
        private const string RowDropZoneName = "rowDropZone";
        private const string ColumnDropZoneName = "columnDropZone";
        private const string ValuesDropZoneName = "valuesDropZone";
        #endregion
    }
}
