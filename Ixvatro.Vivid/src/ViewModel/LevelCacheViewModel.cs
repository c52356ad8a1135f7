/*
 * Wraps a hierarchy level for the tree and property grid, and passes its properties through to the
 * LevelCache model. Levels form a chain: each view model builds a view model for its model's
 * Child, which in turn builds its own. Creating the top level therefore builds the whole chain of
 * descendants at once. When a "Child" property change arrives through
 * NotifySingletonPropertyChanged, the child view model is rebuilt from the model. CreateViewModel
 * hands constructed levels to their own view model type.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    /// <summary>
    /// A LevelCacheViewModel wraps a LevelCache and represents a level.
    /// </summary>
    public class LevelCacheViewModel: CubeItemCacheViewModel
    {
        #region Singleton

        /// <summary>
        /// Creates a view model using the passed model.
        /// </summary>
        /// <param name="levelCache">The model.</param>
        /// <param name="logicalParent">The logical parent.</param>
        /// <param name="treeParent">The tree parent.</param>
        /// <returns>
        /// A view-model for the model.
        /// </returns>
        public new static LevelCacheViewModel CreateViewModel(
            LevelCache levelCache, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // Constructed levels get their own view model; every other level model gets the plain
            // wrapper.
            if (levelCache is ConstructedLevelCache)
                return ConstructedLevelCacheViewModel.CreateViewModel(levelCache as ConstructedLevelCache, logicalParent, treeParent);

            return new LevelCacheViewModel(levelCache, logicalParent, treeParent);
        }

        #endregion

        #region Singleton Child Property

        //"Child" is a subordinate viewmodel of the same type that wraps the decendant metadata

        public override void NotifySingletonPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // Only a change named "Child" rebuilds the child view model. Every notice, including
            // that one, is then passed on to the base class.
            if (e.PropertyName == "Child")
                this.OnChildChanged();

            base.NotifySingletonPropertyChanged(sender, e);
        }

        /// <summary>
        /// Builds a new child view model rather than updating the old one, with this level as both
        /// its logical and its tree parent. Because it goes through CreateViewModel, the new child
        /// builds its own Child in turn, down to a level whose model Child is null.
        /// </summary>
        protected void OnChildChanged()
        {
            if (this.LevelCache.Child == null)
                this.Child = null;
            else
                this.Child = CreateViewModel(this.LevelCache.Child, this, this);
        }
        #endregion
        
        /// <summary>
        /// Children will build themselves based on the passed model object.
        /// </summary>
        /// <param name="levelCache">The model object.</param>
        /// <param name="logicalParent">The view model parent.</param>
        private void InitializeViewModel(
            LevelCache levelCache, ViewModelBase logicalParent)
        {
            // Set Levelcache to levelcache that was passed in during creation of viewmodel
            this.LevelCache = levelCache;

            // Set the levelcache context menu name
            this.ContextMenuName = "LevelCacheContextMenu";

            // Update the levelcache's child based on the passed in child levelcache
            this.OnChildChanged();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        [Browsable(false)]
        public LevelCache LevelCache { get; private set; }

        /// <summary>
        /// Backing field for Child; it is only assigned through the private setter, which
        /// OnChildChanged calls.
        /// </summary>
        private LevelCacheViewModel _child;

        /// <summary>
        /// Gets the view model of the child level.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Child")]
        public LevelCacheViewModel Child
        {
            get
            {
                return _child;
            }
            private set
            {
                // The reference check skips the notice when the same object, or null again, is
                // assigned. OnChildChanged always creates a new object for a non-null model child,
                // so a rebuild always notifies.
                if (_child != value)
                {
                    _child = value;
                    this.OnPropertyChanged("Child");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is active.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Is Active")]
        public bool IsActive
        {
            get
            {
                return this.LevelCache.IsActive;
            }
            set
            {
                this.LevelCache.IsActive = value;
            }
        }

        /// <summary>
        /// Gets the level's visible items.
        /// </summary>
        [DisplayName("Visible Level Items")]
        [Browsable(true)]
        public ObservableCollection<string> VisibleLevelItems
        {
            get
            {
                // Read-only pass-through; there is no setter, so the property itself cannot be
                // replaced through this view model.
                return this.LevelCache.VisibleLevelItems;
            }
        }

        /// <summary>
        /// Gets the drilled down members.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Drilled Down Members")]
        public ObservableCollection<string> DrilledDownMembers
        {
            get
            {
                return this.LevelCache.DrilledDownMembers;
            }
        }

        /// <summary>
        /// Gets or sets the level's depth. The depth can refer to the number of children (a children level's depth is 1)
        /// or more generically, a level's position in a Constructed Level.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Level Depth")]
        public int LevelDepth
        {
            get
            {
                return this.LevelCache.LevelDepth;
            }
            set
            {
                this.LevelCache.LevelDepth = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the underlying attribute.
        /// </summary>
        /// <value>
        /// The name of the underlying attribute.
        /// </value>
        [DisplayName("Underlying Attribute Name")]
        [Browsable(true)]
        public string UnderlyingAttributeName
        {
            get
            {
                return this.LevelCache.UnderlyingAttributeName;
            }
            set
            {
                this.LevelCache.UnderlyingAttributeName = value;
            }
        }

        /// <summary>
        /// Gets or sets Name of the underlying SQL column.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Underlying Sql Column Name")]
        public string UnderlyingSqlColumnName
        {
            get
            {
                return this.LevelCache.UnderlyingSqlColumnName;
            }
            set
            {
                this.LevelCache.UnderlyingSqlColumnName = value;
            }
        }

        /// <summary>
        /// Gets or sets the ADOMD level.
        /// </summary>
        [DisplayName("Adomd Level")]
        [Browsable(true)]
        public Level AdomdLevel
        {
            get
            {
                return this.LevelCache.AdomdLevel;
            }
            set
            {
                this.LevelCache.AdomdLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the level.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Level Type")]
        public LevelType LevelType
        {
            get
            {
                return this.LevelCache.LevelType;
            }
            set
            {
                this.LevelCache.LevelType = value;
            }
        }

        /// <summary>
        /// Gets or sets the estimated number of items in the level.
        /// </summary>
        [DisplayName("Estimated Level Members Count")]
        [Browsable(true)]
        public long EstimatedLevelMembersCount
        {
            get
            {
                return this.LevelCache.EstimatedLevelMembersCount;
            }
            set
            {
                this.LevelCache.EstimatedLevelMembersCount = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelCacheViewModel"/> class.
        /// </summary>
        /// <param name="levelCache">The level.</param>
        /// <param name="logicalParent">The logical parent.</param>
        /// <param name="treeParent">The tree parent.</param>
        public LevelCacheViewModel(
            LevelCache levelCache, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(levelCache, logicalParent, treeParent)
        {
            // InitializeViewModel must set LevelCache before it builds the child, since
            // OnChildChanged reads LevelCache.Child.
            this.InitializeViewModel(levelCache, logicalParent);
        }
    }
}
