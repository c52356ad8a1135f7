/*
 * View model for a named set node of the cube tree. It extends the dimension item view model and
 * passes the named set's formula and date intelligence settings straight through to the
 * NamedDimensionSet, so the layout regions can regenerate relative date sets and the cube view
 * model can delete user-defined sets.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Vivid.ViewModel
{
    public class NamedDimensionSetViewModel : DimensionItemCacheViewModel
    {
        /// <summary>
        /// Factory in the same form as the other cube item view models; a named set has no
        /// subtypes to choose between.
        /// </summary>
        public static NamedDimensionSetViewModel CreateViewModel(NamedDimensionSet namedDimensionSet, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return new NamedDimensionSetViewModel(namedDimensionSet, logicalParent, treeParent);
        }

        private void InitializeViewModel(NamedDimensionSet namedDimensionSet, ViewModelBase logicalParent)
        {
            NamedDimensionSet = namedDimensionSet;
        }

        /// <summary>
        /// Hidden from the property grid; the properties below expose its fields instead.
        /// </summary>
        [Browsable(false)]
        public NamedDimensionSet NamedDimensionSet { get; private set; }

        #region Properties to bind to grid
        /// <summary>
        /// Each grid property reads and writes the shared NamedDimensionSet directly, so an edit
        /// changes the set itself and raises no PropertyChanged from this view model.
        /// </summary>
        [DisplayName("Formula")]
        [Browsable(true)]
        public string Formula
        {
            get { return NamedDimensionSet.Formula; }
            set { NamedDimensionSet.Formula = value; }
        }

        [DisplayName("Date Intelligence Value")]
        [Browsable(true)]
        public string DateIntelligenceValue
        {
            get { return NamedDimensionSet.DateIntelligenceValue; }
            set { NamedDimensionSet.DateIntelligenceValue = value; }
        }

        [DisplayName("Date Intelligence Hierarchy")]
        [Browsable(true)]
        public HierarchyCache DateIntelligenceHierarchy
        {
            get { return NamedDimensionSet.DateIntelligenceHierarchy; }
            set { NamedDimensionSet.DateIntelligenceHierarchy = value; }
        }
        #endregion Properties to bind to grid

        public NamedDimensionSetViewModel(NamedDimensionSet namedDimensionSet, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(namedDimensionSet, logicalParent, treeParent)
        {
            InitializeViewModel(namedDimensionSet, logicalParent);
        }
    }
}
