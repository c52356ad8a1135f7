/*
 * View model behind the rolling-results dialog. The constructor fills Hierarchies with the given
 * time attribute caches and creates the Commit and Cancel commands; the view binds SelectedPeriod,
 * AggregationOperator, Name and NumberOfPeriods. Commit finds the hierarchy for the selected
 * period and passes the measure, period count, name and the operator's Tag to
 * TimeFunctions.RollingResults. Both commands end by setting Close, which raises a change
 * notification. Each setter raises PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Provides a non-modal dialog for performing the Rolling Results calculation.
    /// </summary>
    public class RollingResultViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<DimensionItemCache> _hierarchies = new ObservableCollection<DimensionItemCache>();
        private HierarchyCache _selectedPeriod;
        /// <summary>
        /// The chosen combo-box item itself is kept, and its Tag supplies the aggregation text at
        /// commit.
        /// </summary>
        private ComboBoxItem _aggregationOperator;
        private string _name;
        private int _numberOfPeriods;
        private bool _close;

        /// <summary>
        /// The items are copied once, so later changes to timeDimensionItems do not reach
        /// Hierarchies.
        /// </summary>
        public RollingResultViewModel(IEnumerable<AttributeCache> timeDimensionItems, MeasureCacheViewModel measure)
        {
            Measure = measure;
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);

            foreach (AttributeCache cache in timeDimensionItems)
                Hierarchies.Add(cache);
        }

        public MeasureCacheViewModel Measure { get; set; }

        public ObservableCollection<DimensionItemCache> Hierarchies
        {
            get { return _hierarchies; }
        }

        public HierarchyCache SelectedPeriod
        {
            get { return _selectedPeriod; }
            set
            {
                if (_selectedPeriod != value)
                {
                    _selectedPeriod = value;
                    OnPropertyChanged("SelectedPeriod");
                }
            }
        }

        public ComboBoxItem AggregationOperator
        {
            get { return _aggregationOperator; }
            set
            {
                if (value != _aggregationOperator)
                {
                    _aggregationOperator = value;
                    OnPropertyChanged("AggregationOperator");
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
        /// With no measure, Commit only closes. Otherwise TimeFunctions.RollingResults runs only if
        /// SelectedPeriod.FirstThisOrParent returns a HierarchyCache and an AggregationOperator is
        /// chosen; in either case the dialog closes. AggregationOperator.Tag is passed as a string,
        /// or as null when the Tag is not a string.
        /// </summary>
        public void CommitExecute(object notUsed)
        {
            if (Measure == null)
            {
                Close = true;
                return;
            }      

            HierarchyCache timeDimensionHierarchy = SelectedPeriod == null ? null : SelectedPeriod.FirstThisOrParent<HierarchyCache>();
            if (timeDimensionHierarchy != null && AggregationOperator != null)
            {
                TimeFunctions.RollingResults(Measure, NumberOfPeriods, timeDimensionHierarchy, Name, AggregationOperator.Tag as string);
            }
            Close = true;
        }

        /// <summary>
        /// Commit is enabled exactly when Name is non-empty. The period, count and operator do not
        /// affect this.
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
