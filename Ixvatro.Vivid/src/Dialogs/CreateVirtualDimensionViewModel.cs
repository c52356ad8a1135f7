/*
 * Drives a dialog that adds a virtual dimension to a cube. The user supplies a name and picks a
 * type from a fixed list; committing maps the type name through
 * CubeItemCacheViewModel.GetTypeFilterTypeDimension, builds a VirtualDimensionCache and appends it
 * to the cube's dimensions. Both commit and cancel end the dialog by setting Close, which the view
 * observes through PropertyChanged.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Vivid.ViewModel;

    /// <summary>
    /// Implements the interaction logic for the CreateVirtualDimensionView for a view model.
    /// </summary>
    public class CreateVirtualDimensionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The cube that receives the new dimension; it is given once in the constructor.
        /// </summary>
        private CubeCache _cubeCache;
        private bool _close;
        private string _virtualDimensionName;
        /// <summary>
        /// The default type "Unknown" is one of the entries in the list below, so the selection
        /// starts on a valid choice.
        /// </summary>
        private string _selectedItem = "Unknown";

        /// <summary>
        /// Type names offered in the dialog; the chosen string is converted to a dimension type
        /// only at commit.
        /// </summary>
        private readonly List<string> _dimensionTypes = new List<string>()
                                                            {
                                                                "Accounts",
                                                                "Bill Of Materials",
                                                                "Channel",
                                                                "Currency",
                                                                "Customers",
                                                                "Geography",
                                                                "Measure",
                                                                "Organization",
                                                                "Other",
                                                                "Promotion",
                                                                "Products",
                                                                "Quantitative", 
                                                                "Rates",
                                                                "Scenario",
                                                                "Time",
                                                                "Unknown",
                                                                "Utility"
                                                            };

        public CreateVirtualDimensionViewModel(CubeCache cubeCache)
        {
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);

            _cubeCache = cubeCache;
        }

        /// <summary>
        /// Raises PropertyChanged only on a change, so setting it to true a second time sends no
        /// new notification.
        /// </summary>
        public bool Close
        {
            get
            {
                return _close;
            }

            set
            {
                if (this._close != value)
                {
                    this._close = value;
                    this.OnPropertyChanged("Close");
                }
            }
        }

        public string VirtualDimensionName
        {
            get
            {
                return _virtualDimensionName;
            }

            set
            {
                if (value != _virtualDimensionName)
                {
                    _virtualDimensionName = value;
                    this.OnPropertyChanged("VirtualDimensionName");
                }
            }
        }

        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (value != _selectedItem)
                {
                    _selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                }
            }
        }

        public List<string> DimensionTypes
        {
            get { return _dimensionTypes; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(
                    this,
                    new PropertyChangedEventArgs(info));
            }
        }

        #endregion    //  INotifyPropertyChanged

        public PermissionedCommand<object> CommitCommand
        {
            get;
            private set;
        }

        public void CommitExecute(object notUsed)
        {
            // The name and the mapped type are read at commit time, so changes made before
            // clicking commit are used.
            var dimension = new VirtualDimensionCache(VirtualDimensionName, CubeItemCacheViewModel.GetTypeFilterTypeDimension(SelectedItem), _cubeCache);
            // The dimension is appended to the cube's collection directly; cancelling afterwards
            // does not remove it.
            _cubeCache.Dimensions.Add(dimension);

            Close = true;
        }

        public bool CommitCanExecute(object notUsed)
        {
            // A null or empty name disables commit; a name of only spaces passes this check.
            if (string.IsNullOrEmpty(VirtualDimensionName))
            {
                return false;
            }

            return true;
        }

        public PermissionedCommand<object> CancelCommand
        {
            get;
            set;
        }

        public void CancelExecute(object notUsed)
        {
            // Cancel only closes the dialog; nothing is added to the cube.
            Close = true;
        }

        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }
    }
}
