/*
 * Backs the dialog for building a custom hierarchy from chosen attributes under a dimension or
 * display folder. The view fills HierarchyName and HierarchyLevels, and Commit becomes available
 * once both are set. Commit then builds a constructed hierarchy with one level per attribute and
 * adds it to the parent's children. Both commands end by setting Close, whose change notification
 * is the view's signal to close.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    public class CreateHierarchyViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<AttributeCacheViewModel> _hierarchyLevels = new ObservableCollection<AttributeCacheViewModel>();

        private bool _close;
        private string _hierarchyName;

        public CreateHierarchyViewModel(CubeItemCacheViewModel cubeItemCacheViewModel)
        {
            // The parent is taken as a dimension, else as a display folder; any other view model
            // leaves ParentViewModel null.
            ParentViewModel = cubeItemCacheViewModel as DimensionCacheViewModel;
            if (ParentViewModel == null)
            {
                ParentViewModel = cubeItemCacheViewModel as DisplayFolderCacheViewModel;
            }
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
        }

        public CubeItemCacheViewModel ParentViewModel { get; set; }

        public bool Close
        {
            get { return _close; }
            set
            {
                // Notifying only on a real change means setting Close to true twice raises one
                // notification.
                if (_close != value)
                {
                    _close = value;
                    OnPropertyChanged("Close");
                }
            }
        }

        public string HierarchyName
        {
            get { return _hierarchyName; }
            set
            {
                if (value != _hierarchyName)
                {
                    _hierarchyName = value;
                    OnPropertyChanged("HierarchyName");
                }
            }
        }

        public ObservableCollection<AttributeCacheViewModel> HierarchyLevels
        {
            get { return _hierarchyLevels; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(info));
        }


        public PermissionedCommand<object> CommitCommand { get; private set; }

        public void CommitExecute(object notUsed)
        {
            // Every level is built against the first level's cube. CommitCanExecute ensures at
            // least one level exists before this runs.
            CubeCache cube = HierarchyLevels[0].Cube;

            var newHierarchy = new ConstructedHierarchyCache(HierarchyName, cube);
            // Levels keep the order of HierarchyLevels; for example, Year then Month gives a
            // two-level hierarchy with Year as its first level.
            foreach (AttributeCacheViewModel attributeCacheViewModel in HierarchyLevels)
            {
                var level = new ConstructedLevelCache(attributeCacheViewModel.AttributeCache, cube);
                newHierarchy.Levels.Add(level);
            }
            ParentViewModel.CubeItemCache.Children.Add(newHierarchy);

            Close = true;
        }

        public bool CommitCanExecute(object notUsed)
        {
            // Commit requires a non-empty name and at least one level.
            if (string.IsNullOrEmpty(HierarchyName) || HierarchyLevels.Count < 1)
            {
                return false;
            }

            return true;
        }

        public PermissionedCommand<object> CancelCommand { get; set; }

        public void CancelExecute(object notUsed)
        {
            Close = true;
        }

        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }
    }
}
