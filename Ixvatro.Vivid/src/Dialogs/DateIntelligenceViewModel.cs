/*
 * Backs the date-intelligence dialog, turning a chosen day member and a set of hierarchy levels
 * into the hierarchy's period settings. The constructor fills LevelList with a placeholder
 * followed by the hierarchy's levels, then picks each period's default from the levels' types. The
 * five period indexes are positions in that list. Picking a member through SelectMemberCommand
 * sets MemberDay, which enables CommitCommand. Commit parses the member name into a day pattern,
 * copies the chosen levels and the date offset onto the hierarchy, asks it to generate named sets,
 * and then sets Close on both success and failure.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    public class DateIntelligenceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each period index is a position in LevelList; 0 is the "None selected" placeholder, so a
        /// period whose level was never chosen maps to no level.
        /// </summary>
        private int _weekIndex;
        private int _monthIndex;
        private int _quarterIndex;
        private int _semesterIndex;
        private int _yearIndex;
        private string _referenceYear;
        private string _referenceMonth;
        private string _referenceDay;
        /// <summary>
        /// Set only from a member picked in the member viewer; commit is allowed only once it is
        /// non-null.
        /// </summary>
        private LevelMemberCache _memberDay;
        /// <summary>
        /// Holds objects because entry 0 is a plain string and the rest are level view models.
        /// </summary>
        private readonly ObservableCollection<object> _levelList = new ObservableCollection<object>();
        private bool _close;
        private DateTime _selectedDate;

        public DateIntelligenceViewModel(CubeItemCacheViewModel cubeItemCacheViewModel)
        {
            HierarchyName = cubeItemCacheViewModel.Name;
            // Any item that is not a hierarchy gives a null Hierarchy, and LevelList then holds
            // only the placeholder.
            Hierarchy = cubeItemCacheViewModel as HierarchyCacheViewModel;

            CommitCommand = new PermissionedCommand<object>(CommitExecute, CommitCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            SelectMemberCommand = new PermissionedCommand<object>(SelectMemberExecute, SelectMemberCanExecute);

            // Going through the setter also fills the reference day, month and year strings, since
            // the new value differs from the default DateTime.
            SelectedDate = DateTime.Now;

            // Added first so that index 0, the default of every period index, means no level.
            LevelList.Add("None selected");

            if (Hierarchy != null)
            {
                foreach (LevelCacheViewModel item in Hierarchy.Levels)
                {
                    LevelList.Add(item);
                }
            }

            SetDefaultLevel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Time from the selected date to the moment of commit; a date picked ten days back gives
        /// ten days.
        /// </summary>
        public TimeSpan ReferenceDateDelta { get; set; }

        public int WeekIndex
        {
            get 
            { 
                return _weekIndex; 
            }

            set
            {
                if (_weekIndex != value)
                {
                    _weekIndex = value;
                    OnPropertyChanged("WeekIndex");
                }
            }
        }

        public int MonthIndex
        {
            get 
            {
                return _monthIndex;
            }

            set
            {
                if (_monthIndex != value)
                {
                    _monthIndex = value;
                    OnPropertyChanged("MonthIndex");
                }
            }
        }

        public int QuarterIndex
        {
            get 
            {
                return _quarterIndex;
            }

            set
            {
                if (_quarterIndex != value)
                {
                    _quarterIndex = value;
                    OnPropertyChanged("QuarterIndex");
                }
            }
        }

        public int SemesterIndex
        {
            get 
            {
                return _semesterIndex;
            }

            set
            {
                if (_semesterIndex != value)
                {
                    _semesterIndex = value;
                    OnPropertyChanged("SemesterIndex");
                }
            }
        }

        public int YearIndex
        {
            get 
            {
                return _yearIndex;
            }

            set
            {
                if (_yearIndex != value)
                {
                    _yearIndex = value;
                    OnPropertyChanged("YearIndex");
                }
            }
        }

        public string ReferenceYear
        {
            get 
            {
                return _referenceYear;
            }

            set
            {
                if (value != _referenceYear)
                {
                    _referenceYear = value;
                    OnPropertyChanged("ReferenceYear");
                }
            }
        }

        public string ReferenceMonth
        {
            get 
            {
                return _referenceMonth;
            }

            set
            {
                if (value != _referenceMonth)
                {
                    _referenceMonth = value;
                    OnPropertyChanged("ReferenceMonth");
                }
            }
        }

        public string ReferenceDay
        {
            get 
            {
                return _referenceDay;
            }

            set
            {
                if (value != _referenceDay)
                {
                    _referenceDay = value;
                    OnPropertyChanged("ReferenceDay");
                }
            }
        }

        public LevelMemberCache MemberDay
        {
            get 
            {
                return _memberDay; 
            }

            set 
            {
                if (value != _memberDay)
                {
                    _memberDay = value;
                    OnPropertyChanged("MemberDay");
                }
            }
        }

        /// <summary>
        /// Filled by ParseMembers from the first and second items returned by
        /// DateParsing.ParsePeriod.
        /// </summary>
        public string DayRegex { get; set; }

        public string DayPattern { get; set; }

        public HierarchyCacheViewModel Hierarchy { get; set; }

        public string HierarchyName { get; set; }

        public ObservableCollection<object> LevelList { get { return _levelList; } }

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

        public DateTime SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                if (value != _selectedDate)
                {
                    _selectedDate = value;
                    // The reference strings are refreshed before the change is raised, so
                    // listeners see them already matching the new date.
                    UpdateReferencedDate();
                    OnPropertyChanged("SelectedDate");
                }
            }
        }

        /// <summary>
        /// Walks every level and gives each period index the position of the level with the
        /// matching time type. When two levels share a type, the later one wins. Levels of other
        /// types, and the placeholder, leave the indexes unchanged. An exception while reading a
        /// level's type is swallowed, so that level simply sets no default.
        /// </summary>
        private void SetDefaultLevel()
        {
            for (var i = 0; i < LevelList.Count; i++)
            {
                var levelViewModel = LevelList[i] as LevelCacheViewModel;
                if (levelViewModel != null)
                {
                    var levelCache = levelViewModel.LevelCache;

                    if (levelCache != null)
                    {
                        try
                        {
                            switch (levelCache.LevelType)
                            {
                                case LevelType.TimeYears:
                                    YearIndex = i;
                                    break;
                                case LevelType.TimeHalfYears:
                                    SemesterIndex = i;
                                    break;
                                case LevelType.TimeQuarters:
                                    QuarterIndex = i;
                                    break;
                                case LevelType.TimeMonths:
                                    MonthIndex = i;
                                    break;
                                case LevelType.TimeWeeks:
                                    WeekIndex = i;
                                    break;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        private void UpdateReferencedDate()
        {
            // Day and year come out as culture-formatted digits, and the month comes out as its
            // name in the current culture, so month 3 reads "March" under an English culture.
            ReferenceDay = SelectedDate.Day.ToString((CultureInfo.CurrentCulture));
            ReferenceYear = SelectedDate.Year.ToString((CultureInfo.CurrentCulture));
            ReferenceMonth = Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetMonthName(SelectedDate.Month);
        }

        /// <summary>
        /// Index 0 gives null because the placeholder is not a level view model; an index past the
        /// end of the list throws.
        /// </summary>
        private LevelCache GetLevelCacheFromIndex(int index)
        {
            var levelViewModel = LevelList[index] as LevelCacheViewModel;

            return levelViewModel == null ? null : levelViewModel.LevelCache;
        }

        /// <summary>
        /// Needs MemberDay and Hierarchy to be set. When the member name cannot be parsed, it
        /// returns false before touching the hierarchy. Otherwise it writes the pattern, the day
        /// level and the five period levels (null for unselected periods), marks the hierarchy
        /// initialized, and stores the date offset.
        /// </summary>
        public bool ParseMembers()
        {
            var result = DateParsing.ParsePeriod(MemberDay.Name.GetMembersString(), DateType.Day);
            if (result == null)
                return false;

            DayRegex = result.Item1;
            DayPattern = result.Item2;

            Hierarchy.DayRegex = DayRegex;
            Hierarchy.DayPattern = DayPattern;
            
            Hierarchy.DayDateIntelligence = MemberDay.Level;
            Hierarchy.WeekDateIntelligence = GetLevelCacheFromIndex(WeekIndex);
            Hierarchy.MonthDateIntelligence = GetLevelCacheFromIndex(MonthIndex);
            Hierarchy.QuarterDateIntelligence = GetLevelCacheFromIndex(QuarterIndex);
            Hierarchy.SemesterDateIntelligence = GetLevelCacheFromIndex(SemesterIndex);
            Hierarchy.YearDateIntelligence = GetLevelCacheFromIndex(YearIndex);
            Hierarchy.IsDateIntelligenceInitialized = true;
            // Measured against the current time at commit, so the offset tracks how far back the
            // user picked, not when the dialog opened.
            ReferenceDateDelta = DateTime.Now - SelectedDate;
            Hierarchy.ReferenceDateDelta = ReferenceDateDelta;
            
            return true;
        }

        /// <summary>
        /// Subscribed when the member viewer opens; selections that yield no member leave the
        /// current MemberDay as it is.
        /// </summary>
        internal void ViewMembersViewModel_PropertyChanged_Day(object sender, PropertyChangedEventArgs e)
        {
            var member = GetMemberFromEvent(sender, e);

            if (member != null)
            {
                MemberDay = member;
            }
        }

        /// <summary>
        /// Gives a member only when SelectedItem changed on a member viewer whose selection is a
        /// level member; every other case gives null.
        /// </summary>
        internal LevelMemberCache GetMemberFromEvent(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                var viewMembersViewModel = sender as ViewMembersViewModel;

                if (viewMembersViewModel != null)
                {
                    var memberCacheViewModel = viewMembersViewModel.SelectedItem as LevelMemberCacheViewModel;

                    return memberCacheViewModel == null ? null : memberCacheViewModel.LevelMemberCache;
                }

            }

            return null;
        }

        #region Commands

        
        public PermissionedCommand<object> SelectMemberCommand { get; set; }
        public void SelectMemberExecute(object whichLevel)
        {
            // Only the "Day" parameter opens a viewer; any other value, including a non-string,
            // does nothing.
            var memberLevel = whichLevel as string;

            switch (memberLevel)
            {
                case "Day":
                    ViewMembersViewModel.ViewMembers(Hierarchy, ViewMembersViewModel_PropertyChanged_Day);
                    break;
                default: return;
            }
        }

        public bool SelectMemberCanExecute(object notUsed)
        {
            return true;
        }


        public PermissionedCommand<object> CommitCommand { get; private set; }
        public void CommitExecute(object notUsed)
        {

            // Named sets are generated only after ParseMembers has copied every setting onto the
            // hierarchy.
            if (ParseMembers())
            {
                Hierarchy.HierarchyCache.GenerateDateIntelligenceNamedSets(DateParsing.DateIntelligenceNamedSets);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Could not create Date Intelligence sets due to how cube is constructed",
                    "Can't create Date Intelligence sets", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }

            // Set on both paths, so the dialog closes even after the error message.
            Close = true;
        }
        public bool CommitCanExecute(object notUsed)
        {
            // Guards ParseMembers, which reads MemberDay's name and level.
            return MemberDay != null;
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

        #endregion
    }
}
