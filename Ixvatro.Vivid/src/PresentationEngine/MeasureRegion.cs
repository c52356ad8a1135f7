/*
 * Keeps the measures area of the add-in's pivot layout in step with the data fields of the Excel
 * pivot table behind it. ReverseSync reads Excel's data fields into view models, and FullSync
 * pushes every held item back into Excel as a data field. Items_CollectionChanged reacts to edits
 * by partially syncing, then rebuilding the row or column region when there are one or two data
 * fields. CopyToMe fills the measures area from another collection by name. The KPI methods give
 * each KPI status or value data field an Excel icon-set format chosen from the KPI's graphic name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.PresentationEngine
{
    public class MeasureRegion : PivotTableRegion<MeasureCacheViewModel>
    {
        public MeasureRegion(PivotTableLayoutBase layout) : base(layout, RegionType.Measure) { }

        /// <summary>
        /// The region's Excel counterpart is the pivot table's data fields, which UpdateSigma
        /// counts and ReverseSync reads.
        /// </summary>
        public override PivotFields GetPivotFields()
        {
            var table = Layout.PivotTableManager.PivotTableExcel;
            return table.GetDataFields;
        }

        /// <summary>
        /// Recomputes visibility for every added or removed item. It then either syncs Excel at
        /// once or, while the layout defers its layout, only notifies the cube cache.
        /// </summary>
        protected override void Items_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MeasureCacheViewModel model in e.NewItems)
                {
                    model.Visibility = model.ShouldBeVisibleCheck();
                    // A KPI element brought into the area forces its aliased measure visible as
                    // well.
                    var kpi = model as KpiElementCacheViewModel;
                    if (kpi != null && kpi.AliasedMeasure != null)
                    {
                        kpi.AliasedMeasure.ShouldBeVisible = Visibility.Visible;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (MeasureCacheViewModel model in e.OldItems)
                {
                    model.Visibility = model.ShouldBeVisibleCheck();
                }
            }

            var pivotTableLayout = Layout as PivotTableLayout;
            if (pivotTableLayout == null)
                return;

            if (!pivotTableLayout.IsDeferLayoutOn)
            {
                // The finally block turns ManualUpdate off and turns screen updating back on even
                // when PartialSync or UpdateSigma throws, so Excel is not left with either
                // switched off.
                try
                {
                    PartialSync();
                    Layout.PivotTableManager.PivotTableExcel.ManualUpdate = false;
                    UpdateSigma();
                }
                finally
                {
                    Layout.PivotTableManager.PivotTableExcel.ManualUpdate = false;
                    if (!VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating)
                        VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
                }
            }
            else
            {
                // With deferred layout on, the Excel table is not touched; only the cube cache is
                // told that dimensions changed.
                pivotTableLayout.PivotTableManager.CubeCache.ChangeNotifyDimensions();
            }
        }

        /// <summary>
        /// Runs the base reverse sync first, then adds one view model per Excel data field whose
        /// SourceName resolves to a MeasureCache in the symbol table. Fields that do not resolve
        /// are skipped.
        /// </summary>
        public override void ReverseSync(PivotFields dataFields)
        {
            base.ReverseSync(dataFields);
            try
            {
                if (dataFields != null)
                {
                    foreach (PivotField field in dataFields)
                    {
                        var measure = Layout.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(MeasureCache), field.SourceName] as MeasureCache;
                        if (measure != null)
                        {
                            // The Excel field's number format is copied onto the shared
                            // MeasureCache, so FullSync later writes the same format back.
                            measure.NumberFormat = field.NumberFormat;
                            var calc = measure as Calculation;
                            // A calculation tied to a cube item reuses the view model already
                            // under the measures tree when one exists and takes its show-as
                            // setting from Excel. Plain measures likewise reuse or create a
                            // MeasureCacheViewModel.
                            if (calc != null && calc.AssociatedCubeItemCache != null)
                            {
                                var vm = (Layout.PivotTableManager.CubeCache.FindInMeasuresChildren(calc.Name) as CalculationViewModel) ?? new CalculationViewModel(calc);

                                vm.CalculationShowAs = field.Calculation;
                                Items.Add(vm);
                            }
                            else
                            {
                                var vm = (Layout.PivotTableManager.CubeCache.FindInMeasuresChildren(measure.Name) as MeasureCacheViewModel) ?? new MeasureCacheViewModel(measure);
                                Items.Add(vm);
                            }
                        }
                    }
                }
            }
            finally
            {
                // InReverseSync is reset here even when a lookup or Items.Add throws.
                InReverseSync = false;
            }
        }

        /// <summary>
        /// Pushes every held item into Excel after the base sync. Calculations go in by their fully
        /// qualified name, and hidden measures through their associated calculation. All other
        /// measures and KPI elements go in as cube fields found by name.
        /// </summary>
        public override void FullSync()
        {
            base.FullSync();

            var table = Layout.PivotTableManager.PivotTableExcel;

            foreach (var item in Items)
            {
                MeasureCache measure = item.MeasureCache;
                // ManualUpdate is set before each add so Excel recalculates only on request.
                // AddCalculationToExcelPivotTable turns it off again for its own lookup.
                table.ManualUpdate = true;
                var calculation = measure as Calculation;

                if (calculation != null)
                {
                    AddCalculationToExcelPivotTable(table, calculation);
                }
                else if (measure.Hidden && measure.AssociatedCalculation != null)
                {
                    AddCalculationToExcelPivotTable(table, measure.AssociatedCalculation);
                }
                else
                {
                    CubeField cubeField;
                    var kpiEle = measure as KpiElementCache;
                    // KPI elements are looked up by NameInCube and other measures by Name. A
                    // failed lookup triggers one RefreshTable and a second try; if that also
                    // throws, the item is skipped and the loop continues.
                    try
                    {
                        if (kpiEle == null)
                        {
                            cubeField = table.CubeFields[measure.Name];
                        }
                        else
                        {
                            cubeField = table.CubeFields[kpiEle.NameInCube];
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            table.RefreshTable();
                            if (kpiEle == null)
                            {
                                cubeField = table.CubeFields[measure.Name];
                            }
                            else
                            {
                                cubeField = table.CubeFields[kpiEle.NameInCube];
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    if (cubeField != null)
                    {
                        table.ManualUpdate = true;
                        // The data field takes the cube field's caption, the measure's number
                        // format and the item's show-as calculation, which are the values
                        // ReverseSync reads back.
                        PivotField dataField = table.AddDataField(cubeField, cubeField.Caption);
                        dataField.NumberFormat = measure.NumberFormat;
                        dataField.Calculation = item.CalculationShowAs;

                        table.ManualUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the column or row region from Excel when its item count disagrees with Excel's
        /// field count. With exactly two data fields, a region holding fewer items than Excel
        /// reports is cleared and reverse-synced; with one data field, a region holding more items
        /// is. For example, with two data fields, one column item and two column pivot fields, the
        /// columns region is rebuilt from those two fields. Any other data field count leaves both
        /// regions alone.
        /// </summary>
        private void UpdateSigma()
        {
            if (GetPivotFields().Count == 2)
            {
                if (Layout.ColumnsRegion.Items.Count < Layout.ColumnsRegion.GetPivotFields().Count)
                {
                    Layout.ColumnsRegion.Clear();
                    Layout.ColumnsRegion.ReverseSync(Layout.ColumnsRegion.GetPivotFields());
                }
                if (Layout.RowsRegion.Items.Count < Layout.RowsRegion.GetPivotFields().Count)
                {
                    Layout.RowsRegion.Clear();
                    Layout.RowsRegion.ReverseSync(Layout.RowsRegion.GetPivotFields());
                }
            }
            else if (GetPivotFields().Count == 1)
            {
                if (Layout.ColumnsRegion.Items.Count > Layout.ColumnsRegion.GetPivotFields().Count)
                {
                    Layout.ColumnsRegion.Clear();
                    Layout.ColumnsRegion.ReverseSync(Layout.ColumnsRegion.GetPivotFields());
                }
                if (Layout.RowsRegion.Items.Count > Layout.RowsRegion.GetPivotFields().Count)
                {
                    Layout.RowsRegion.Clear();
                    Layout.RowsRegion.ReverseSync(Layout.RowsRegion.GetPivotFields());
                }
            }
        }

        /// <summary>
        /// ManualUpdate is turned off before the lookup and again before the add. The calculation
        /// is captioned with its NonUniqueName.
        /// </summary>
        private static void AddCalculationToExcelPivotTable(PivotTable targetTable, Calculation calc)
        {
            targetTable.ManualUpdate = false;
            var cf = targetTable.CubeFields[calc.FullyQualifiedName];

            targetTable.ManualUpdate = false;
            targetTable.AddDataField(cf, calc.NonUniqueName);
        }

        /// <summary>
        /// Adds one view model per source to the layout's measures region. Each is looked up by
        /// name in the symbol table, reusing any view model already under the measures tree. The
        /// cube cache is created on demand; if it still cannot be created, the loop stops. An
        /// exception for one source skips only that source.
        /// </summary>
        public override void CopyToMe(IEnumerable<MeasureCacheViewModel> collection)
        {
            // Only a PivotTableLayout has the cube cache initialiser and the MeasuresRegion used
            // below; other layouts copy nothing.
            var pivotTableLayout = Layout as PivotTableLayout;
            if (pivotTableLayout == null) return;

            foreach (var source in collection)
            {
                try
                {
                    if (pivotTableLayout.PivotTableManager.CubeCache == null)
                    {
                        pivotTableLayout.PivotTableManager.InitializeCubeCacheAndViewModel();
                    }

                    if (pivotTableLayout.PivotTableManager.CubeCache == null)
                        break;

                    var measure = pivotTableLayout.PivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(MeasureCache), source.Name] as MeasureCache;
                    var vm = (Layout.PivotTableManager.CubeCache.FindInMeasuresChildren(measure.Name) as MeasureCacheViewModel) ?? new MeasureCacheViewModel(measure);
                    pivotTableLayout.MeasuresRegion.Items.Add(vm);
                }
                catch (Exception ex)
                {
                }
            }
        }

        #region Kpi Support

        /// <summary>
        /// Sets the condition formating for kpis.
        /// </summary>
        /// <param name="table">The table.</param>
        internal void SetConditionFormatingForKpis(PivotTable table)
        {

            // Only data fields whose cube field is a KPI status or KPI value are formatted, and
            // the matching item is the one whose Name equals the cube field's Value. If none
            // matches, null is passed on and SetConditionFormatingForKpi does nothing for that
            // field.
            PivotFields fields = table.GetDataFields;

            foreach (PivotField field in fields)
            {
                MeasureCache cm = null;
                CubeField cubeField = field.CubeField;
                if (cubeField.CubeFieldSubtype == CubeFieldSubtype.CubeKpiStatus || cubeField.CubeFieldSubtype == CubeFieldSubtype.CubeKpiValue)
                {
                    foreach (var measure in Items)
                    {
                        if (measure.Name == cubeField.Value)
                        {
                            cm = measure.MeasureCache;
                            break;
                        }
                    }
                    SetConditionFormatingForKpi(table, cubeField, cm);
                }
            }
        }

        /// <summary>
        /// Sets the condition formating for kpi.
        /// </summary>
        /// <param name="targetTable">The target table.</param>
        /// <param name="cubeField">The cube field.</param>
        /// <param name="measure">The measure.</param>
        private static void SetConditionFormatingForKpi(PivotTable targetTable, CubeField cubeField, MeasureCache measure)
        {
            // Only KpiElementCache measures get an icon set; null or any other measure returns
            // before Excel is touched.
            var kpi = measure as KpiElementCache;
            if (kpi == null)
            {
                return;
            }

            // The table is updated first, so the data field and DataRange read next reflect its
            // current state.
            targetTable.Update();

            PivotFields dataFields = targetTable.GetDataFields;

            PivotField dataField = dataFields[cubeField.Value];
            Range dataRange = dataField.DataRange;

            // SetFirstPriority moves the new icon set to priority 1, which is why the lines below
            // configure it through FormatConditions[1].
            var addedCondition = dataRange.FormatConditions.AddIconSetCondition();
            addedCondition.SetFirstPriority();
            var iconSetCondition = dataRange.FormatConditions[1];
            iconSetCondition.ShowIconOnly = true;

            int numberOfCriterion;

            bool isReverse;
            iconSetCondition.IconSet = GetIconFromIconSet(cubeField.CubeFieldSubtype, kpi, out numberOfCriterion, out isReverse);

            iconSetCondition.ReverseOrder = isReverse;

            // Criterion 1 is left as created. Criteria 2 and 3 get the numeric thresholds -0.5 and
            // -0.01, and a five-icon set also gets 0.01 and 0.5 on criteria 4 and 5, giving the
            // cut points -0.5, -0.01, 0.01 and 0.5. All four use the same operator code.
            IconCriterion iconCriterion = iconSetCondition.IconCriteria[2];
            iconCriterion.Type = ConditionValueTypes.Number;
            iconCriterion.Value = -.5;
            iconCriterion.Operator = 7;


            IconCriterion iconCriterion2 = iconSetCondition.IconCriteria[3];
            iconCriterion2.Type = ConditionValueTypes.Number;
            iconCriterion2.Value = -.01;
            iconCriterion2.Operator = 7;

            if(numberOfCriterion>3 )
            {
                IconCriterion iconCriterion3 = iconSetCondition.IconCriteria[4];
                iconCriterion3.Type = ConditionValueTypes.Number;
                iconCriterion3.Value = .01;
                iconCriterion3.Operator = 7;

                if (numberOfCriterion > 4 )
                {
                    IconCriterion iconCriterion4 = iconSetCondition.IconCriteria[5];
                    iconCriterion4.Type = ConditionValueTypes.Number;
                    iconCriterion4.Value = .5;
                    iconCriterion4.Operator = 7;
                }
            }

        }

        /// <summary>
        /// Gets the icon from icon set.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <param name="kpi">The kpi.</param>
        /// <param name="numberOfCriterion">The number of criterion.</param>
        /// <param name="isReverse">if set to <c>true</c> [is reverse].</param>
        /// <returns></returns>
        private static IconSet GetIconFromIconSet(CubeFieldSubtype fieldType, KpiElementCache kpi, out int numberOfCriterion, out bool isReverse)
        {
            // Maps the KPI's GraphicName to one of the workbook's icon sets and reports how many
            // icons it has, which decides how many criteria SetConditionFormatingForKpi fills.
            // Descending gauges and status arrows reuse the ascending sets with ReverseOrder on.
            // Thermometer, Cylinder and Faces share one three-icon set, and an unknown name falls
            // back to the five-icon directional set.
            isReverse = false;
            switch (kpi.GraphicName)
            {
                case "Traffic Light":
                    numberOfCriterion = 3;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon3TrafficLights1];
                case "Road Signs":
                    numberOfCriterion = 3;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon3Signs];
                case "Gauge - Ascending":
                    numberOfCriterion = 5;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon4RedToBlack];
                case "Gauge - Descending":
                    numberOfCriterion = 5;
                    isReverse = true;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon4RedToBlack];
                case "Thermometer":
                    numberOfCriterion = 3;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon3Symbols];
                case "Cylinder":
                    numberOfCriterion = 3;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon3Symbols];
                case "Faces":
                    numberOfCriterion = 3;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon3Symbols];
                case "Variance Arrow":
                    numberOfCriterion = 3;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon3Arrows];
                case "Standard Arrow":
                    numberOfCriterion = 5;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon5Arrows];
                case "Status Arrow - Descending":
                    isReverse = true;
                    numberOfCriterion = 5;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon5ArrowsGray];
                case "Status Arrow - Ascending":
                    numberOfCriterion = 5;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon5ArrowsGray];
                default:
                    numberOfCriterion = 5;
                    return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.IconSets[IconSetImages.Icon4RedToBlack];
            }
        }

        #endregion
    }
}
