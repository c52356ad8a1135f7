/*
 * View model behind the drillthrough column editor of one measure group. It lists the cube's
 * dimensions with their attributes and levels; an item is checked when it is in the measure
 * group's drillthrough column list, unchecked when neither it nor any item below it is, and
 * indeterminate in between. Clicking a check box toggles the item: an item that was checked (or
 * indeterminate) leaves the list together with everything below it, and an unchecked one joins it.
 * Each change to the list refreshes the check boxes; unloading the editor stops that.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Chooses the columns that drillthrough on a measure group returns.
    /// </summary>
    public class DrillthroughEditorViewModel : INotifyPropertyChanged
    {
        private bool _close;

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillthroughEditorViewModel"/> class.
        /// </summary>
        /// <param name="measureGroupCache">The measure group whose drillthrough columns are edited.</param>
        public DrillthroughEditorViewModel(MeasureGroupCache measureGroupCache)
        {
            MeasureGroupCache = measureGroupCache;
            MeasureGroupCache.DrillthroughColumnList.CollectionChanged += DrillthroughColumnList_CollectionChanged;

            ToggleCommand = new PermissionedCommand<CubeItemCache>(ToggleExecute, ToggleCanExecute);
            CloseCommand = new PermissionedCommand<object>(CloseExecute, CloseCanExecute);
        }

        public MeasureGroupCache MeasureGroupCache { get; private set; }

        /// <summary>
        /// Gets the cube's dimensions, the roots of the editor's tree.
        /// </summary>
        public IEnumerable<DimensionCache> Dimensions
        {
            get { return MeasureGroupCache.Cube.Dimensions; }
        }

        public string DocumentationPath
        {
            get { return "UsingVividsEnhancedPivotTableFeatures.html"; }
        }

        /// <summary>
        /// Gets or sets whether the clicked check box was checked before the click; the editor sets
        /// it as the mouse goes down, before the box toggles.
        /// </summary>
        public bool PreviousIsChecked { get; set; }

        /// <summary>
        /// Set to true when the editor is done; bound to the editor's CloseWindow property.
        /// </summary>
        public bool Close
        {
            get { return _close; }
            set
            {
                if (_close != value)
                {
                    _close = value;
                    OnPropertyChanged("Close");
                }
            }
        }

        #region Command Properties

        public PermissionedCommand<CubeItemCache> ToggleCommand { get; private set; }

        public PermissionedCommand<object> CloseCommand { get; private set; }

        #endregion

        /// <summary>
        /// AllInList when the item itself is listed, or every item below it is; NoneInList when
        /// neither it nor anything below it is listed; SomeInList otherwise; Unknown without an
        /// item or measure group.
        /// </summary>
        public static ChildState GetMyState(CubeItemCache cubeItemCache, MeasureGroupCache measureGroupCache)
        {
            if (cubeItemCache == null || measureGroupCache == null)
            {
                return ChildState.Unknown;
            }

            if (measureGroupCache.DrillthroughColumnList.Contains(cubeItemCache))
            {
                return ChildState.AllInList;
            }

            if (cubeItemCache.Children.Count == 0)
            {
                return ChildState.NoneInList;
            }

            var childStates = cubeItemCache.Children.Select(child => GetMyState(child, measureGroupCache)).ToList();
            if (childStates.All(state => state == ChildState.AllInList))
            {
                return ChildState.AllInList;
            }

            return childStates.All(state => state == ChildState.NoneInList) ? ChildState.NoneInList : ChildState.SomeInList;
        }

        /// <summary>
        /// Stops following the measure group's list once the editor is unloaded, so the model does
        /// not keep the editor alive.
        /// </summary>
        public void UnloadDrillthroughEditor()
        {
            MeasureGroupCache.DrillthroughColumnList.CollectionChanged -= DrillthroughColumnList_CollectionChanged;
        }

        private bool ToggleCanExecute(CubeItemCache item)
        {
            return item != null;
        }

        private void ToggleExecute(CubeItemCache item)
        {
            if (PreviousIsChecked)
            {
                RemoveWithDescendants(item);
            }
            else if (!MeasureGroupCache.DrillthroughColumnList.Contains(item))
            {
                MeasureGroupCache.DrillthroughColumnList.Add(item);
            }
        }

        private void RemoveWithDescendants(CubeItemCache item)
        {
            MeasureGroupCache.DrillthroughColumnList.Remove(item);
            foreach (CubeItemCache child in item.Children)
            {
                RemoveWithDescendants(child);
            }
        }

        private bool CloseCanExecute(object notUsed)
        {
            return true;
        }

        private void CloseExecute(object notUsed)
        {
            Close = true;
        }

        private void DrillthroughColumnList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The check boxes bind to MeasureGroupCache, so this makes them ask again.
            OnPropertyChanged("MeasureGroupCache");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
