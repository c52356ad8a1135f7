/*
 * View model behind the dimension-type dialog. It offers every dimension type and starts at the
 * dimension's own choice, or at the type the cube gives it when the user has made none. OK stores
 * the chosen type as the dimension's custom type, which decides its icon and drop behaviour; OK and
 * Cancel both end by setting Close. Each setter notifies only on a real change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Lets the user choose the type of a dimension.
    /// </summary>
    public class EditDimensionTypeViewModel : INotifyPropertyChanged
    {
        private DimensionCacheType _selectedType;
        private bool _close;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditDimensionTypeViewModel"/> class.
        /// </summary>
        /// <param name="dimension">The dimension whose type is edited.</param>
        public EditDimensionTypeViewModel(DimensionCacheViewModel dimension)
        {
            Dimension = dimension;
            DimensionTypes = Enum.GetValues(typeof(DimensionCacheType)).Cast<DimensionCacheType>().ToList();

            DimensionCache cache = dimension.DimensionCache;
            _selectedType = cache.DimensionTypeCustom == DimensionCacheType.Unassigned ? cache.DimensionType : cache.DimensionTypeCustom;

            OkCommand = new PermissionedCommand<object>(OkExecute, OkCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
        }

        public DimensionCacheViewModel Dimension { get; private set; }

        public IList<DimensionCacheType> DimensionTypes { get; private set; }

        public DimensionCacheType SelectedType
        {
            get { return _selectedType; }
            set
            {
                if (_selectedType != value)
                {
                    _selectedType = value;
                    OnPropertyChanged("SelectedType");
                }
            }
        }

        /// <summary>
        /// Set to true when the dialog is done; bound to the dialog's CloseWindow property.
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

        public PermissionedCommand<object> OkCommand { get; private set; }

        public PermissionedCommand<object> CancelCommand { get; private set; }

        #endregion

        private bool OkCanExecute(object notUsed)
        {
            return true;
        }

        private void OkExecute(object notUsed)
        {
            Dimension.DimensionCache.DimensionTypeCustom = SelectedType;
            Close = true;
        }

        private bool CancelCanExecute(object notUsed)
        {
            return true;
        }

        private void CancelExecute(object notUsed)
        {
            Close = true;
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
