/*
 * Adds time-based calculations to the current pivot table. Each method builds an MDX expression
 * from a selected level, hierarchy and measure. It wraps that expression in a NamedDimensionSet or
 * a Calculation and registers it through the cube's PivotTableManager with AddOrUpdate. The list
 * overloads loop over the single-measure versions and append each measure's caption to the name,
 * which gives each measure its own calculated member. Each new calculation also goes into the
 * current layout's measures region unless it is already in the overlay.
 */
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid
{
    public static class TimeFunctions
    {
        /// <summary>
        /// Builds a set of n periods ending at the given item and registers it under the item's
        /// dimension. For n = 3 the expression is LastPeriods(3, item name).
        /// </summary>
        public static void LastNPeriods(int n, string captionName, CubeItemCache cubeItemCache)
        {
            string mdx = string.Format(CultureInfo.CurrentCulture, "LastPeriods({0}, {1})", n, cubeItemCache.Name);
            DimensionCache dimensionCache = cubeItemCache.FirstParent<DimensionCache>();
            var namedSetCache = new NamedDimensionSet(captionName, mdx, captionName);
            namedSetCache.AddOrUpdateNamedSet(cubeItemCache.Cube.PivotTableManager, dimensionCache.Name);
        }

        public static void PeriodsToDate(IList<MeasureCacheViewModel> measures, LevelCache levelCache, HierarchyCache levelHierarchy, string aggregationType)
        {
            foreach (var measure in measures)
            {
                PeriodsToDate(measure, levelCache, levelHierarchy, aggregationType);
            }
        }

        public static void PeriodsToDate(MeasureCacheViewModel measure, LevelCache levelCache, HierarchyCache levelHierarchy, string aggregationType)
        {
            // With Sum, a Year level, a Calendar hierarchy and Sales, this yields
            // Sum(PeriodsToDate(Year, Calendar.CurrentMember), Sales), captioned Sales(Year To
            // Date) with the unique name [Measures].[Sales(Year To Date)].
            string expression = string.Format(CultureInfo.InvariantCulture, "{3}(PeriodsToDate({0}, {1}.CurrentMember), {2})", levelCache.Name, levelHierarchy.Name, measure.Name, aggregationType);
            string caption = string.Format(CultureInfo.CurrentCulture, "{0}({1} To Date)", measure.Caption, levelCache.Caption);
            string parent = string.Format(CultureInfo.InvariantCulture, "[{0}].[{1}]", measure.MeasureGroup, caption);
            var c = new Calculation(caption, expression, string.Format(CultureInfo.InvariantCulture, "[Measures].[{0}]", caption), parent, measure.NumberFormat, measure.DefaultNumberFormat);
            c.AddOrUpdateCalculation(levelCache.Cube.PivotTableManager, string.Format(CultureInfo.CurrentCulture, "[{0}]", measure.MeasureGroup), false);

            var cViewModel = new CalculationViewModel(c, null, null);
            // The view model is created only to check IsInOverlay; the calculation is added to the
            // measures region only when that check is false.
            if (!cViewModel.IsInOverlay)
                c.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items.Add(cViewModel);
        }

        public static void ParallelPeriod(IList<MeasureCacheViewModel> measures, LevelCache selectedLevel, int numberOfPeriodLag, HierarchyCache hierarchy, string setName)
        {
            foreach (var measure in measures)
            {
                // Setting "Prior" with the measure Sales gives the name "Prior Sales".
                ParallelPeriod(measure, selectedLevel, numberOfPeriodLag, hierarchy, setName + " " + measure.Caption);
            }
        }

        public static void ParallelPeriod(MeasureCacheViewModel measure, LevelCache selectedLevel, int numberOfPeriodLag, HierarchyCache hierarchy, string setName)
        {
            // An MDX tuple: the measure taken at the member numberOfPeriodLag periods back at the
            // chosen level, for example the same month one year earlier with Year and a lag of 1.
            string expression = string.Format(CultureInfo.CurrentCulture, "({0}, ParallelPeriod ({1}, {2}, {3}.CurrentMember))", measure.Name, selectedLevel.Name, numberOfPeriodLag, hierarchy.Name);
            string parent = string.Format(CultureInfo.CurrentCulture, "[{0}]", measure.MeasureGroup);
            var c = new Calculation(setName, expression, string.Format(CultureInfo.CurrentCulture, "[Measures].[{0}]", setName), string.Format(CultureInfo.CurrentCulture, "{0}.[{1}]", parent, setName), measure.NumberFormat, measure.DefaultNumberFormat);
            c.AddOrUpdateCalculation(selectedLevel.Cube.PivotTableManager, string.Format(CultureInfo.CurrentCulture, "[{0}]", measure.MeasureGroup), false);
            var cViewModel = new CalculationViewModel(c, null, null);
            if (!cViewModel.IsInOverlay)
                c.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items.Add(cViewModel);
        }

        public static void RollingResults(IList<MeasureCacheViewModel> measures, int numberOfPeriodLag, HierarchyCache hierarchy, string name, string aggregationOperator)
        {
            foreach (var measure in measures)
            {
                RollingResults(measure, numberOfPeriodLag, hierarchy, name + " " + measure.Caption, aggregationOperator);
            }
        }

        public static void RollingResults(MeasureCacheViewModel measure, int numberOfPeriodLag, HierarchyCache hierarchy, string name, string aggregationOperator)
        {
            // With Sum and a lag of 3, this totals the measure over the current member and the two
            // members before it on the hierarchy.
            string expression = string.Format(CultureInfo.CurrentCulture, "{0}(LastPeriods({1}, {2}.CurrentMember), {3})", aggregationOperator, numberOfPeriodLag, hierarchy.Name, measure.Name);
            string parent = string.Format(CultureInfo.CurrentCulture, "[{0}]", measure.MeasureGroup);
            var c = new Calculation(name, expression, string.Format(CultureInfo.CurrentCulture, "[Measures].[{0}]", name), string.Format(CultureInfo.CurrentCulture, "{0}.[{1}]", parent, name), measure.NumberFormat, measure.DefaultNumberFormat);
            c.AddOrUpdateCalculation(measure.Cube.PivotTableManager, string.Format(CultureInfo.CurrentCulture, "[{0}]", measure.MeasureGroup), false);

            var cViewModel = new CalculationViewModel(c, null, null);
            if (!cViewModel.IsInOverlay)
                c.Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items.Add(cViewModel);
        }
    }
}
