/*
 * Backs the dialog for creating and editing a calculated member or measure. Every constructor
 * funnels into Initialize. For an existing Calculation, Initialize loads its name and formula,
 * splits its number format into a friendly name, a decimal count and a comma flag, and snapshots
 * its names and formula for cancel; a new calculation gets defaults instead. SetLocation and the
 * CalculationName setter build FullPathName as Location plus ".[name]". OkExecute either only
 * reapplies the number format, or writes the edits back, renames an associated cube item or
 * registers the calculation with the current pivot table, and then refreshes the Excel pivot
 * table. CloseWindow signals through PropertyChanged that the dialog is finished.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Shell;
    using System.Windows.Threading;

    using Microsoft.AnalysisServices.AdomdClient;
    using System.Windows.Forms;
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Vivid.PresentationEngine;
    using Ixvatro.Vivid.Utility;
    using Ixvatro.Vivid.ViewModel;
    using Application = System.Windows.Application;
    using DataGridLength = System.Windows.Controls.DataGridLength;
    using MessageBox = System.Windows.MessageBox;
    using System.Windows.Controls;

    public class CalculationsDialogViewModel : INotifyPropertyChanged, IContextSensitiveHelpProvider
    {
        /// <summary>
        /// Snapshot of the edited calculation's name fields and formula, taken by BackupValues when
        /// an existing calculation is loaded and written back by RevertChanges on cancel. For a new
        /// calculation they stay null.
        /// </summary>
        private string _backupFormula;
        private string _backupNonUniqueName;
        private string _backupName;
        private string _backupCaption;
        private string _backupNameInCube;

        /// <summary>
        /// Supplies the current pivot table that OkExecute updates and refreshes; assigned in
        /// Initialize.
        /// </summary>
        private ContextManager _contextManager;

        /// <summary>
        /// This flag is used to track the state of the calculation dialog before, after and during it launches 
        /// </summary>
        private bool _inCalculations;

        /// <summary>
        /// Help topic returned for context-sensitive help; it is the same page whatever the
        /// calculation type.
        /// </summary>
        public string DocumentationPath
        {
            get
            {
                return "WorkingWithVividLocalPerspectives.html";
            }
        }

        /// <summary>
        /// When true, OkExecute keeps the entered name instead of replacing it with the
        /// calculation's FullyQualifiedName, and the flag is passed to UpdateCalculatedMembersList.
        /// Unlike most properties here, it raises no change notification.
        /// </summary>
        public bool IsRealCalculatedMember
        {
            get
            {
                return _isRealCalculatedMember;
            }
            set
            {
                _isRealCalculatedMember = value;
            }
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings of a changed property; does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private string _fullPathName;
        private string _calculationName;
        private bool _isRealCalculatedMember;
        private bool _isDaxSupported;
        /// <summary>
        /// Choices for the syntax selector. OkExecute marks the calculation as DAX only when
        /// SelectedItem equals the "DAX" entry exactly.
        /// </summary>
        private readonly Collection<string> _syntaxTypes = new Collection<string> { "MDX", "DAX" };
        public Collection<string> SyntaxTypes
        {
            get
            {
                return _syntaxTypes;
            }
        }

        /// <summary>
        /// Defaults to MDX, so a calculation is saved as non-DAX unless the user picks DAX.
        /// </summary>
        private string _selectedItem = "MDX";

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
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Set from the constructor argument in Initialize and notified for bindings; nothing else
        /// in this class reads it.
        /// </summary>
        public bool IsDaxSupported
        {
            get
            {
                return _isDaxSupported;
            }
            set
            {
                if (value != _isDaxSupported)
                {
                    _isDaxSupported = value;
                    OnPropertyChanged("IsDaxSupported");
                }
            }
        }

        private bool _closeWindow;
        /// <summary>
        /// Set to true by OkExecute and CancelExecute when the dialog is done. Notification fires
        /// only on an actual change, so setting true twice raises it once.
        /// </summary>
        public bool CloseWindow
        {
            get
            {
                return _closeWindow;
            }
            set
            {
                if (_closeWindow != value)
                {
                    _closeWindow = value;
                    OnPropertyChanged("CloseWindow");
                }
            }
        }

        private string _formula;
        private int _decimalPlaces;
        private string _numberFormat;
        private bool _hasCommas;
        private string _location;
        /// <summary>
        /// Maps friendly format names to format templates that contain the placeholder DECIMALS. It
        /// is filled by Helper.PopulateNumberFormatList, and ConvertNumberFormatToFriendlyName adds
        /// unrecognised formats to it, mapped to themselves.
        /// </summary>
        private Dictionary<string, string> _numberFormatList = new Dictionary<string, string>();

        /// <summary>
        /// Used by ConvertNumberFormatToUglyName as the format when NumberFormat is null.
        /// </summary>
        public string NumberFormatComboBoxText { get; set; }

        /// <summary>
        /// Copied from the add-in in Initialize; together with InEditMode it decides CanEdit.
        /// </summary>
        public bool IsSuperAnalyst { get; set; }

        public string Formula
        {
            get
            {
                return _formula;
            }
            set
            {
                if (_formula != value)
                {
                    _formula = value;
                    OnPropertyChanged("Formula");
                }
            }
        }

        public Dictionary<string, string> NumberFormatList
        {
            get
            {
                return _numberFormatList;
            }
        }

        public int DecimalPlaces
        {
            get
            {
                return _decimalPlaces;
            }
            set
            {
                if (_decimalPlaces != value)
                {
                    _decimalPlaces = value;
                    OnPropertyChanged("DecimalPlaces");
                }
            }
        }

        public string NumberFormat
        {
            get
            {
                return _numberFormat;
            }
            set
            {
                if (_numberFormat != value)
                {
                    _numberFormat = value;
                    OnPropertyChanged("NumberFormat");
                }
            }
        }

        public bool HasCommas
        {
            get
            {
                return _hasCommas;
            }
            set
            {
                if (_hasCommas != value)
                {
                    _hasCommas = value;
                    OnPropertyChanged("HasCommas");
                }
            }
        }

        public string CalculationName
        {
            get
            {
                return _calculationName;
            }
            set
            {
                if (value != _calculationName)
                {
                    _calculationName = value;

                    // Rebuilds the path from the current Location; e.g. Location "[Sales]" and
                    // name "Margin" give "[Sales].[Margin]". The CubeItemCache constructor calls
                    // SetLocation before CreateDefaultCalculationName, so the default name gets
                    // the right prefix.
                    FullPathName = Location + ".[" + _calculationName + "]";

                    OnPropertyChanged("CalculationName");
                }
            }
        }

        /// <summary>
        /// Copied to the calculation's FullPath in OkExecute. It is set on name changes and, for an
        /// existing calculation, by ComputeCalcFullPath; changing Location alone does not rebuild
        /// it.
        /// </summary>
        public string FullPathName
        {
            get
            {
                return _fullPathName;
            }
            set
            {
                if (value != _fullPathName)
                {
                    _fullPathName = value;
                    OnPropertyChanged("FullPathName");
                }
            }
        }

        /// <summary>
        /// Parent of the calculation: a bracketed measure group name, a cube item's Name, or a
        /// caller-supplied string. It is passed as the target location to
        /// UpdateCalculatedMembersList.
        /// </summary>
        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                if (_location != value)
                {
                    _location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        public PivotTableEditor PivotTableEditor { get; set; }

        /// <summary>
        /// Plain flag with no change notification; nothing in this class reads it.
        /// </summary>
        public bool InCalculations
        {
            get
            {
                return _inCalculations;
            }
            set
            {
                _inCalculations = value;
            }
        }

        /// <summary>
        /// Starts as a wrapper around an empty Calculation, so ComboBoxVisibility and OkExecute
        /// always have an object. Initialize replaces it when an existing calculation is supplied.
        /// </summary>
        private CalculationViewModel _calculation = new CalculationViewModel(new Calculation(), null, null);
        /// <summary>
        /// Replacing the wrapper raises no notification, so bound values such as ComboBoxVisibility
        /// are not refreshed.
        /// </summary>
        public CalculationViewModel Calculation
        {
            get
            {
                return _calculation;
            }
            set
            {
                if (value != _calculation)
                {
                    _calculation = value;
                }
            }
        }

        /// <summary>
        /// Shows the syntax selector only for plain calculations that are not tied to a measure
        /// group; e.g. a Calculation whose AssociatedCubeItemCache is a MeasureGroupCache gets
        /// Collapsed.
        /// </summary>
        public Visibility ComboBoxVisibility
        {
            get
            {
                if (_calculation.Calculation.MemberType == CalculatedMemberType.CalculatedMeasure &&
                    !(_calculation.AssociatedCubeItemCache is MeasureGroupCache))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool InEditMode{get; set;}

        /// <summary>
        /// Computed once in Initialize: editing an existing item is allowed only for super
        /// analysts, while creating a new one is always allowed.
        /// </summary>
        public bool CanEdit { get; set; }

        #region Constructor

        /// <summary>
        /// Dialog for a new plain calculation with no location and no DAX option.
        /// </summary>
        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte)
            : this(contextManager, pte, CalculatedMemberType.CalculatedMeasure, null, false)
        {
        }

        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, CubeItemCache location, bool inEditMode) :
            this(contextManager, pte, which, null, location, inEditMode, false)
        {
        }

        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, CubeItemCache location, bool inEditMode, bool isDaxSupported) :
            this(contextManager, pte, which, null, location, inEditMode, isDaxSupported)
        {
        }

        /// <summary>
        /// Same as the cube-item overload, but sets IsRealCalculatedMember after the chained
        /// constructor has finished.
        /// </summary>
        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, CubeItemCache location, bool inEditMode, bool isDaxSupported, bool isRealCalculatedMember) :
            this(contextManager, pte, which, null, location, inEditMode, isDaxSupported)
        {
            IsRealCalculatedMember = isRealCalculatedMember;
        }

        /// <summary>
        /// String-location variant; no default name is generated on this path, so a new calculation
        /// starts without a name.
        /// </summary>
        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, string location, bool inEditMode, bool isDaxSupported, bool isRealCalculatedMember) :
            this(contextManager, pte, which, null, location, inEditMode, isDaxSupported)
        {
            IsRealCalculatedMember = isRealCalculatedMember;
        }

        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, Calculation calc, string location, bool inEditMode, bool isDaxSupported)
        {
            Initialize(contextManager, pte, which, calc, inEditMode, isDaxSupported);
            SetLocation(location);
        }

        /// <summary>
        /// Cube-item path. When no calculation is given, it picks the first free CalculationN name
        /// in the location's cube after Location is set.
        /// </summary>
        public CalculationsDialogViewModel(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, Calculation calc, CubeItemCache location, bool inEditMode, bool isDaxSupported)
        {
            Initialize(contextManager, pte, which, calc, inEditMode, isDaxSupported);
            SetLocation(location);

            if (calc == null)
            {
                CreateDefaultCalculationName(location);
            }
        }

        /// <summary>
        /// Shared setup for both constructor paths. NumberFormatList is filled before
        /// ConvertNumberFormatToFriendlyName may add to it. MemberType is assigned after the
        /// wrapper is built, so it lands on the object that OkExecute later saves.
        /// </summary>
        public void Initialize(ContextManager contextManager, PivotTableEditor pte, CalculatedMemberType which, Calculation calc, bool inEditMode, bool isDaxSupported)
        {
            IsSuperAnalyst = VividGlobals.VividAddIn.IsSuperAnalyst;

            InEditMode = inEditMode;

            CanEdit = IsSuperAnalyst || !InEditMode;

            IsDaxSupported = isDaxSupported;

            ConstructNumberFormatList();

            PivotTableEditor = pte;
            _contextManager = contextManager;

            if (calc != null)
            {
                _calculation = new CalculationViewModel(calc, null, null);

                // Marks the calculation as present in the current layout's measures.
                // ChangeNumberFormat pushes a format to the Excel data field only for such items.
                if(calc.Cube != null && calc.Cube.PivotTableManager.CurrentLayout.IsFieldInMeasures(calc.Name))
                {
                    _calculation.IsInOverlay = true;
                }

                CalculationName = calc.NonUniqueName;
                Formula = _calculation.Formula;

                FullPathName = ComputeCalcFullPath(calc);

                int decimalPlaces;
                bool hasCommas;
                // The Helper recogniser that matches supplies the decimal count and comma flag; a
                // negative decimal count is clamped to 0 just below.
                NumberFormat = ConvertNumberFormatToFriendlyName(calc.NumberFormat, out decimalPlaces, out hasCommas);
                HasCommas = hasCommas;
                DecimalPlaces = decimalPlaces < 0 ? 0 : decimalPlaces;

                // Taken after the wrapper and fields are set, so Cancel can restore the original
                // name, caption and formula.
                BackupValues(_calculation);
            }
            else
            {
                // New calculations start as General with two decimals.
                NumberFormat = "General";

                DecimalPlaces = 2;
            }

            _calculation.Calculation.MemberType = which;

            // Sets a static flag that every CubeCacheViewModel instance shares.
            CubeCacheViewModel.InCalculation = true;

            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
            OkCommand = new PermissionedCommand<object>(OkExecute, OkCanExecute);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// A measure group is written as its bracketed MeasureGroupName, e.g. "[Sales]"; any other
        /// item uses its Name as is. A null location leaves Location empty.
        /// </summary>
        private void SetLocation(CubeItemCache location)
        {
            Location = string.Empty;

            // Location (e.g. $Measures.Measure1$ Vs [Measures].Measure1)
            if (location != null)
            {
                var measureGroupCache = location as MeasureGroupCache;

                if (measureGroupCache != null)
                {
                    Location = "[" + measureGroupCache.MeasureGroupName + "]";
                }
                else
                {
                    Location = location.Name;
                }
            }
        }

        private void SetLocation(string location)
        {
            Location = location;
        }

        /// <summary>
        /// Probes [Measures].[Calculation1], [Measures].[Calculation2] and so on in the symbol
        /// table and takes the first name with no entry; e.g. if Calculation1 and Calculation2
        /// exist, the name becomes Calculation3. It does nothing without a cube or a symbol table.
        /// </summary>
        private void CreateDefaultCalculationName(CubeItemCache location)
        {
            if (location != null && location.Cube != null && location.Cube.SymbolTable != null)
            {
                int counter = 1;

                while (true)
                {
                    string tempName = "Calculation" + counter;

                    var c = location.Cube.SymbolTable[string.Format(CultureInfo.InvariantCulture, "[Measures].[{0}]", tempName)];

                    if (c == null)
                    {
                        CalculationName = tempName;
                        break;
                    }

                    counter++;
                }
            }
        }

        private void BackupValues(CalculationViewModel calc)
        {
            _backupNonUniqueName = calc.NonUniqueName;
            _backupFormula = calc.Formula;
            _backupCaption = calc.Caption;
            _backupNameInCube = calc.NameInCube;
            _backupName = calc.Name;
        }

        private void ConstructNumberFormatList()
        {
            Helper.PopulateNumberFormatList(NumberFormatList);
        }

        /// <summary>
        /// Turns a friendly name into a format string by expanding DECIMALS: with 2 decimals a
        /// template such as "#,##0DECIMALS" becomes "#,##0.00", and with 0 decimals the placeholder
        /// is simply removed. A null name falls back to NumberFormatComboBoxText, and a name not in
        /// the list is returned unchanged as a literal format.
        /// </summary>
        private string ConvertNumberFormatToUglyName(string friendlyName, int decimalPlaces)
        {
            if (friendlyName != null)
            {
                string numberFormat;

                if (NumberFormatList.TryGetValue(friendlyName, out numberFormat))
                {
                    // The decimal point is inserted only when there are decimals, so 0 decimals
                    // leaves no trailing point.
                    if (decimalPlaces > 0)
                    {
                        numberFormat = numberFormat.Replace("DECIMALS", ".DECIMALS");
                    }

                    return numberFormat.Replace("DECIMALS", new string('0', decimalPlaces));
                }
            }
            else
            {
                return NumberFormatComboBoxText;
            }

            return friendlyName;
        }

        /// <summary>
        /// Applies only the number format, on the path where name and formula are unchanged. The
        /// target is the associated measure cache, or the calculation itself if that is a
        /// MeasureCache; any other item is left alone. The new format goes to the cache and, for
        /// items shown in the pivot table's measures, also to the matching Excel data field.
        /// </summary>
        private void ChangeNumberFormat()
        {
            MeasureCache calc = _calculation.AssociatedCubeItemCache as MeasureCache;

            if (calc == null)
            {
                calc = _calculation.Calculation as MeasureCache;
            }

            if (calc != null)
            {
                string numberFormat = ConvertNumberFormatToUglyName(NumberFormat, DecimalPlaces);

                // Without thousands separators every comma is stripped; e.g. "#,##0.00" becomes
                // "###0.00".
                if (!HasCommas)
                {
                    numberFormat = numberFormat.Replace(",", string.Empty);
                }

                if (numberFormat != calc.NumberFormat)
                {
                    calc.NumberFormat = numberFormat;

                    if (calc.IsInOverlay)
                    {
                        PivotFields pivotFields = calc.Cube.PivotTableManager.PivotTableExcel.GetDataFields;

                        try
                        {
                            PivotField pf = pivotFields[calc.Name];
                            pf.NumberFormat = calc.NumberFormat;
                        }
                        // Fixes exception throw during calculated measure creation
                        catch (Exception)
                        {
                            // If the data field cannot be found or set, the layout is
                            // resynchronised from the Excel pivot table instead.
                            calc.Cube.PivotTableManager.CurrentLayout.Sync(calc.Cube.PivotTableManager.PivotTableExcel, PivotTableUpdatee.PivotTable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames a measure group item to the edited name. OriginalName keeps only the first
        /// pre-rename name, so repeated renames still remember the cube's name. Returns true when
        /// it handled the item; otherwise it passes processed through unchanged.
        /// </summary>
        private bool ProcesIfMeasureGroup(MeasureGroupCache measureGroupCache, bool processed)
        {
            if (measureGroupCache != null)
            {
                var originalName = measureGroupCache.MeasureGroupName;
                measureGroupCache.MeasureGroupName = _calculation.Name;
                measureGroupCache.Name = _calculation.Name;

                if (string.IsNullOrEmpty(measureGroupCache.OriginalName))
                {
                    measureGroupCache.OriginalName = originalName;
                }

                processed = true;
            }

            return processed;
        }

        /// <summary>
        /// Same pattern for a dimension. The non-unique name and caption both take the edited
        /// non-unique name, and OriginalName is filled only once.
        /// </summary>
        private bool ProcessIfDimension(bool processed)
        {
            DimensionCache dimensionCache = _calculation.AssociatedCubeItemCache as DimensionCache;

            if (dimensionCache != null)
            {
                string originalName = dimensionCache.NonUniqueName;
                dimensionCache.NonUniqueName = _calculation.NonUniqueName;
                dimensionCache.Caption = dimensionCache.NonUniqueName;

                if (string.IsNullOrEmpty(dimensionCache.OriginalName))
                {
                    dimensionCache.OriginalName = originalName;
                }

                processed = true;
            }

            return processed;
        }

        /// <summary>
        /// Same pattern for a hierarchy, except that it takes the calculation's Name and Caption,
        /// which OkExecute sets to CalculationName just before.
        /// </summary>
        private bool ProcessIfHierarchy(bool processed)
        {
            HierarchyCache hierarchyCache = _calculation.AssociatedCubeItemCache as HierarchyCache;

            if (hierarchyCache != null)
            {
                string originalName = hierarchyCache.NonUniqueName;
                hierarchyCache.NonUniqueName = _calculation.Name;
                hierarchyCache.Caption = _calculation.Caption;

                if (string.IsNullOrEmpty(hierarchyCache.OriginalName))
                {
                    hierarchyCache.OriginalName = originalName;
                }

                processed = true;
            }

            return processed;
        }

        /// <summary>
        /// Reports a change when the name differs both in plain form and in [Measures].[name] form,
        /// or when the formula differs; e.g. a stored name "[Measures].[Margin]" with
        /// CalculationName "Margin" counts as unchanged. Number format edits are not counted here;
        /// OkExecute applies them separately on its unchanged path.
        /// </summary>
        private bool HasAnythingChanged()
        {
            if (CalculationName != _calculation.Name && string.Format(CultureInfo.InvariantCulture, "[Measures].[{0}]", CalculationName) != _calculation.Name)
            {
                return true;
            }
            else if (_calculation.Formula != Formula)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Restores the snapshot from BackupValues. For a new calculation the backups are null, so
        /// the wrapper's names, caption and formula are cleared.
        /// </summary>
        private void RevertChanges()
        {
            _calculation.NonUniqueName = _backupNonUniqueName;
            _calculation.Formula = _backupFormula;
            _calculation.Name = _backupName;
            _calculation.Caption = _backupCaption;
            _calculation.NameInCube = _backupNameInCube;
        }
        #endregion

        #region Commands
        public PermissionedCommand<object> CancelCommand { get; set; }
        /// <summary>
        /// Asks for confirmation over the Excel window; edits are reverted and the dialog closed
        /// only when the user confirms. The window handle is released in finally, so it is released
        /// even if the prompt throws.
        /// </summary>
        public void CancelExecute(object notUsed)
        {
            System.Windows.Forms.NativeWindow excelWindow = Ixvatro.Vivid.Utility.Helper.GetExcelWindow();
            try
            {
                if (Helper.CancelConfirmation(excelWindow))
                {
                    RevertChanges();

                    CloseWindow = true;
                }
            }
            finally
            {
                if (excelWindow != null)
                {
                    excelWindow.ReleaseHandle();
                }
            }
        }

        public bool CancelCanExecute(object notUsed)
        {
            return true;
        }

        public PermissionedCommand<object> OkCommand { get; set; }
        /// <summary>
        /// If name and formula are unchanged, it only applies the number format and closes.
        /// Otherwise, when there is a current pivot table, it copies the edited format, name,
        /// caption and formula into the calculation, then renames the associated cube item if it is
        /// a measure group, dimension or hierarchy. Any other item is registered through
        /// UpdateCalculatedMembersList. The Excel pivot table is refreshed and the dialog closed
        /// only when that call reports success.
        /// </summary>
        public void OkExecute(object notUsed)
        {
            // Negative decimals are clamped to 0 before any format string is built.
            DecimalPlaces = DecimalPlaces < 0 ? 0 : DecimalPlaces;

            if (!HasAnythingChanged())
            {
                ChangeNumberFormat();

                CloseWindow = true;

                return;
            }

            bool calculatedSuccessfully = _contextManager.CurrentContext.CurrentPivotTable != null;
            
            if (_contextManager.CurrentContext.CurrentPivotTable != null)
            {
                _calculation.NumberFormat = ConvertNumberFormatToUglyName(NumberFormat, DecimalPlaces);

                if (!HasCommas)
                {
                    _calculation.NumberFormat = _calculation.NumberFormat.Replace(",", string.Empty);
                }

                _calculation.NonUniqueName = CalculationName;

                _calculation.Name = CalculationName;
                _calculation.Caption = _calculation.Name;

                _calculation.Formula = Formula;

                MeasureGroupCache measureGroupCache = _calculation.AssociatedCubeItemCache as MeasureGroupCache;

                // The three Process steps run in turn, and processed stays true once any of them
                // has handled the item.
                bool processed = false;

                processed = ProcesIfMeasureGroup(measureGroupCache, processed);
                processed = ProcessIfDimension(processed);
                processed = ProcessIfHierarchy(processed);

                if (!processed)
                {
                    if (string.IsNullOrEmpty(_calculation.Name))
                    {
                        _calculation.Name = "Measures";
                    }

                    // For ordinary calculated measures, the stored Name and NameInCube become the
                    // calculation's FullyQualifiedName; real calculated members keep the entered
                    // name.
                    if (_calculation.Calculation.MemberType == CalculatedMemberType.CalculatedMeasure && !IsRealCalculatedMember)
                    {
                        _calculation.NameInCube = _calculation.Calculation.FullyQualifiedName;
                          _calculation.Name = _calculation.Calculation.FullyQualifiedName;
                    }

                    // Syntax and full path are set only on this path, just before the pivot table
                    // registers the calculation under Location.
                    _calculation.Calculation.IsDax = SelectedItem == "DAX";
                    _calculation.FullPath = FullPathName;

                    calculatedSuccessfully = _contextManager.CurrentContext.CurrentPivotTable.UpdateCalculatedMembersList(_calculation.Calculation, Location, IsRealCalculatedMember);
                }
            }

            if (calculatedSuccessfully)
            {
                _contextManager.CurrentContext.CurrentPivotTable.PivotTableExcel.Update();

                CloseWindow = true;
            }
        }

        public bool OkCanExecute(object notUsed)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Tries each Helper recogniser in a fixed order and returns the first matching friendly
        /// name, together with that recogniser's decimals and comma flag. When nothing matches, the
        /// out values come from the last recogniser tried. An unrecognised format other than
        /// General is added to NumberFormatList under its own text, so it can be selected; General
        /// is returned as is.
        /// </summary>
        private string ConvertNumberFormatToFriendlyName(string numberFormat, out int decimals, out bool hasCommas)
        {
            if (Helper.IsCurrency(numberFormat, out decimals, out hasCommas))
            {
                return "Currency";
            }
            else if (Helper.IsNumber(numberFormat, out decimals, out hasCommas))
            {
                return "Number";
            }
            else if (Helper.IsPercentage(numberFormat, out decimals, out hasCommas))
            {
                return "Percentage";
            }
            else if (Helper.IsAccounting(numberFormat, out decimals, out hasCommas))
            {
                return "Accounting";
            }
            else if (Helper.IsTime(numberFormat, out decimals, out hasCommas))
            {
                return "Time (hh:mm:ss)";
            }
            else if (Helper.IsDate1(numberFormat, out decimals, out hasCommas))
            {
                return "Date1 (mm/dd/yyyy)";
            }
            else if (Helper.IsDate2(numberFormat, out decimals, out hasCommas))
            {
                return "Date2 (yyyy/mm/dd)";
            }
            else if (Helper.IsScientific(numberFormat, out decimals, out hasCommas))
            {
                return "Scientific";
            }
            else if (Helper.IsText(numberFormat, out decimals, out hasCommas))
            {
                return "Text";
            }
            else if (Helper.IsFraction(numberFormat, out decimals, out hasCommas))
            {
                return "Fraction";
            }
            else if (numberFormat != "General")
            {
                NumberFormatList.Add(numberFormat, numberFormat);

                return numberFormat;
            }

            return numberFormat;
        }

        /// <summary>
        /// Constructs the Full path for a calculated member, depending whether it is an actual calculated member or a calculated measure.
        /// Added support for display folder
        /// </summary>
        private static string ComputeCalcFullPath(Calculation calc)
        {
            string fullPath;

            // With no measure group the root is [Measures]; e.g. measure group Sales, display
            // folder "Ratios\Margins" and name "Gross" give "[Sales].[Ratios].[Margins].[Gross]".
            if (calc.MeasureGroup == null)
            {
                fullPath = "[Measures]";
            }
            else
            {
                fullPath = "[" + calc.MeasureGroup + "]";
            }

            if (!string.IsNullOrEmpty(calc.DisplayFolder))
            {
                // Nested display folders are separated by backslashes, and each level becomes its
                // own bracketed segment.
                string[] displayFolderParts = calc.DisplayFolder.Split('\\');

                foreach (string displayFolderPart in displayFolderParts)
                {
                    fullPath = fullPath + ".[" + displayFolderPart + "]";
                }
            }

            fullPath = fullPath + ".[" + calc.NonUniqueName + "]";

            return fullPath;
        }
    }
}
