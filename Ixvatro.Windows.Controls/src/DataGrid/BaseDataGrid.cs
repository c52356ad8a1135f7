/*
 * Extends the WPF DataGrid with spreadsheet-like keyboard editing, position-based cursors,
 * scrolling to new or selected rows, and drag start detection. The constructor takes shared styles
 * from one resource dictionary, adds key and double-click handlers to the cell style, loads three
 * cursors and builds the handler delegates once. Loaded attaches those delegates and Unloaded
 * detaches them, so a grid that is unloaded and loaded again resubscribes. The mouse position is
 * resolved by visual hit tests whose static filters leave the hit element in static properties,
 * which the Get...MouseIsOver methods clear and then read. Mouse down and mouse move record a drag
 * start that DragDropMouseMove consumes, and Cleanup clears current-cell state and private
 * base-class fields before detaching the ItemsSource watcher.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ixvatro.Windows.Controls.Properties;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.DataGrid
{
    /// <summary>
    /// This DataGrid class inherits from the standard WPF DataGrid.  It implements the Excel selection behavior.
    /// </summary>
    public partial class BaseDataGrid : System.Windows.Controls.DataGrid, IDisposable
    {
        #region Events, fields, constructors
        /// <summary>
        /// Registered without metadata, so the default context menu is null until a host sets one.
        /// </summary>
        public static readonly DependencyProperty DefaultContextMenuProperty =
            DependencyProperty.Register("DefaultContextMenu", typeof(ContextMenu), typeof(BaseDataGrid));

        public static readonly DependencyProperty DisplayRowNumbersProperty =
            DependencyProperty.Register("DisplayRowNumbers", typeof(bool), typeof(BaseDataGrid), new PropertyMetadata(false));

        /// <summary>
        /// Read by CanUserStartDragging; with the default of false, no drag is ever detected.
        /// </summary>
        public static readonly DependencyProperty EnableDragDropProperty =
            DependencyProperty.Register("EnableDragDrop", typeof(bool), typeof(BaseDataGrid), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so UpdateCursor shows the custom cursors unless a host turns this off.
        /// </summary>
        public static readonly DependencyProperty EnableExcelCursorsProperty =
            DependencyProperty.Register("EnableExcelCursors", typeof(bool), typeof(BaseDataGrid), new PropertyMetadata(true));

        /// <summary>
        /// Read only in the Loaded handler, so changing it after load neither adds nor removes the
        /// added-item subscription until the next load.
        /// </summary>
        public static readonly DependencyProperty ScrollToAddedItemProperty =
            DependencyProperty.Register("ScrollToAddedItem", typeof(bool), typeof(BaseDataGrid), new PropertyMetadata(true));

        /// <summary>
        /// Attached property registered with DataGridRow as its owner type, but its accessors live
        /// on this class; the default is true.
        /// </summary>
        public static readonly DependencyProperty RowDetailsHasContentProperty =
             DependencyProperty.RegisterAttached("RowDetailsHasContent", typeof(bool), typeof(DataGridRow), new PropertyMetadata(true));

        /// <summary>
        /// Handler delegates are built once in CreateEventHandlers and kept here, so Loaded adds
        /// and Unloaded removes the same instances.
        /// </summary>
        private EventHandler<DataGridCellEditEndingEventArgs> _cellEditEndingEventHandler;
        private NotifyCollectionChangedEventHandler _collectionChangedEventHandler;
        private DependencyPropertyChangedEventHandler _isEnabledChangedEventHandler;
        /// <summary>
        /// Decided at left-button down from the cell under the pointer; mouse movement can mark a
        /// drag only while this is true.
        /// </summary>
        private bool _canUserStartDragging;
        /// <summary>
        /// Set by PreviewMouseMove once the pointer passes the system drag distance, and cleared by
        /// DragDropMouseMove after it starts the drag.
        /// </summary>
        private bool _isUserDragging;
        /// <summary>
        /// Taken with GetPosition(null), so it is relative to the root of the visual tree, matching
        /// the position read in the move handler.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Copy of SelectedItem taken when the grid is disabled and written back when it is enabled
        /// again.
        /// </summary>
        private object _selectedItem;
        private EventHandler _itemsSourcePropertyChangedEventHandler;
        private KeyboardFocusChangedEventHandler _keyboardFocusChangedEventHandler;
        private MouseButtonEventHandler _previewMouseLeftButtonDown;
        private MouseEventHandler _previewMouseMoveEventHandler;
        /// <summary>
        /// Descriptor for the base DataGrid ItemsSource property; its value-changed subscription
        /// holds a reference to this grid until Cleanup removes it.
        /// </summary>
        private PropertyDescriptor _itemsSourcePropertyDescriptor;

        protected bool HasSelectedSingleRow { get; set; }

        /// <summary>
        /// True after a non-navigation key is pressed on a cell that was not editing, so the edit
        /// started by typing lets Left and Right leave the cell.
        /// </summary>
        private bool IsImpliedEdit { get; set; }
        /// <summary>
        /// Recorded on mouse down: true when the clicked cell is already editing or the last
        /// clicked cell's combo drop-down is open.
        /// </summary>
        private bool IsCellAlreadyEditing { get; set; }
        private bool IsCellSelectionChanging { get; set; }

        /// <summary>
        /// Built from embedded resource bytes in CreateCursors and released in Dispose.
        /// </summary>
        private Cursor CellSelectorCursor { get; set; }
        private Cursor DragDropCursor { get; set; }
        private Cursor RowSelectorCursor { get; set; }

        public DataGridCell LastClickedCell { get; private set; }

        /// <summary>
        /// Written by the static hit-test filters; each Get...MouseIsOver method sets its slot to
        /// null, runs the hit test and returns what the filter left. Being static, the slots are
        /// shared by every grid instance.
        /// </summary>
        private static DataGridCell HitDataGridCell { get; set; }
        private static DataGridRowHeader HitDataGridRowHeader { get; set; }
        private static GroupItem HitGroupItem { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public BaseDataGrid()
        {
            // The DataGridCell style is defined in xaml, but it is supplemented by click handlers in code for matters related to Excel-like selection/mouse behavior
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Styles are applied first, then cursors, then the handlers; because
                // CreateEventHandlers also subscribes Loaded and Unloaded, nothing is attached in
                // the designer.
                AddSettersToDataGridCellStyle();
                ProcessNonCellStyles();
                CreateCursors();
                CreateEventHandlers();
            }
        }

        private void AddSettersToDataGridCellStyle()
        {
            // These EventSetters attach the handlers to every cell the style produces, so each
            // generated cell routes double-click and key events to this grid's instance methods.
            var cellDoubleClickSetter = new EventSetter();
            cellDoubleClickSetter.Event = MouseDoubleClickEvent;
            cellDoubleClickSetter.Handler = new MouseButtonEventHandler(DataGridCell_MouseDoubleClick);

            var previewKeyDownCellSetter = new EventSetter();
            previewKeyDownCellSetter.Event = PreviewKeyDownEvent;
            previewKeyDownCellSetter.Handler = new KeyEventHandler(DataGridCell_PreviewKeyDown);

            var previewKeyUpCellSetter = new EventSetter();
            previewKeyUpCellSetter.Event = PreviewKeyUpEvent;
            previewKeyUpCellSetter.Handler = new KeyEventHandler(DataGridCell_PreviewKeyUp);

            // The found style becomes the BasedOn of a new style; if the lookup yields no Style,
            // the new style has no base and carries only the three setters.
            Style dataGridCellStyle = FindDataGridResource(typeof(DataGridCell)) as Style;
            // To add setters, convert it to a new Style, add Setters and push it back into the Resources
            Style dataGridCellStyleWithSetters = new Style(typeof(DataGridCell), dataGridCellStyle);
            dataGridCellStyleWithSetters.Setters.Add(cellDoubleClickSetter);
            dataGridCellStyleWithSetters.Setters.Add(previewKeyDownCellSetter);
            dataGridCellStyleWithSetters.Setters.Add(previewKeyUpCellSetter);
            // Keyed by type, this becomes the implicit style for cells inside this grid;
            // Resources.Add throws if that key is already present.
            this.Resources.Add(typeof(DataGridCell), dataGridCellStyleWithSetters);
        }

        private void ProcessNonCellStyles()
        {
            // The row header style goes in as an implicit style, while the column header and grid
            // styles are assigned as local values that a later assignment by the host replaces.
            this.Resources.Add(typeof(DataGridRowHeader), FindDataGridResource(typeof(DataGridRowHeader)) as Style);
            this.ColumnHeaderStyle = FindDataGridResource(typeof(DataGridColumnHeader)) as Style;
            this.Style = FindDataGridResource(typeof(System.Windows.Controls.DataGrid)) as Style;
        }

        private static object FindDataGridResource(object resourceKey)
        {
            // All grid styles come from one resource dictionary in this control library, keyed by
            // element type.
            return WpfHelper.FindResource("WpfControls;component/Resources/DataGridResources.xaml", resourceKey);
        }

        private void CreateCursors()
        {
            // Each cursor is read from a stream over embedded bytes; the streams are not kept
            // after construction.
            CellSelectorCursor = new Cursor(new MemoryStream(Properties.Resources.DataGridCellSelectorCursor));
            DragDropCursor = new Cursor(new MemoryStream(Properties.Resources.DataGridDragDropCursor));
            RowSelectorCursor = new Cursor(new MemoryStream(Properties.Resources.DataGridRowSelectorCursor));
        }

        private void CreateEventHandlers()
        {
            _cellEditEndingEventHandler = new EventHandler<DataGridCellEditEndingEventArgs>(DataGrid_CellEditEnding);
            _collectionChangedEventHandler = new NotifyCollectionChangedEventHandler(DataGrid_ItemsCollectionChanged);
            _isEnabledChangedEventHandler = new DependencyPropertyChangedEventHandler(BaseDataGrid_IsEnabledChanged);
            _itemsSourcePropertyChangedEventHandler = new EventHandler(OnItemsSourcePropertyChanged);
            _keyboardFocusChangedEventHandler = new KeyboardFocusChangedEventHandler(DataGrid_LostKeyboardFocus);
            _previewMouseMoveEventHandler = new MouseEventHandler(DataGrid_PreviewMouseMove);
            _previewMouseLeftButtonDown = new MouseButtonEventHandler(DataGrid_PreviewMouseLeftButtonDown);
            // Unlike the handlers below, this ItemsSource subscription is made at construction and
            // is removed only by Cleanup, not by Unloaded.
            _itemsSourcePropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(System.Windows.Controls.DataGrid));
            _itemsSourcePropertyDescriptor.AddValueChanged(this, _itemsSourcePropertyChangedEventHandler);
            // Everything else is attached on Loaded and detached on Unloaded.
            Loaded += BaseDataGrid_Loaded;
            Unloaded += BaseDataGrid_Unloaded;
        }

        #endregion

        #region Dependency properties

        public ContextMenu DefaultContextMenu
        {
            get { return (ContextMenu)GetValue(DefaultContextMenuProperty); }
            set { SetValue(DefaultContextMenuProperty, value); }
        }

        public bool DisplayRowNumbers
        {
            get { return (bool)GetValue(DisplayRowNumbersProperty); }
            set { SetValue(DisplayRowNumbersProperty, value); }
        }

        public bool EnableDragDrop
        {
            get { return (bool)GetValue(EnableDragDropProperty); }
            set { SetValue(EnableDragDropProperty, value); }
        }

        public bool EnableExcelCursors
        {
            get { return (bool)GetValue(EnableExcelCursorsProperty); }
            set { SetValue(EnableExcelCursorsProperty, value); }
        }

        public bool ScrollToAddedItem
        {
            get { return (bool)GetValue(ScrollToAddedItemProperty); }
            set { SetValue(ScrollToAddedItemProperty, value); }
        }

        /// <summary>
        /// Null elements are ignored.
        /// </summary>
        public static void SetRowDetailsHasContent(DependencyObject element, bool value)
        {
            if (element != null)
            {
                element.SetValue(RowDetailsHasContentProperty, value);
            }
        }

        public static bool GetRowDetailsHasContent(DependencyObject element)
        {
            // A null element reads as true, matching the registered default.
            return element == null ? true : (bool)element.GetValue(RowDetailsHasContentProperty);
        }

        #endregion

        #region Event handlers

        private void BaseDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup event handlers
            CellEditEnding += _cellEditEndingEventHandler;
            IsEnabledChanged += _isEnabledChangedEventHandler;
            LostKeyboardFocus += _keyboardFocusChangedEventHandler;
            PreviewMouseLeftButtonDown += _previewMouseLeftButtonDown;
            PreviewMouseMove += _previewMouseMoveEventHandler;

            // Subscribe to collection change events
            INotifyCollectionChanged incc = Items;
            // Added-item scrolling is subscribed only when ScrollToAddedItem is true at load time.
            if (incc != null && ScrollToAddedItem)
            {
                incc.CollectionChanged += _collectionChangedEventHandler;
            }
        }

        private void BaseDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribe from events
            CellEditEnding -= _cellEditEndingEventHandler;
            IsEnabledChanged -= _isEnabledChangedEventHandler;
            LostKeyboardFocus -= _keyboardFocusChangedEventHandler;
            PreviewMouseLeftButtonDown -= _previewMouseLeftButtonDown;
            PreviewMouseMove -= _previewMouseMoveEventHandler;

            // Unsubscribe from collection change events
            INotifyCollectionChanged incc = Items;
            // Removal is unconditional; removing a handler that was never added does nothing.
            if (incc != null)
            {
                incc.CollectionChanged -= _collectionChangedEventHandler;
            }
        }

        /// <summary>
        /// Cancelling keeps the row in edit mode. The exact-type test matches only
        /// DataGridTemplateColumn itself, not DataGridComboBoxColumn or subclasses.
        /// </summary>
        private static void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // If the target of the edit is a Combo Box, check that its drop down is not open. If it is open, the user is trying to select an item with the Enter key
            // In this case the CellEditEndingEvent should be canceled so the current row does not exit its editing mode
            if (e.Column.GetType() == typeof(DataGridTemplateColumn))
            {
                // The first Popup under the editing element, which for a templated combo box is
                // its drop-down.
                Popup popup = WpfHelper.GetVisualChild<Popup>(e.EditingElement);
                if (popup != null && popup.IsOpen)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs whenever ItemsSource is replaced. It finds the first ViewModelBase item whose
        /// IsSelected is true and queues selecting and scrolling to it at Loaded priority, so the
        /// work runs after the new rows are laid out; later selected items are ignored.
        /// </summary>
        private void OnItemsSourcePropertyChanged(object sender, EventArgs e)
        {
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    ViewModelBase vm = item as ViewModelBase;
                    if (vm != null && vm.IsSelected == true)
                    {
                        // ScrollItemIntoView returns null only to fit the
                        // DispatcherOperationCallback signature.
                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new DispatcherOperationCallback(ScrollItemIntoView), vm);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only Add actions scroll; for a batch add of three items, NewItems[2], the last one, is
        /// scrolled to. Removals, moves and resets change nothing.
        /// </summary>
        private void DataGrid_ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                ScrollIntoView(e.NewItems[e.NewItems.Count - 1]);
            }
        }

        private void BaseDataGrid_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Need to restore the value of the SelectedItem, which is set to null when the control is disabled
                SetCurrentValue(SelectedItemProperty, _selectedItem);
            }
            else
            {
                // Saved while disabling; on re-enable SetCurrentValue writes it back without
                // replacing any binding on SelectedItem.
                _selectedItem = SelectedItem;
            }
        }

        /// <summary>
        /// Commits pending edits when keyboard focus goes to an element outside this grid. Nothing
        /// happens when NewFocus is null or when CanUserAddRows is true.
        /// </summary>
        private void DataGrid_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus != null && CanUserAddRows == false)
            {
                BaseDataGrid hitBaseDataGrid = WpfHelper.GetVisualTreeAncestor<BaseDataGrid>(e.NewFocus as DependencyObject);
                // Focus moving into a different BaseDataGrid, even one nested in this grid, also
                // counts as leaving.
                if (hitBaseDataGrid == null || hitBaseDataGrid != this)
                {
                    // If the DataGrid is losing focus to a context menu, ignore the lost focus event. Committing the edit in this case breaks any relevant databindings in the context menu
                    if (IsContextMenuWithinDataGrid(e.NewFocus) == false)
                    {
                        CommitTransactions();
                    }
                }
            }
        }

        /// <summary>
        /// True only for a ContextMenu whose PlacementTarget lies inside this grid.
        /// </summary>
        private bool IsContextMenuWithinDataGrid(IInputElement inputElement)
        {
            ContextMenu contextMenu = inputElement as ContextMenu;
            return contextMenu != null && WpfHelper.GetVisualTreeAncestor<BaseDataGrid>(contextMenu.PlacementTarget) == this;
        }

        #endregion

        #region Cursor-related methods

        /// <summary>
        /// Double-click starts an explicit edit, so clearing the implied flag keeps Left and Right
        /// inside the cell text; the cursor returns to the cell selector.
        /// </summary>
        private void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IsImpliedEdit = false;
            Cursor = CellSelectorCursor;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private void DataGridCell_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Runs for every cell through the style's EventSetter. In template and combo-box columns,
        /// keys other than the listed navigation keys either move to the neighbouring cell or start
        /// editing and focus the combo box. In other columns with cell selection, it records
        /// whether an edit started by typing, so that arrow keys can later leave the cell.
        /// </summary>
        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The handler is attached only through the DataGridCell style, so sender is the cell.
            DataGridCell dataGridCell = sender as DataGridCell;
            if (SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                if (e.Key == Key.Tab)
                {
                    // Deselect current cell and move to the next row or column
                    CommitTransactions();
                }
            }

            // Begin Edit and focus combo boxes and check boxes on key strokes
            if (dataGridCell.Column is DataGridTemplateColumn || dataGridCell.Column is DataGridComboBoxColumn)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Up:
                    case Key.Down:
                    case Key.Delete:
                    case Key.F2:
                        // Leave these keys to the default DataGrid handling
                        return;
                }

                // Left and Right commit and move to the neighbouring cell; only when no move
                // happened does the key begin an edit.
                if (!MovingToAdjacentCell(e, dataGridCell))
                {
                    // Start editing the cell
                    if (!dataGridCell.IsEditing)
                    {
                        BeginEdit();
                    }

                    ComboBox comboBox = WpfHelper.GetVisualChild<ComboBox>(dataGridCell);

                    // Focus either the combo box or just the cell
                    if (comboBox != null)
                    {
                        // Only non-editable combo boxes are focused here; editable ones are
                        // focused only by Space below.
                        if (!comboBox.IsEditable)
                            comboBox.Focus();

                        // Pressing spacebar while in a combo box drops it down. Note that this does not take precedence over in-place combobox typing
                        if (e.Key == Key.Space)
                        {
                            // Space focuses even an editable combo box, then flips the drop-down:
                            // closed opens, open closes.
                            comboBox.Focus();
                            comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
                            return;
                        }
                    }
                }
            }
            else if (SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                // Check whether the cell object is in edit mode
                if (!dataGridCell.IsEditing)
                {
                    // Check if key tab and if so ignore it so that all can be selected in the cell
                    switch (e.Key)
                    {
                        // Tab and F2 mark the edit as explicit; any other key means the user is
                        // typing into the cell, so the edit is implied.
                        case Key.Tab:
                        case Key.F2:
                            IsImpliedEdit = false;
                            break;
                        default:
                            IsImpliedEdit = true;
                            break;
                    }
                }
                else if (IsImpliedEdit)
                {
                    // The return value is not needed here; the call only moves the cell.
                    MovingToAdjacentCell(e, dataGridCell);
                }
            }
        }

        /// <summary>
        /// Moves the current cell one column right or left in the same item and marks the key
        /// handled, so the base grid does not also act on it. CommitEdit runs first even at the
        /// edge; at the first or last column nothing moves and the key passes on. Returns the
        /// IsCellSelectionChanging flag, which both move branches set.
        /// </summary>
        private bool MovingToAdjacentCell(KeyEventArgs e, DataGridCell currentCell)
        {
            if (e.Key == Key.Right)
            {
                // Select cell to the right
                CommitEdit();
                DataGridCellInfo currentCellInfo = CurrentCell;
                // DisplayIndex gives the on-screen position; with four columns, DisplayIndex 3
                // is the last, so Right does nothing there, while DisplayIndex 2 moves to the
                // column shown at position 3.
                int index = currentCellInfo.Column.DisplayIndex;
                if (index < Columns.Count - 1)
                {
                    index = index + 1;
                    CurrentCell = new DataGridCellInfo(CurrentItem, ColumnFromDisplayIndex(index));
                    if (SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        // In cell selection mode the old cell is deselected, so only the new
                        // current cell stays selected.
                        currentCell.IsSelected = false;
                    }

                    IsCellSelectionChanging = true;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Left)
            {
                // Select cell to the left
                CommitEdit();
                int index = CurrentCell.Column.DisplayIndex;
                if (index > 0)
                {
                    index = index - 1;
                    CurrentCell = new DataGridCellInfo(CurrentItem, ColumnFromDisplayIndex(index));
                    if (SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        currentCell.IsSelected = false;
                    }

                    IsCellSelectionChanging = true;
                    e.Handled = true;
                }
            }

            return IsCellSelectionChanging;
        }

        /// <summary>
        /// Ends edits in order: the collection view's item edit, then a pending new item, then the
        /// grid's own CommitEdit for the current cell or row.
        /// </summary>
        public void CommitTransactions()
        {
            // If the default view of Items is not editable, only the grid-level commit runs.
            IEditableCollectionView iecv = CollectionViewSource.GetDefaultView(Items) as IEditableCollectionView;
            if (iecv != null)
            {
                // Commit row edit
                if (iecv.IsEditingItem)
                {
                    iecv.CommitEdit();
                }

                // Commit row additions
                if (iecv.IsAddingNew)
                {
                    iecv.CommitNew();
                }
            }

            // End the edit for the last edited row or cell
            CommitEdit();
        }

        /// <summary>
        /// This function will check if this row is a grouped row.
        /// </summary>
        protected bool IsRowAGroupItem(int rowIndex)
        {
            // A row counts as a group item when its data is the first item of a top-level group.
            // Returns false when the row is not generated or the view has no groups.
            DataGridRow row = GetRow(rowIndex);
            if (row != null && Items.Groups != null)
            {
                foreach (CollectionViewGroup group in Items.Groups)
                {
                    if (group.Items.Count > 0 && group.Items[0] == row.DataContext)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This function updates the control's SelectedItem and scrolls it into view.
        /// </summary>
        private object ScrollItemIntoView(object item)
        {
            SelectedItem = item;
            ScrollIntoView(item);
            return null;
        }

        #endregion

        #region Mouse event and drag drop methods

        /// <summary>
        /// Runs on every mouse move: the drag cursor over a draggable cell, the cell selector
        /// elsewhere, or the arrow when Excel cursors are off. A row header under the pointer
        /// overrides all of these with the row selector, even with Excel cursors off.
        /// </summary>
        private void UpdateCursor()
        {
            if (EnableExcelCursors)
            {
                Cursor = CanUserStartDragging() ? DragDropCursor : CellSelectorCursor;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }

            // Switch to Row Selector Cursor when DataGrid Row Header is Mouseover
            DataGridRowHeader rowHeader = GetRowHeaderMouseIsOver();
            if (rowHeader != null)
            {
                Cursor = RowSelectorCursor;
            }
        }

        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drag eligibility is fixed at press time; the move handler only measures distance
            // from this point.
            _dragStartPoint = e.GetPosition(null);
            _canUserStartDragging = CanUserStartDragging();

            DataGridCell dataGridCell = GetCellMouseIsOver();
            if (dataGridCell != null)
            {
                bool comboBoxPopupIsOpen = false;
                if (LastClickedCell != null)
                {
                    ComboBox comboBox = WpfHelper.GetVisualChild<ComboBox>(LastClickedCell);
                    comboBoxPopupIsOpen = (comboBox != null) && comboBox.IsDropDownOpen;
                }

                // Records whether the click lands on a cell that is already editing, or happens
                // while the last clicked cell's combo drop-down is open.
                IsCellAlreadyEditing = dataGridCell.IsEditing ? true : comboBoxPopupIsOpen;
            }
        }

        private void DataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            UpdateCursor();

            // If the left mouse button is pressed down and the mouse is moving, it is time
            // to consider whether to start a drag operation
            if (_canUserStartDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                // Check for whether the movement should be considered a drag
                Point p = e.GetPosition(null);
                // Either axis past the system minimum counts. With a 4-pixel minimum, moving 5
                // pixels right and 0 down marks a drag, and moving back to within 4 pixels clears
                // the mark again.
                if (Math.Abs(p.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(p.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    _isUserDragging = true;
                }
                else
                {
                    _isUserDragging = false;
                }
            }
        }

        /// <summary>
        /// Retrieve the Data Grid Cells Presenter for the specified data grid row to be used as a "drag adorner",
        /// falling back to the row itself when no cells presenter is available.
        /// </summary>
        public static UIElement GetDragAdornerForRow(DataGridRow dataGridRow)
        {
            UIElement dragGhost = GetDataGridCellsPresenter(dataGridRow);
            if (dragGhost == null)
            {
                dragGhost = dataGridRow;
            }

            return dragGhost;
        }

        /// <summary>
        /// Retrieve the Data Grid Cells Presenter associated with the specified Data Grid Row.
        /// </summary>
        private static DataGridCellsPresenter GetDataGridCellsPresenter(DataGridRow dataGridRow)
        {
            // Reads the non-public CellsPresenter property of DataGridRow by reflection; if the
            // property is not found, null is returned and GetDragAdornerForRow falls back to the
            // whole row.
            PropertyInfo propInfo = dataGridRow.GetType().GetProperty("CellsPresenter", BindingFlags.Instance | BindingFlags.NonPublic);
            if (propInfo == null)
            {
                return null;
            }

            return propInfo.GetValue(dataGridRow, null) as DataGridCellsPresenter;
        }

        /// <summary>
        /// This class attaches it to no event. It starts a drag only after PreviewMouseMove has set
        /// the dragging flag and SelectedValue is not null. The pending edit is cancelled first,
        /// and both flags are cleared afterwards, so one button press yields at most one drag.
        /// </summary>
        public void DragDropMouseMove(MouseEventArgs e)
        {
            object selectedValue = SelectedValue;

            if (selectedValue != null && _isUserDragging)
            {
                CancelEdit();
                ViewModelDragAndDropHelper.DoDragDrop(e, this, selectedValue);
                _isUserDragging = false;
                _canUserStartDragging = false;
            }
        }

        private bool CanUserStartDragging()
        {
            bool canUserStartDragging = false;
            if (EnableDragDrop)
            {
                DataGridCell hitDataGridCell = GetCellMouseIsOver();
                // Only cells in a column whose header's ToString is exactly "Type" act as drag
                // handles; the comparison is case-sensitive.
                if (hitDataGridCell != null && hitDataGridCell.Column.Header != null && hitDataGridCell.Column.Header.ToString() == "Type")
                {
                    canUserStartDragging = true;
                }
            }

            return canUserStartDragging;
        }

        /// <summary>
        /// The user may want to get the data either from a cell or from a group item.
        /// </summary>
        public object GetDataAtMouseLocation()
        {
            // A cell under the mouse yields its row's data item; otherwise a group header yields
            // the group's Name; null when neither is hit.
            object result = null;
            DataGridCell hitDataGridCell = GetCellMouseIsOver();
            if (hitDataGridCell != null)
            {
                result = hitDataGridCell.DataContext;
            }
            else
            {
                GroupItem hitGroupItem = GetGroupItemMouseIsOver();
                if (hitGroupItem != null)
                {
                    // A GroupItem's DataContext is the CollectionViewGroup for its group.
                    result = ((CollectionViewGroup)hitGroupItem.DataContext).Name;
                }
            }

            return result;
        }

        #endregion

        #region Public helper methods

        /// <summary>
        /// Acts only when the grid itself, not a child, has keyboard focus and rows cannot be
        /// added. It focuses the selected row's cell in the first DataGridTextColumn, or in column
        /// 0 when there is none; columns [Template, Text, Text] give index 1.
        /// </summary>
        public void EnsureCellFocusForTyping()
        {
            if (CanUserAddRows == false && Keyboard.FocusedElement is BaseDataGrid)
            {
                // Find the first text column
                int index;
                for (index = 0; index < Columns.Count; index++)
                {
                    if (Columns[index] is DataGridTextColumn)
                    {
                        break;
                    }
                }

                // If there is no text column, focus the first cell
                if (index >= Columns.Count)
                {
                    index = 0;
                }

                // With no selection SelectedIndex is -1, which GetCell rejects, so nothing is
                // focused.
                DataGridCell dataGridCell = GetCell(SelectedIndex, index);
                if (dataGridCell != null)
                {
                    dataGridCell.Focus();
                }
            }
        }


        /// <summary>
        /// This function focuses the selected cell of the data grid. This is typically used in libraries to set focus to the data grid.
        /// </summary>
        public void FocusSelectedCell()
        {
            // Sets logical focus within this grid's focus scope through FocusManager instead of
            // calling Focus on the cell.
            if (CurrentColumn != null)
            {
                // Null when the selected row has no generated container, and then nothing happens.
                DataGridRow row = ItemContainerGenerator.ContainerFromItem(SelectedItem) as DataGridRow;

                if (row != null)
                {
                    DataGridCell dataGridCell = GetCell(row.GetIndex(), Columns.IndexOf(CurrentColumn));
                    if (dataGridCell != null)
                    {
                        FocusManager.SetFocusedElement(this, dataGridCell);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for out-of-range indexes or a row with no container. When the row exists
        /// but the cell is not generated yet, it scrolls that cell into view and asks once more.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridCell dataGridCell = null;
            if (0 <= row && row < Items.Count)
            {
                DataGridRow dataGridRow = GetRow(row);
                if (dataGridRow != null)
                {
                    DataGridCellsPresenter dataGridCellsPresenter = WpfHelper.GetVisualChild<DataGridCellsPresenter>(dataGridRow);
                    if (dataGridCellsPresenter != null && 0 <= column && column < Columns.Count)
                    {
                        // The column index is used directly as the container index in the row's
                        // cells presenter.
                        dataGridCell = (DataGridCell)dataGridCellsPresenter.ItemContainerGenerator.ContainerFromIndex(column);
                        if (dataGridCell == null)
                        {
                            // sometimes the cell is not created yet
                            ScrollIntoView(dataGridRow, Columns[column]);
                            dataGridCell = (DataGridCell)dataGridCellsPresenter.ItemContainerGenerator.ContainerFromIndex(column);
                        }
                    }
                }
            }

            return dataGridCell;
        }

        public DataGridRow GetRow(int index)
        {
            // Null for rows whose container is not currently generated, which under virtualization
            // means rows out of view.
            return (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
        }

        private DataGridRow GetRow(DataGridCellInfo cellInfo)
        {
            return ItemContainerGenerator.ContainerFromItem(cellInfo.Item) as DataGridRow;
        }

        #endregion

        #region Get mouse location methods

        /// <summary>
        /// Each visited element is written to HitDataGridCell; the first DataGridCell stops the hit
        /// test and stays there, while every other element overwrites the slot with null.
        /// </summary>
        private static HitTestFilterBehavior HitTestDataGridCellFilter(DependencyObject dependencyObject)
        {
            HitDataGridCell = dependencyObject as DataGridCell;
            if (HitDataGridCell != null)
            {
                return HitTestFilterBehavior.Stop;
            }

            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Returns null when no mouse position is available or no cell is hit.
        /// </summary>
        private DataGridCell GetCellMouseIsOver()
        {
            HitDataGridCell = null;

            Point? mousePoint = WpfHelper.GetMousePosition(this);
            if (mousePoint != null)
            {
                VisualTreeHelper.HitTest(this, HitTestDataGridCellFilter, new HitTestResultCallback(WpfHelper.HitTestResult), new PointHitTestParameters(mousePoint.Value));
            }

            return HitDataGridCell;
        }

        /// <summary>
        /// Same pattern as the cell filter, for row headers.
        /// </summary>
        private static HitTestFilterBehavior HitTestDataGridRowHeaderFilter(DependencyObject dependencyObject)
        {
            HitDataGridRowHeader = dependencyObject as DataGridRowHeader;
            if (HitDataGridRowHeader != null)
            {
                return HitTestFilterBehavior.Stop;
            }

            return HitTestFilterBehavior.Continue;
        }

        private DataGridRowHeader GetRowHeaderMouseIsOver()
        {
            HitDataGridRowHeader = null;

            Point? mousePoint = WpfHelper.GetMousePosition(this);
            if (mousePoint != null)
            {
                VisualTreeHelper.HitTest(this, HitTestDataGridRowHeaderFilter, new HitTestResultCallback(WpfHelper.HitTestResult), new PointHitTestParameters(mousePoint.Value));
            }

            return HitDataGridRowHeader;
        }

        /// <summary>
        /// Same pattern as the cell filter, for group items.
        /// </summary>
        private static HitTestFilterBehavior HitTestGroupItemFilter(DependencyObject dependencyObject)
        {
            HitGroupItem = dependencyObject as GroupItem;
            if (HitGroupItem != null)
            {
                return HitTestFilterBehavior.Stop;
            }

            return HitTestFilterBehavior.Continue;
        }

        private GroupItem GetGroupItemMouseIsOver()
        {
            HitGroupItem = null;

            Point? mousePoint = WpfHelper.GetMousePosition(this);
            if (mousePoint != null)
            {
                VisualTreeHelper.HitTest(this, HitTestGroupItemFilter, new HitTestResultCallback(WpfHelper.HitTestResult), new PointHitTestParameters(mousePoint.Value));
            }

            return HitGroupItem;
        }

        #endregion

        #region Cleanup methods

        /// <summary>
        /// Only the three cursors are released, and only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CellSelectorCursor.Dispose();
                DragDropCursor.Dispose();
                RowSelectorCursor.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reaches DataGridRow's non-public Tracker and calls its non-public StopTracking with the
        /// given root; each reflection step does nothing if the member is not found.
        /// </summary>
        private static void StopTracking(object rowTrackingRoot, DependencyObject dataGridRow)
        {
            PropertyInfo propInfo = typeof(DataGridRow).GetProperty("Tracker", BindingFlags.Instance | BindingFlags.NonPublic);
            if (propInfo != null)
            {
                object rowTracker = propInfo.GetValue(dataGridRow, null);
                if (rowTracker != null)
                {
                    MethodInfo mi = rowTracker.GetType().GetMethod("StopTracking", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (mi != null)
                    {
                        mi.Invoke(rowTracker, new object[] { rowTrackingRoot });
                    }
                }
            }
        }

        /// <summary>
        /// Resets the current cell and item, clears the static hit slots and LastClickedCell, then
        /// clears private base DataGrid fields by reflection so they stop referencing row items.
        /// Each reflective step is skipped if its member is not found. Finally it detaches the
        /// ItemsSource watcher added in the constructor.
        /// </summary>
        public void Cleanup()
        {
            SetCurrentValue(CurrentCellProperty, CurrentCellProperty.DefaultMetadata.DefaultValue);
            SetCurrentValue(CurrentItemProperty, CurrentItemProperty.DefaultMetadata.DefaultValue);
            HitDataGridCell = null;
            HitDataGridRowHeader = null;
            HitGroupItem = null;
            LastClickedCell = null;

            // Clean up an temporary editing row
            FieldInfo editingRowFieldInfo = typeof(System.Windows.Controls.DataGrid).GetField("_editingRowItem", BindingFlags.NonPublic | BindingFlags.Instance);
            if (editingRowFieldInfo != null)
            {
                editingRowFieldInfo.SetValue(this, null);
            }

            FieldInfo anchor = typeof(System.Windows.Controls.DataGrid).GetField("_selectionAnchor", BindingFlags.NonPublic | BindingFlags.Instance);
            if (anchor != null)
            {
                // The anchor's item is cleared first, then the anchor field itself is set to null.
                DataGridCellInfo? dataGridCellInfo = anchor.GetValue(this) as DataGridCellInfo?;
                if (dataGridCellInfo != null)
                {
                    FieldInfo fi = typeof(DataGridCellInfo).GetField("_item", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fi != null)
                    {
                        fi.SetValue(dataGridCellInfo, null);
                    }
                }

                anchor.SetValue(this, null);
            }

            // FocusedCell is a non-public property of the base grid; it is set to null.
            PropertyInfo focusedCell = typeof(System.Windows.Controls.DataGrid).GetProperty("FocusedCell", BindingFlags.NonPublic | BindingFlags.Instance);
            if (focusedCell != null)
            {
                focusedCell.SetValue(this, null, null);
            }

            _itemsSourcePropertyDescriptor.RemoveValueChanged(this, _itemsSourcePropertyChangedEventHandler);
        }
        #endregion
    }
}
