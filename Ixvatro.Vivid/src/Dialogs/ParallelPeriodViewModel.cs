/*
 * View model behind the parallel-period dialog; it works on one measure or on several. Both
 * constructors create the Commit and Cancel commands and pass dimensionItems with PeriodsFlat to
 * Helper.FlattenPeriods. They differ only in where Measures comes from. Commit finds the
 * HierarchyCache for the chosen level and passes all measures, the level, the period count and the
 * name to TimeFunctions.ParallelPeriod. Both commands end by setting Close, and each setter
 * notifies only on a real change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Provides a non-modal dialog for performing the Parallel Period calculation.
    /// </summary>
    public class ParallelPeriodViewModel : INotifyPropertyChanged
    {
        private LevelCache _selectedItem;
        private string _name;
        private int _numberOfPeriods;
        private bool _close;
        /// <summary>
        /// Created once and handed to FlattenPeriods by the constructor. The getter always returns
        /// this same instance.
        /// </summary>
        private ObservableCollection<LevelCache> _periodsFlat = new ObservableCollection<LevelCache>();

        /// <summary>
        /// Wraps the single measure in a new list, so the rest of the class handles only Measures.
        /// </summary>
        public ParallelPeriodViewModel(ICollection<AttributeCache> dimensionItems, MeasureCacheViewModel measure)
        {
            Measures = new List<MeasureCacheViewModel>();
            Measures.Add(measure);
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            Helper.FlattenPeriods(dimensionItems, PeriodsFlat);
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so changes made to it later are seen
        /// at commit.
        /// </summary>
        public ParallelPeriodViewModel(ICollection<AttributeCache> dimensionItems, IList<MeasureCacheViewModel> measures)
        {
            Measures = measures;
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            Helper.FlattenPeriods(dimensionItems, PeriodsFlat);
        }

        public IList<MeasureCacheViewModel> Measures { get; set; }

        /// <summary>
        /// Returns the first entry of Measures, or null when the list is null or empty.
        /// </summary>
        public MeasureCacheViewModel FirstMeasure
        {
            get
            {
                if (Measures != null && Measures.Count > 0)
                    return Measures[0];
                return null;
            }
        }

        public ObservableCollection<LevelCache> PeriodsFlat
        {
            get { return _periodsFlat; }
        }

        public LevelCache SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public int NumberOfPeriods
        {
            get { return _numberOfPeriods; }
            set
            {
                if (value != _numberOfPeriods)
                {
                    _numberOfPeriods = value;
                    OnPropertyChanged("NumberOfPeriods");
                }
            }
        }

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

        public PermissionedCommand<object> CommitCommand { get; private set; }
        /// <summary>
        /// Closes without doing any work when there are no measures. Otherwise
        /// TimeFunctions.ParallelPeriod runs only if SelectedItem.FirstThisOrParent returns a
        /// HierarchyCache, and the dialog closes in either case.
        /// </summary>
        public void CommitExecute(object notUsed)
        {
            if (Measures == null || Measures.Count == 0)
            {
                Close = true;
                return;
            }

            HierarchyCache timeDimensionHierarchy = SelectedItem != null ? SelectedItem.FirstThisOrParent<HierarchyCache>() : null;
            if (timeDimensionHierarchy != null)
            {
                TimeFunctions.ParallelPeriod(Measures, SelectedItem, NumberOfPeriods, timeDimensionHierarchy, Name);
            }
            Close = true;
        }

        /// <summary>
        /// Commit is enabled exactly when Name is non-empty.
        /// </summary>
        public bool CommitCanExecute(object notUsed)
        {
            if (String.IsNullOrEmpty(Name))
                return false;

            return true;
        }

        public PermissionedCommand<object> CancelCommand { get; set; }
        /// <summary>
        /// Cancel creates nothing and only sets Close.
        /// </summary>
        public void CancelExecute(object notUsed)
        {
            Close = true;
        }

        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion
    }
}
