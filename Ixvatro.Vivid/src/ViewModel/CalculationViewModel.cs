/*
 * Adds calculation-only properties (full path, formula, associated cube item and member type) on
 * top of the measure wrapper. They read and write the same Calculation object that the base class
 * holds as its MeasureCache. The base constructor runs first and sets up the commands and
 * MeasureCache; this class then stores the typed Calculation reference. The base factory hands
 * every Calculation model to the CreateViewModel defined here.
 */
using System.ComponentModel;
using Ixvatro.Vivid.Model;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.ViewModel
{
    /// <summary>
    /// A CalculatedMemberCacheVM wrapes a calculation and distinguishes measures from other calculations, such as KPI calculations.
    /// </summary>
    public class CalculationViewModel : MeasureCacheViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationViewModel"/> class.
        /// </summary>
        /// <param name="calculation">The calculation.</param>
        /// <param name="logicalParent">The logical parent.</param>
        /// <param name="treeParent">The tree parent.</param>
        public CalculationViewModel(Calculation calculation, ViewModelBase logicalParent = null, ViewModelBase treeParent = null):
            base(calculation, logicalParent, treeParent)
        {
            // Runs after the base constructor, so MeasureCache and Calculation refer to the same
            // model. This private InitializeViewModel is a separate method from the one in the
            // base class, not an override.
            this.InitializeViewModel(calculation, logicalParent);
        }

        #region Singleton

        /// <summary>
        /// Creates a view model using the passed model.
        /// </summary>
        /// <param name="calculation">The model.</param>
        /// <param name="logicalParent">The logical parent.</param>
        /// <param name="treeParent">The tree parent.</param>
        /// <returns>
        /// A view-model for the model.
        /// </returns>
        public static CalculationViewModel CreateViewModel(
            Calculation calculation, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // No subtype dispatch: every Calculation becomes a CalculationViewModel.
            return new CalculationViewModel(calculation, logicalParent, treeParent);
        }

        /// <summary>
        /// Children will build themselves based on the passed model object.
        /// </summary>
        /// <param name="calculation">The model object.</param>
        /// <param name="logicalParent">The view model parent.</param>
        private void InitializeViewModel(Calculation calculation, ViewModelBase logicalParent)
        {
            // Keeps a typed reference, so the properties below need no cast from MeasureCache.
            this.Calculation = calculation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the associated calculation.
        /// </summary>
        [Browsable(false)]
        public Calculation Calculation { get; private set; }

        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        [Browsable(true)]
        [DisplayName("Full Path")]
        public string FullPath
        {
            get
            {
                // A pass-through: edits here change the same Calculation that EditMeasure hands to
                // the calculations dialog when this item is edited.
                return this.Calculation.FullPath;
            }
            set
            {
                this.Calculation.FullPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        [DisplayName("Formula")]
        [Browsable(true)]
        public string Formula
        {
            get
            {
                // The formula is stored only on the model; this view model keeps no copy and
                // raises no notice when it is set.
                return this.Calculation.Formula;
            }
            set
            {
                this.Calculation.Formula = value;
            }
        }

        /// <summary>
        /// Gets or sets the associated cube item cache.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Associated Cube Item Cache")]
        public CubeItemCache AssociatedCubeItemCache
        {
            get
            {
                return this.Calculation.AssociatedCubeItemCache;
            }
            set
            {
                this.Calculation.AssociatedCubeItemCache = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the member.
        /// </summary>
        /// <value>
        /// The type of the member.
        /// </value>
        [DisplayName("Member Type")]
        [Browsable(true)]
        public CalculatedMemberType MemberType
        {
            get
            {
                return this.Calculation.MemberType;
            }
            set
            {
                this.Calculation.MemberType = value;
            }
        }
        #endregion
    }
}
