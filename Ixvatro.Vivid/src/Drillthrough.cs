/*
 * Turns a click on an OLAP pivot table value into MDX DRILLTHROUGH queries and writes each result
 * to its own new worksheet. DoDrillthrough resolves the clicked measure to its constituent
 * measures and keeps one per measure group. It then strips multiselected filters from a cloned
 * layout and builds a single-cell MDX query from that layout.
 * PerformDrillthroughOnMeasureGroupConstituent swaps each constituent into that query, appends a
 * RETURN column list and runs it through ADOMD.NET. It then deletes rows whose filter or slicer
 * columns fall outside the selections, since those selections were taken out of the query.
 * Subscribers of DrillthroughSheetComplete see each filtered table, and a hidden sheet keeps the
 * name of the latest result sheet.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using adodb = ADODB;
using Excel9 = Microsoft.Office.Interop.Excel;
using Ixvatro.Vivid.Model;
using System.Globalization;
using Microsoft.AnalysisServices.AdomdClient;
using System.Collections.Generic;
using Ixvatro.Vivid.Properties;
using Ixvatro.Vivid.Utility;
using VividCommandBarButton = Ixvatro.ReportInterface.CommandBarButton;
using System.Text;
using System.Linq;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.PresentationEngine;

namespace Ixvatro.Vivid
{
    #region Drillthrough Event Args

    /// <summary>
    /// Signature for DrillthroughSheetComplete handlers: they get the drillthrough table after rows
    /// outside the multiselected filters and slicers are removed, but before it is converted and
    /// written to the sheet, together with the pivot table it came from.
    /// </summary>
    internal delegate void DrillthroughSheetCompleteHandler(DataTable table, PivotTableManager pivotTableManager);
    #endregion

    internal static class Drillthrough
    {
        /// <summary>
        /// Static event, so handlers stay attached for the life of the process; it is raised once
        /// per measure group result through OnDrillthroughSheetComplete.
        /// </summary>
        public static event DrillthroughSheetCompleteHandler DrillthroughSheetComplete;

        /// <summary>
        /// Context-menu click handler: it drills through on whichever pivot table the current
        /// context points at, and DoDrillthrough itself reads the active cell.
        /// </summary>
        static public void DrillDetailMenuItemClick(VividCommandBarButton ctrl, ref bool cancelDefault)
        {
            DoDrillthrough(VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable, null, null, null);
        }

        /// <summary>
        /// Builds the context-menu entry whose click runs DrillDetailMenuItemClick; the same text
        /// is used for all three labels.
        /// </summary>
        public static ContextMenuItem CreateContextMenuItemsForDrillthrough(object clickedObject, string glyph)
        {
            ContextMenuItem drillDetailMenuItem = new ContextMenuItem("Vivid Drillthrough Detail",
                                                                      "Vivid Drillthrough Detail",
                                                                      "Vivid Drillthrough Detail",
                                                                      DrillDetailMenuItemClick);

            return drillDetailMenuItem;

        }


        /// <summary>
        /// Checks for subscribers first, since invoking a static event with none attached would
        /// throw NullReferenceException.
        /// </summary>
        public static void OnDrillthroughSheetComplete(DataTable table, PivotTableManager pivotTableManager)
        {
            if (DrillthroughSheetComplete != null)
                DrillthroughSheetComplete(table, pivotTableManager);
        }

        /// <summary>
        /// Returns false when nothing was run (metadata still loading, no OLAP value cell, KPI,
        /// unknown measure, no constituents or no MDX). Returns true otherwise, including when the
        /// drillthrough-columns check stops the run after its warning.
        /// </summary>
        public static bool DoDrillthrough(PivotTableManager pivotTableManager, PivotTableManager notUsed, string caption, string tag)
        {
            if (VividGlobals.GlobalProperties.LoadingMetadata)
            {
                MessageBox.Show("Still loading pivot table.  Please wait until pivot table is fully loaded.", "Drillthrough Not Yet Available",
                                                       MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }


            PivotCell selectedPivotCell;
            string fieldName;

            // Reading PivotCell or PivotField throws when the active cell is not a pivot table
            // value cell, so any exception here is reported as a click outside an OLAP value.
            try
            {
                selectedPivotCell = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotCell;
                fieldName = selectedPivotCell.PivotField.Value;
            }
            catch (Exception)
            {
                MessageBox.Show("Drillthrough only works in an OLAP pivot table value");
                return false;
            }


            // The cell's pivot field value is looked up among the cached measures by name;
            // anything that is not a MeasureCache comes back null through the as cast and ends the
            // drillthrough without a message.
            var cubeCachedItem = pivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(MeasureCache), fieldName] as MeasureCache;

            // KpiElementCache is tested on the result of the MeasureCache cast, so a KPI element
            // is refused with a message before the null check below.
            if (cubeCachedItem is KpiElementCache)
            {
                MessageBox.Show("Drillthrough does not work on KPIs");
                return false;
            }             

            if (cubeCachedItem == null)
                return false;

            string theExpression;
            // A calculated measure yields its formula and the measures it references, so one click
            // can need several drillthrough queries; GetConstituents covers the three cases.
            List<MeasureCache> constituents = GetConstituents(cubeCachedItem, out theExpression);

            if (constituents == null)
                return false;

            // A DRILLTHROUGH statement returns rows of one measure group, so one query per group
            // is enough; duplicates are dropped before sheets are created so that the sheet count
            // matches the query count.
            ReduceSetToUniqueMeasureGroups(constituents);
            Workbook workbook = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook;

            // The ADOMD connection is opened on demand and is not closed here, so later queries
            // reuse it.
            if (pivotTableManager.PivotTableAdomdConnection.State != ConnectionState.Open)
                pivotTableManager.PivotTableAdomdConnection.Open();

            // Working on a clone lets multiselected filters be stripped for query generation
            // without touching the live pivot table layout.
            var layoutClone = pivotTableManager.CurrentLayout.Clone();
            List<DimensionItemCache> multiSelects = new List<DimensionItemCache>();
            // Fills multiSelects with the filter hierarchies and attributes that have several
            // visible items; these are later added as RETURN columns and used to filter rows
            // locally.
            RemoveMultiSelectsFromClonedLayout(layoutClone, multiSelects);

            // Generates MDX for just the clicked cell from the reduced layout; a null result means
            // the cell could not be mapped and no sheet is created.
            string newMdxQuery = layoutClone.GenerateMdxQuerySingleItemFromLayoutAndClick(selectedPivotCell);

            if (newMdxQuery == null)
            {
                MessageBox.Show("Drillthrough not successful");
                return false;
            }

            // A true result means a warning was shown because a measure group lacks drillthrough
            // columns while multiselects or slicers are present; returning here stops before any
            // worksheet is added.
            if (CheckMultiSelectFilterAndDrillthroughColumnsSetCorrectly(constituents, multiSelects, layoutClone.SlicersRegion.Slicers))
                return true;

            // All sheets are added before any query runs, one per constituent in the same order,
            // so worksheets[count] pairs each constituent with its sheet; each sheet shows a
            // status message until its query finishes.
            List<Worksheet> worksheets = CreateWorksheetForEachConstituent(constituents, workbook);

            int count = 0;
            foreach (MeasureCache constituent in constituents)
            {
                Worksheet worksheet = worksheets[count];

                // Each constituent is handled on its own; its errors are caught inside and written
                // to its own sheet, so a failing measure group does not stop the others.
                PerformDrillthroughOnMeasureGroupConstituent(pivotTableManager, fieldName, worksheet, workbook, multiSelects, newMdxQuery, constituent, theExpression);
                count++;
            }

            return true;
        }

        /// <summary>
        /// Applies only when there are multiselected filters or slicers. Then the first constituent
        /// whose first measure group has an empty drillthrough column list triggers a warning
        /// naming that group, and the method returns true. Constituents without measure groups are
        /// skipped. The group is found by matching the name of the first MeasureGroups entry
        /// against the cube's Measures list.
        /// </summary>
        private static bool CheckMultiSelectFilterAndDrillthroughColumnsSetCorrectly(List<MeasureCache> constituents, List<DimensionItemCache> multiSelects, List<PresentationEngine.Slicer> slicers)
        {
            if (multiSelects.Count > 0 || slicers.Count > 0)
            {
                foreach (MeasureCache constituent in constituents)
                {
                    MeasureGroupCache theMeasureGroup;
                    if (constituent.MeasureGroups != null && constituent.MeasureGroups.Count != 0)
                    {
                        var measureGroupTemp = constituent.MeasureGroups[0];
                        theMeasureGroup = constituent.Cube.Measures.FirstOrDefault(measureGroupCache => measureGroupCache.Name == measureGroupTemp.MeasureGroupName) as MeasureGroupCache;
                        
                        if (theMeasureGroup.DrillthroughColumnList.Count == 0)
                        {
                            MessageBox.Show("Multiselect drillthrough requires the drillthrough columns specified for each Measure Group.  Please specify drillthrough columns for " + theMeasureGroup.Caption,
                                "Requires Drillthrough Columns Specified", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A HierarchyCacheViewModel counts as multiselect when neither all items nor a single item
        /// is visible; any other filter item counts when not all items are visible and the visible
        /// count is not exactly one. Example: two of five visible qualifies, one of five does not.
        /// Removal is done in a second loop rather than inside the foreach over the same
        /// collection.
        /// </summary>
        private static void RemoveMultiSelectsFromClonedLayout(PivotTableLayoutBase layoutClone, List<DimensionItemCache> multiSelects)
        {
            foreach (var filterItem in layoutClone.FiltersRegion.Items)
            {
                var hierarchyCacheViewModel = filterItem as HierarchyCacheViewModel;
                if (hierarchyCacheViewModel != null)
                {
                    if (!hierarchyCacheViewModel.AllItemsInHierarchyVisible && !hierarchyCacheViewModel.SingleItemInHierarchyVisible)
                        multiSelects.Add(hierarchyCacheViewModel.HierarchyCache);
                }
                else if (!filterItem.AllItemsVisible && filterItem.VisibleItems.Count != 1)
                    multiSelects.Add(filterItem.DimensionItemCache);
            }

            foreach (var multiSelect in multiSelects)
            {
                layoutClone.FiltersRegion.Items.FindAndRemove(multiSelect);
            }
        }

        /// <summary>
        /// Creates exactly as many sheets as there are constituents so DoDrillthrough can index
        /// them in step; each sheet is inserted by CreateNewWorksheet with its status text.
        /// </summary>
        private static List<Worksheet> CreateWorksheetForEachConstituent(IEnumerable<MeasureCache> constituents, Workbook workbook)
        {
            List<Worksheet> worksheets = new List<Worksheet>();
            for (int i = 0; i < constituents.Count(); i++)
            {
                Range statusRange;
                worksheets.Add(CreateNewWorksheet(workbook, out statusRange));
            }

            return worksheets;
        }

        /// <summary>
        /// Three cases: a Calculation gives its Formula and GetConstituentMeasures; a measure with
        /// a non-empty Expression gives that expression and its constituents; a plain measure gives
        /// its own name and itself as the only constituent. The expression is only shown on the
        /// result sheets, while the list drives the queries; a null list makes DoDrillthrough
        /// return false.
        /// </summary>
        private static List<MeasureCache> GetConstituents(MeasureCache measureCache, out string theExpression)
        {
            var calculation = measureCache as Calculation;

            List<MeasureCache> theConstituents;
                        
            if (calculation != null)
            {
                theExpression = calculation.Formula;
                theConstituents = calculation.GetConstituentMeasures();
            }
            else if (!string.IsNullOrEmpty(measureCache.Expression))
            {
                theExpression = measureCache.Expression;
                theConstituents = measureCache.GetConstituentMeasures();
            }
            else
            {
                theExpression = measureCache.Name;
                theConstituents = new List<MeasureCache>() {measureCache};
            }

            return theConstituents;
        }

        /// <summary>
        /// Runs one measure group's drillthrough from query to list object. It builds the RETURN
        /// columns, rewrites the MDX for this constituent and fetches the rows. It then prunes the
        /// rows against the filter and slicer selections, raises the event and writes the headers
        /// and the table.
        /// </summary>
        private static void PerformDrillthroughOnMeasureGroupConstituent(PivotTableManager pivotTableManager, string fieldName, Worksheet worksheet,
            Workbook workbook, List<DimensionItemCache> multiSelects, string newMdxQuery, MeasureCache constituent, string theExpression)
        {
            try
            {
                string drillthroughColumns = GetDrillthroughColumnList(constituent, multiSelects, pivotTableManager.PivotTableExcel.Slicers);

                // The clicked measure name is swapped for this constituent so the query returns
                // rows of this constituent's measure group.
                string mdxWithConstituent = GetMdxWithConstituent(constituent, newMdxQuery, fieldName, drillthroughColumns);

                // The first fetch is capped at Settings.Default.DrillthroughMaxRows through the
                // MAXROWS clause of the DRILLTHROUGH statement.
                DataSet dataset = GetDataset(mdxWithConstituent, pivotTableManager, string.Format(CultureInfo.CurrentCulture, "MAXROWS {0}", Settings.Default.DrillthroughMaxRows));

                DataTable table = dataset.Tables[0];

                // A row count exactly at the cap means the result may be cut off, while fewer rows
                // means it is complete. On Yes the query reruns with the fixed MAXROWS literal
                // instead of the setting and replaces the table; on No the capped rows are kept.
                if (table.Rows.Count == Settings.Default.DrillthroughMaxRows)
                {
                    DialogResult result = MessageBox.Show(
                        string.Format(CultureInfo.CurrentCulture,
                                      "The full results for this drillthrough require more than {0} rows.  Do you wish to continue to get all of the rows?  Note, retrieving all of the rows will likely take several minutes.",
                                      Settings.Default.DrillthroughMaxRows), "Continue Drillthrough",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        dataset = GetDataset(mdxWithConstituent, pivotTableManager, "MAXROWS 1073741824");
                        table = dataset.Tables[0];
                    }
                }

                // Filters are applied first, then slicers, in separate passes over the same table;
                // a row survives only if it matches every multiselected filter and every slicer.
                var dimensionItemMultiSelectDictionary = MakeMultiSelectDictionary(multiSelects);
                RemoveNonMultiSelectRows(table, dimensionItemMultiSelectDictionary);

                var slicerMultiSelectDictionaryList = MakeMultiSelectDictionary(pivotTableManager.PivotTableExcel.Slicers, pivotTableManager.CubeCache.CubeCache);
                RemoveNonMultiSelectRows(table, slicerMultiSelectDictionaryList);

                // Subscribers get the table after pruning and before it becomes a recordset, so
                // the rows they see are the rows written to the sheet.
                OnDrillthroughSheetComplete(table, pivotTableManager);

                // ListObjects.Add with the Recordset source type takes an ADO recordset, so the
                // DataTable is converted first.
                adodb.Recordset recordset = table.ConvertToRecordset();

                // Row 1 replaces the status message with the executed MDX, row 2 names the measure
                // group and the expression, and the list object with headers starts at A3.
                worksheet.GetRange("A1").Value = String.Format(CultureInfo.CurrentCulture, "Retrieved drillthrough of {0}", newMdxQuery);
                worksheet.GetRange("A2").Value = String.Format(CultureInfo.CurrentCulture, "Measure Group: {0} -- Expression: {1}", constituent.MeasureGroup, theExpression);

                ListObject myListObject = worksheet.ListObjects.Add(ListObjectSourceType.Query, recordset, null, YesNoGuess.Yes, worksheet.GetRange("A3"));

                // Refresh is what pulls the recordset rows into the sheet.
                myListObject.Refresh();

                // Only after the table is on the sheet is the add-in utilities event fired with
                // the workbook and sheet names, and is the hidden LastDrillthroughSheet updated.
                Globals.ThisAddIn.AddInUtilitiesCom.FireEvent(workbook.Name, worksheet.Name);
                CreateNewSheetForDrillthroughEvent(workbook, worksheet.Name);
            }
            catch (Exception e)
            {
                // Any failure in this constituent's steps is shown in A2, and no table is added
                // after the failure point.
                worksheet.GetRange("A2").Value = string.Format(CultureInfo.CurrentCulture, "Error doing drillthrough: {0}", e.Message);
            }
        }

        /// <summary>
        /// Keeps everything before the first case-insensitive "select" (such as WITH definitions)
        /// unchanged. It replaces each occurrence of the clicked field name after that point with
        /// the constituent name and appends the RETURN clause. Example with field F and constituent
        /// C: "WITH member X as F/2 SELECT F ON 0 FROM cube" becomes "WITH member X as F/2 SELECT C
        /// ON 0 FROM cube" plus the RETURN text. A null constituent gives null.
        /// </summary>
        private static string GetMdxWithConstituent(MeasureCache constituent, string newMdxQuery, string fieldName, string drillthroughColumns)
        {
            string mdxWithConstituent = null;

            if (constituent != null)
            {
                int indexOfSelect = newMdxQuery.IndexOf("select", StringComparison.OrdinalIgnoreCase);
                string withoutSelectClause = newMdxQuery.Substring(indexOfSelect);
                string withoutSelectClauseReplaced = withoutSelectClause.Replace(fieldName, constituent.Name);
                mdxWithConstituent = newMdxQuery.Substring(0, indexOfSelect) + withoutSelectClauseReplaced + drillthroughColumns;
            }
            return mdxWithConstituent;
        }

        /// <summary>
        /// Looks for a sheet named exactly LastDrillthroughSheet and adds one if it is missing. It
        /// writes the latest result sheet name into A1 and hides the sheet again. Each drillthrough
        /// overwrites A1, so only the last sheet name is kept.
        /// </summary>
        private static void CreateNewSheetForDrillthroughEvent(Workbook workbook, string drillthroughWorksheetName)
        {
            Worksheet lastDrillthroughSheet = null;
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                if (worksheet.Name == "LastDrillthroughSheet")
                {
                    lastDrillthroughSheet = worksheet;
                    break;
                }
            }

            if (lastDrillthroughSheet == null)
            {
                lastDrillthroughSheet = workbook.Sheets.Add(null, null, 1, 0) as Worksheet;
                lastDrillthroughSheet.Name = "LastDrillthroughSheet";
            }

            lastDrillthroughSheet.GetRange("A1").Value = drillthroughWorksheetName;
            lastDrillthroughSheet.Visible = SheetVisibility.SheetHidden;            
        }

        /// <summary>
        /// Adds one sheet through the interop Sheets.Add and returns its VSTO wrapper from
        /// Globals.Factory. The status text goes into A1 of the new sheet and is replaced once the
        /// query result is written.
        /// </summary>
        private static Worksheet CreateNewWorksheet(Workbook workbook, out Range statusRange)
        {
            Worksheet newWorksheet = workbook.Sheets.Add(null, null, 1, 0) as Worksheet;
            Worksheet vstoWorksheet = newWorksheet.GetVstoObject(Globals.Factory);
            statusRange = newWorksheet.GetRange("A1");
            statusRange.Value = "Beginning computation of drillthrough results...";
            return vstoWorksheet;
        }

        /// <summary>
        /// Produces the RETURN clause for one constituent. It returns an empty string when the
        /// constituent has no measure group, or when the group lists no drillthrough columns and
        /// there are no multiselect or slicer columns either. With listed columns, attributes
        /// become "[$Dim].[Attr]" and measures "[Group].[NonUniqueName]", joined by commas,
        /// followed by the multiselect and slicer columns.
        /// </summary>
        private static string GetDrillthroughColumnList(MeasureCache constituent, IEnumerable<DimensionItemCache> multiSelects, Ixvatro.ReportInterface.Slicers slicers)
        {
            if (constituent.MeasureGroups == null || constituent.MeasureGroups.Count == 0)
                return String.Empty;

            var measureGroupTemp = constituent.MeasureGroups[0];
            var theMeasureGroup = constituent.Cube.Measures.FirstOrDefault(measureGroupCache => measureGroupCache.Name == measureGroupTemp.MeasureGroupName) as MeasureGroupCache;

            StringBuilder drillthroughColumnsString = new StringBuilder();
            drillthroughColumnsString.Append(" RETURN ");
            // previousLength marks the length right after " RETURN "; if nothing was appended past
            // it, the clause is dropped so the query carries no empty RETURN.
            var previousLength = drillthroughColumnsString.Length;

            bool firstDone = false;

            //if the user has not specified a set of drillthrough columns, then only the multiselected filter and slicer columns are returned
            if (theMeasureGroup.DrillthroughColumnList.Count == 0)
            {
                AddMultiSelectsToDrillthroughColumns(multiSelects, drillthroughColumnsString, slicers, firstDone);

                if (drillthroughColumnsString.Length == previousLength)
                    return String.Empty;

                return drillthroughColumnsString.ToString();
            }

            foreach (CubeItemCache cubeItemCache in theMeasureGroup.DrillthroughColumnList)
            {
                string nonuniqueName = cubeItemCache.Name;
                // Inserting "$" after the opening bracket turns "[Product].[Color]" into
                // "[$Product].[Color]", the dimension form a DRILLTHROUGH RETURN list uses for
                // attributes.
                if (cubeItemCache is AttributeCache)
                    nonuniqueName = nonuniqueName.Insert(1, "$");

                var measureCache = cubeItemCache as MeasureCache;
                if (measureCache != null)
                    nonuniqueName = string.Format(CultureInfo.CurrentCulture,"[{0}].[{1}]", measureCache.MeasureGroup, measureCache.NonUniqueName);

                // Only attributes and measures are emitted; hierarchy and display folder entries
                // are skipped even when they pass the first test, and commas go only between
                // emitted names.
                if (cubeItemCache is AttributeCache || measureCache != null)
                {
                    if (!(cubeItemCache is HierarchyCache) && !(cubeItemCache is DisplayFolderCache))
                    {
                        if (firstDone)
                        {
                            drillthroughColumnsString.Append(", ");
                        }

                        drillthroughColumnsString.Append(nonuniqueName);

                        firstDone = true;
                    }
                }
            }

            // Multiselect and slicer columns follow the listed ones, so the local row filtering
            // can find them in the result.
            AddMultiSelectsToDrillthroughColumns(multiSelects, drillthroughColumnsString, slicers, firstDone);

            return drillthroughColumnsString.ToString();
        }

        /// <summary>
        /// Filter columns are appended before slicer columns.
        /// </summary>
        private static void AddMultiSelectsToDrillthroughColumns(IEnumerable<DimensionItemCache> multiSelects, StringBuilder columnsString, Ixvatro.ReportInterface.Slicers slicers, bool firstDone)
        {
            AddMultiSelectsToDrillthroughColumns(multiSelects, columnsString, firstDone);
            AddMultiSelectsToDrillthroughColumns(slicers, columnsString, firstDone);
        }

        /// <summary>
        /// Each visible slicer item is reduced by ConvertToMultiSelectString to its dimension and
        /// attribute path and given the "$" prefix. For example, "[Product].[Category].&amp;[4]"
        /// yields "[$Product].[Category]". addedMembers skips a column string already added, and a
        /// visible-items list that is not an Array adds nothing.
        /// </summary>
        private static void AddMultiSelectsToDrillthroughColumns(Ixvatro.ReportInterface.Slicers slicers, StringBuilder columnsString, bool firstDone)
        {
            HashSet<string> addedMembers = new HashSet<string>();

            foreach (Ixvatro.ReportInterface.Slicer slicer in slicers)
            {
                var tableValues = slicer.SlicerCache.VisibleSlicerItemsList as Array;

                if (tableValues != null)
                {
                    foreach (string member in tableValues)
                    {
                        string column = ConvertToMultiSelectString(member).Insert(1, "$");
                        if (addedMembers.Add(column))
                        {
                            if (firstDone)
                            {
                                columnsString.Append(", ");
                            }

                            columnsString.Append(column);
                            firstDone = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts a member path down to the dimension and attribute that hold it. Everything from the
        /// character before the first '&amp;' is dropped. With two bracketed parts the rest is
        /// returned; with more, the second bracketed part and its dot are removed. Example:
        /// "[Product].[Category].&amp;[4]" gives "[Product].[Category]". For "[Product].[Product
        /// Categories].[Category].&amp;[4]", 41 characters are kept, then 21 are removed from index
        /// 10, giving "[Product].[Category]". Null, empty or '&amp;'-free input comes back
        /// unchanged.
        /// </summary>
        public static string ConvertToMultiSelectString(string memberPath)
        {
            if (String.IsNullOrEmpty(memberPath)) return memberPath;

            // We want the member path of the attribute in the slicer or filter (not the drilled member)
            // First, finish member-ref or level-ref block:
            int endMemberRefBlockPos = memberPath.IndexOf('&', 0) - 1;

            if (endMemberRefBlockPos < 0) return memberPath;

            string memberRefMiddle = memberPath.Substring(0, endMemberRefBlockPos);

            int openBracketPos = memberRefMiddle.IndexOf('[', 1); // get first '[' to append

            // See if there is more than one level in the string:
            int nextOpenBracketPos = memberRefMiddle.IndexOf('[', openBracketPos + 1);

            if (nextOpenBracketPos < 0) return memberRefMiddle;

            // Okay we found more than 2 levels of member path
            int nextCloseBracketPos = memberRefMiddle.IndexOf(']', memberRefMiddle.IndexOf(']', 1) + 1);
            // The removed length covers the whole second bracketed part plus the dot after it,
            // from its '[' to one past its ']'.
            return memberRefMiddle.Remove(openBracketPos, nextCloseBracketPos - openBracketPos + 2);
        }

        /// <summary>
        /// For a hierarchy, one "[$Dimension].[UnderlyingAttribute]" column is added per level that
        /// has visible items; any other multiselect adds its own name with "$" after the first
        /// character. Commas separate entries once firstDone is set.
        /// </summary>
        private static void AddMultiSelectsToDrillthroughColumns(IEnumerable<DimensionItemCache> multiSelects, StringBuilder columnsString, bool firstDone)
        {
            foreach (var dimensionItemCache in multiSelects)
            {
                var hierarchyCache = dimensionItemCache as HierarchyCache;
                if (hierarchyCache != null)
                {
                    foreach (var levelCache in hierarchyCache.Levels)
                    {
                        if (levelCache.VisibleLevelItems.Count > 0)
                        {
                            if (firstDone)
                            {
                                columnsString.Append(", ");
                            }

                            string uniqueHierarchyWithLevelName = String.Format(CultureInfo.CurrentCulture, "[${0}].[{1}]",
                                                                                hierarchyCache.Dimension.NonUniqueName,
                                                                                levelCache.UnderlyingAttributeName);
                            columnsString.Append(uniqueHierarchyWithLevelName);
                            firstDone = true;
                        }
                    }
                }
                else
                {
                    if (firstDone)
                    {
                        columnsString.Append(", ");
                    }

                    string name = dimensionItemCache.Name;
                    name = name.Insert(1, "$");

                    columnsString.Append(name);
                    firstDone = true;
                }
            }
        }

        /// <summary>
        /// Builds one dictionary per multiselected filter, keyed by the column names
        /// RemoveNonMultiSelectRows derives, with accepted cell values as sets. The item's own name
        /// maps to every visible value. For a hierarchy, each level adds a key with the hierarchy
        /// part removed; a level with an underlying attribute also adds a "[Dimension].[Attribute]"
        /// key that shares the same set object. Values include both the cell text from
        /// Helper.GetValueFromMdxCell and the member's NonUniqueName, so either form in a result
        /// column matches.
        /// </summary>
        private static IEnumerable<Dictionary<string, HashSet<string>>> MakeMultiSelectDictionary(IEnumerable<DimensionItemCache> multiSelects)
        {
            List<Dictionary<string, HashSet<string>>> leListOfListsOfMultiSelectSets = new List<Dictionary<string, HashSet<string>>>();

            foreach (var multiSelect in multiSelects)
            {
                Dictionary<string, HashSet<string>> mulitSelectSet = new Dictionary<string, HashSet<string>>();

                var multiSelectsOrNonLevelAttributesSet = new HashSet<string>();
                // This set collects every value of the item, across all levels, under the item's
                // own name.
                mulitSelectSet.Add(multiSelect.Name, multiSelectsOrNonLevelAttributesSet);

                var hierarchyCache = multiSelect as HierarchyCache;
                if (hierarchyCache != null)
                {
                    foreach (var levelCache in hierarchyCache.Levels)
                    {
                        HashSet<string> levelSpecificSet;
                        // Levels whose short names collide reuse the first level's set rather than
                        // adding a duplicate key, which Dictionary.Add would reject.
                        if (!mulitSelectSet.TryGetValue(Helper.LevelNameWithoutHierarchy(levelCache.Name), out levelSpecificSet))
                        {
                            levelSpecificSet = new HashSet<string>();
                            mulitSelectSet.Add(Helper.LevelNameWithoutHierarchy(levelCache.Name), levelSpecificSet);

                            if (!String.IsNullOrEmpty(levelCache.UnderlyingAttributeName))
                            {
                                try
                                {
                                    string nonUniqueName = string.Format(CultureInfo.CurrentCulture, "[{0}].[{1}]",
                                                                      Helper.GetDimensionName(levelCache.Name),
                                                                      levelCache.UnderlyingAttributeName);

                                    HashSet<string> temp;
                                    // The attribute key is added only if absent and points at the
                                    // level set, so both keys accept the same values.
                                    if (!mulitSelectSet.TryGetValue(nonUniqueName, out temp))
                                    {
                                        mulitSelectSet.Add(nonUniqueName, levelSpecificSet);

                                    }
                                } 
                                catch (Exception)
                                {
                                    //Don't add an underlying attribute name to the dictionary if it has a UnderlyingAttributeName set for it but it doesn't exist in the cube
                                }

                            }
                        }

                        foreach (string member in levelCache.VisibleLevelItems)
                        {
                            //sometimes the level members may not be populated so that's why we add the string that's in the level member.
                           
                            string mdxInGrid = Helper.GetValueFromMdxCell(member);
                            levelSpecificSet.Add(mdxInGrid);
                            multiSelectsOrNonLevelAttributesSet.Add(mdxInGrid);

                            string itemName = member;
                            // Members are looked up in the level's loaded list first and fetched
                            // singly with PopulateSpecificMember when missing; if neither finds
                            // one, only the cell text is kept.
                            var levelMemberCache = levelCache.Members.FirstOrDefault(levelMember => levelMember.Name == itemName);

                            if (levelMemberCache == null)
                            {
                                levelMemberCache = levelCache.PopulateSpecificMember(itemName);
                            }

                            if (levelMemberCache != null)
                            {
                                levelSpecificSet.Add(levelMemberCache.NonUniqueName);
                                multiSelectsOrNonLevelAttributesSet.Add(levelMemberCache.NonUniqueName);
                            }                            
                        }
                    }                    
                }
                else
                {
                    //We want to handle attributes here
                    var attributeCache = multiSelect as AttributeCache;
                    var members = attributeCache.Members;

                    foreach (string mdxItemInGrid in attributeCache.VisibleItems)
                    {
                        multiSelectsOrNonLevelAttributesSet.Add(Helper.GetValueFromMdxCell(mdxItemInGrid));

                        //Sometimes with the underlying attributes of levels, the members of the attribute are populated so we don't have to specially populate them
                        if (members != null)
                        {
                            // When the member list is null only the cell text is added; otherwise
                            // the matching member's Name and NonUniqueName are added too, fetched
                            // with PopulateSpecificMember when not loaded.
                            var attributeMember = members.FirstOrDefault(memberValue => memberValue.Name == mdxItemInGrid);

                            if (attributeMember == null)
                                attributeMember = attributeCache.PopulateSpecificMember(mdxItemInGrid);

                            if (attributeMember != null)
                            {
                                multiSelectsOrNonLevelAttributesSet.Add(attributeMember.Name);
                                multiSelectsOrNonLevelAttributesSet.Add(attributeMember.NonUniqueName);
                            }
                        }
                    }
                }

                leListOfListsOfMultiSelectSets.Add(mulitSelectSet);
            }

            return leListOfListsOfMultiSelectSets;
        }

        //Where the slicers are really IN a query, not filtered by a query
        private static IEnumerable<Dictionary<string, HashSet<string>>> MakeMultiSelectDictionary(Ixvatro.ReportInterface.Slicers slicers, CubeCache cube)
        {
            // Builds one dictionary per slicer whose visible items form an Array. Each item's
            // "[Dim].[Attribute]" path from ConvertToMultiSelectString is the key, so items of the
            // same attribute share one set. That set holds each raw item path and, when
            // LevelCache.GetMemberInfoFromCube finds the member, its NonUniqueName. A slicer with
            // no Array adds no dictionary and filters nothing.
            List<Dictionary<string, HashSet<string>>> leListOfListsOfMultiSelectSets = new List<Dictionary<string, HashSet<string>>>();

            foreach (Ixvatro.ReportInterface.Slicer slicer in slicers)
            {
                ReportInterface.SlicerCache slicerCache = slicer.SlicerCache;

                var tableValues = slicerCache.VisibleSlicerItemsList as Array;

                if (tableValues != null)
                {
                    Dictionary<string, HashSet<string>> multiSelectSet = new Dictionary<string, HashSet<string>>();

                    foreach (string member in tableValues)
                    {
                        string hierarchyName = ConvertToMultiSelectString(member);

                        HashSet<string> memberNamesSet;
                        if (!multiSelectSet.TryGetValue(hierarchyName, out memberNamesSet))
                        {
                            memberNamesSet = new HashSet<string>();
                            multiSelectSet.Add(hierarchyName, memberNamesSet);
                        }

                        memberNamesSet.Add(member);

                        LevelMemberCache leMemberCache = LevelCache.GetMemberInfoFromCube(member, cube);
                        if (leMemberCache != null)
                        {
                            memberNamesSet.Add(leMemberCache.NonUniqueName);
                        }
                    }

                    leListOfListsOfMultiSelectSets.Add(multiSelectSet);
                }
            }

            return leListOfListsOfMultiSelectSets;
        }


        /// <summary>
        /// A row is kept only when, for every dictionary, at least one result column mapped to that
        /// dictionary holds a value in its set. Columns are matched once up front: each column name
        /// goes through ConvertTableColumnNameToAttributeName and is paired with its ordinal when
        /// that key has a non-empty set. A dictionary that matches no column fails every row; the
        /// filter and slicer columns appended by GetDrillthroughColumnList are what these lookups
        /// match.
        /// </summary>
        private static void RemoveNonMultiSelectRows(DataTable table, IEnumerable<Dictionary<string, HashSet<string>>> multiSelectDictionaryList)
        {
            //The first column specifies the list of columns that contain the level, and the second is the hashed set itself
            List<List<KeyValuePair<int, HashSet<string>>>> listOfLists = new List<List<KeyValuePair<int, HashSet<string>>>>();

            foreach (var multiSelectDictionary in multiSelectDictionaryList)
            {
                List<KeyValuePair<int, HashSet<string>>> tempList = new List<KeyValuePair<int, HashSet<string>>>();

                foreach (DataColumn column in table.Columns)
                {
                    string attributeName = ConvertTableColumnNameToAttributeName(column.ColumnName);

                    HashSet<string> leSet;
                    if (attributeName != null && multiSelectDictionary.TryGetValue(attributeName, out leSet))
                    {
                        // Keys with empty sets are not used for matching.
                        if (leSet.Count == 0) continue;
                        tempList.Add(new KeyValuePair<int, HashSet<string>>(column.Ordinal, leSet));
                    }
                }

                listOfLists.Add(tempList);
            }

            List<DataRow> deletedRows = new List<DataRow>();

            // Example: one dictionary matches columns 2 and 3, another matches column 5. A row
            // whose column 3 value is in the first set but whose column 5 value is not in the
            // second set is deleted.
            foreach (DataRow row in table.Rows)
            {
                foreach (var mylist in listOfLists)
                {
                    bool isInSet = false;

                    foreach (KeyValuePair<int, HashSet<string>> columnAndSet in mylist)
                    {
                        int columnNum = columnAndSet.Key;
                        HashSet<string> mySet = columnAndSet.Value;

                        // Values are compared as ToString text, so DBNull becomes an empty string
                        // and matches only an empty entry.
                        string value = row[columnNum].ToString();

                        if (mySet.Contains(value))
                        {
                            isInSet = true;
                            break;
                        }
                    }

                    if (!isInSet)
                    {
                        // The first failed dictionary marks the row for deletion and skips the
                        // remaining dictionaries.
                        deletedRows.Add(row);

                        break;
                    }

                }
            }

            // Deletion waits until the scan is done, because removing rows while enumerating
            // table.Rows would invalidate the enumerator.
            foreach (DataRow row in deletedRows)
            {
                table.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Maps a result column name to the "[Dimension].[Attribute]" key of the multiselect
        /// dictionaries, or returns null when there is no "$" or no dot after it. Example: in
        /// "[$Product].[Category]" the "$" is at 1 and the dot at 10. The next character is '[', so
        /// the dimension is the 7 characters from index 2, "Product", and the attribute the 8
        /// characters from 12, "Category", giving "[Product].[Category]".
        /// </summary>
        private static string ConvertTableColumnNameToAttributeName(string columnName)
        {
            var dollarSymbolIndex = columnName.IndexOf("$", StringComparison.CurrentCultureIgnoreCase);
            if (dollarSymbolIndex == -1)
                return null;

            int dot = columnName.IndexOf(".", dollarSymbolIndex, StringComparison.CurrentCultureIgnoreCase);
            if (dot == -1)
                return null;

            string dimensionName;
            string attibuteName;
            if (columnName[dot + 1] == '[')
            {
                dimensionName = columnName.Substring(dollarSymbolIndex + 1, dot - dollarSymbolIndex - 2);
                attibuteName = columnName.Substring(dot + 2, columnName.Length - dot - 3);
            }
            else
            {
                dimensionName = columnName.Substring(dollarSymbolIndex + 1, dot - dollarSymbolIndex - 1);
                attibuteName = columnName.Substring(dot + 1, columnName.Length - dot - 2);
            }

            return String.Format(CultureInfo.CurrentCulture, "[{0}].[{1}]", dimensionName, attibuteName);
        }    

        /// <summary>
        /// Prefixes the query with DRILLTHROUGH and the given MAXROWS clause, then fills a new
        /// DataSet through AdomdDataAdapter on the pivot table's connection; callers read the rows
        /// from Tables[0].
        /// </summary>
        private static DataSet GetDataset(string mdxWithConstituent, PivotTableManager pivotTableManager, string maxRows)
        {
            AdomdCommand command = new AdomdCommand(string.Format(CultureInfo.CurrentCulture,"DRILLTHROUGH {0} {1}", maxRows, mdxWithConstituent), pivotTableManager.PivotTableAdomdConnection);
            AdomdDataAdapter da = new AdomdDataAdapter(command);

            DataSet theDataSet = new DataSet();
            da.Fill(theDataSet);
            theDataSet.Locale = CultureInfo.CurrentCulture;

            return theDataSet;
        }

        /// <summary>
        /// Keeps the first constituent of each measure group and removes later ones. Walking i
        /// backwards means a RemoveAt never shifts an index still to be visited. Example: groups A,
        /// B, A, C: at i=3, C has no earlier match; at i=2, A matches index 0 and is removed; the
        /// result is A, B, C.
        /// </summary>
        private static void ReduceSetToUniqueMeasureGroups(List<MeasureCache> constituents)
        {
            for (int i = constituents.Count - 1; i >= 0; i--)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (constituents[i].MeasureGroup == constituents[j].MeasureGroup)
                    {
                        constituents.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
}
