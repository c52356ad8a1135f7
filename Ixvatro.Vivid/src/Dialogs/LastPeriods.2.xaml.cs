/*
 * View model for adding a last-N-periods calculation. The user supplies a name and a count, and
 * Commit passes them, along with the selected period's cube item cache, to
 * TimeFunctions.LastNPeriods and then sets Close. Cancel just sets Close. Close raises
 * PropertyChanged like the other properties, so whatever watches it can shut the dialog.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Converters;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    public class LastPeriodsViewModel : INotifyPropertyChanged
    {
        private string _name;
        private int _numberOfPeriods;
        private bool _close;


        /// <summary>
        /// SelectedPeriod must not be null by the time of commit, because LastPeriodsExecute reads
        /// its CubeItemCache.
        /// </summary>
        public LastPeriodsViewModel(CubeItemCacheViewModel selectedPeriod)
        {
            SelectedPeriod = selectedPeriod;
            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
        }

        public CubeItemCacheViewModel SelectedPeriod { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Starts at 0 and is not range-checked here; whatever value is bound goes straight to
        /// LastNPeriods.
        /// </summary>
        public int NumberOfPeriods
        {
            get
            {
                return _numberOfPeriods;
            }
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
            get
            {
                return _close;
            }
            set
            {
                if (_close != value)
                {
                    _close = value;
                    OnPropertyChanged("Close");
                }
            }
        }


        public PermissionedCommand<object> CommitCommand { get; private set; }
        /// <summary>
        /// Runs the calculation, since LastPeriodsCanExecute always returns true, and closes in
        /// either case.
        /// </summary>
        public void CommitExecute(object notUsed)
        {
            if (LastPeriodsCanExecute(null))
            {
                LastPeriodsExecute(null);
            }

            Close = true;
        }
        /// <summary>
        /// Commit is allowed only once Name is non-empty; a null or empty name disables it.
        /// </summary>
        public bool CommitCanExecute(object notUsed)
        {
            if (string.IsNullOrEmpty(Name)) return false;
            else return true;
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


        public PermissionedCommand<object> LastPeriodsCommand { get; set; }
        /// <summary>
        /// Reads SelectedPeriod at call time, so it uses whatever period was assigned last.
        /// </summary>
        public void LastPeriodsExecute(object notUsed)
        {
            TimeFunctions.LastNPeriods(NumberOfPeriods, Name, SelectedPeriod.CubeItemCache);
        }
        /// <summary>
        /// Static and always true, so it never blocks CommitExecute.
        /// </summary>
        public static bool LastPeriodsCanExecute(object notUsed)
        {
            return true;
        }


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
