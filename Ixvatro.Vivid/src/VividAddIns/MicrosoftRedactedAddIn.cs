/*
 * Hides the names of people in protected regions wherever labor data is shown, and leaves them
 * visible only to the viewer's direct reports chain of one level. When a pivot layout syncs,
 * PivotTableUpdate first captions every Case Owner Workforce Individual item as REDACTED. It then
 * looks up regions in the data warehouse and restores the captions it is allowed to show.
 * Drill-through tables are redacted row by row, and opening, activating or creating a workbook
 * loads the viewer and their direct reports into a very hidden sheet. Region lookups are cached in
 * static dictionaries that every pivot table and workbook in the process shares, and
 * _directReports must be loaded by workbook initialization before the pivot and drill-through
 * paths read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Data;
using Ixvatro.ReportInterface;
using Ixvatro.Utility.ActiveDirectory;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Properties;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.DataContracts;
using Range = Ixvatro.ReportInterface.Range;
using Workbook = Ixvatro.ReportInterface.Workbook;
using Worksheet = Ixvatro.ReportInterface.Worksheet;

namespace Ixvatro.Vivid.VividAddIns
{
	/// <summary>
	/// Every member works on static state, so all workbooks in the process share one set of caches;
	/// the instance serves only to be registered as an add-in and to own the event handlers wired
	/// in AddInInitialize.
	/// </summary>
	public sealed class MicrosoftRedactedAddIn : IVividAddIn
	{
	    /// <summary>
	    /// Column-name sets that the public DrillthroughSheetComplete matches against to find the
	    /// country and alias columns; lookups ignore case.
	    /// </summary>
	    private static readonly HashSet<string> _countryColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { string.Empty};
        private static readonly HashSet<string> _aliasColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { string.Empty };
        /// <summary>
        /// Alias to the warehouse geography Level2 value, or "UNKNOWN" when that value is empty.
        /// Both lookup methods fill it and nothing in this class clears it, so each person is
        /// queried at most once per process once they are found.
        /// </summary>
        private static readonly Dictionary<string, string> _aliasToCountryMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Personnel number to region; in GetAliasToCountryMapping, rows whose number is missing or
        /// unparseable are all stored under key 0.
        /// </summary>
        private static readonly Dictionary<long, string> _personnelToCountryMapping = new Dictionary<long, string>();
        /// <summary>
        /// Lets UnRedactNames turn a redacted personnel-number item back into an alias so it can
        /// run the same region check as alias fields.
        /// </summary>
        private static readonly Dictionary<long, string> _personnelToAliasMapping = new Dictionary<long, string>();
        /// <summary>
        /// The viewer plus their direct reports; null until InitializeUserListSheet loads it, and
        /// both redaction paths read it.
        /// </summary>
        private static HashSet<string> _directReports;
        /// <summary>
        /// Built once from the cube's "Labor" measure group on the first call and then reused for
        /// every later pivot table and drill-through.
        /// </summary>
        private static HashSet<string> _laborMeasures;
        /// <summary>
        /// Re-entrancy guard held for the whole of PivotTableUpdate, so layout syncs raised by its
        /// own caption and layout changes return immediately.
        /// </summary>
        private static bool _inRedaction;
        /// <summary>
        /// Read once when the type is initialized; used as the manager key in the reports query and
        /// written as the first data row of the hidden sheet.
        /// </summary>
        private static string _userName = ActiveDirectoryHelper.GetUserName();
        /// <summary>
        /// Once the reports query throws, later calls to GetMyReportsSql skip the database and
        /// return only the viewer.
        /// </summary>
        private static bool _failedToOpenConnection = false;

        /// <summary>
		/// Called every time something changes in the pivot table.  This is the main code.
		/// </summary>
        public static void PivotTableUpdate(PivotTableManager pivotTableManager)
        {
            // A nested sync raised while captions are being rewritten would otherwise start a
            // second redaction pass over a half-redacted table.
            if (_inRedaction)
                return;

            // The finally block restores ManualUpdate, turns screen updating and events back on and
            // clears the guard even when a step throws, for example when the warehouse can't be
            // reached; the exception itself still propagates to PivotTableLayout_SyncComplete,
            // which swallows it.
            var originalManualUpdate = pivotTableManager.PivotTableExcel.ManualUpdate;
            try
            {
                _inRedaction = true;
                VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;

                // Initialize a list of Labor measures that are capable of
                // being in a pivot table.
                PopulateLaborMeasuresList(pivotTableManager);

                // If labor isn't in the pivot table (i.e. not ephemeral measures, not normal measures, not calc members)
                // then just exit because the redaction won't do anything.
                if (!IsLaborInPivotTable (pivotTableManager))
                    return;

                // Get the user's desired WFI aliases if they've applied a filter in the Page Filters.
                List<string> wfiAliases;
                // Only page fields on the Case Owner Workforce Individual hierarchy that are not
                // showing all items contribute; the boolean result is ignored because wfiAliases
                // is always a non-null list.
                GetWfiAndSystemUserAliasesFromPageFilter(out wfiAliases, pivotTableManager.PivotTableExcel.GetPageFields);

                // Set ManualUpdate to true so that the changes we are about to make
                // will not trigger an update cycle (which would lead to an infinite
                // recursive loop).  We'll set it back at the end of this TCB.
                pivotTableManager.PivotTableExcel.ManualUpdate = true;

                // Get alias list of visible people in the pivot table
                var rowAliases = GetAliases(pivotTableManager.PivotTableExcel.GetRowFields);
                var colAliases = GetAliases(pivotTableManager.PivotTableExcel.GetColumnFields);
                // Row, column and page-filter aliases are merged into one batch so the region
                // lookup needs at most one query; duplicates only add redundant OR terms for
                // aliases that are not yet cached.
                colAliases.AddRange(rowAliases);
                colAliases.AddRange(wfiAliases);

                // Temporarily disable events.  We don't want the workbook rolling back
                // all our changes as we work to update the pivot table.
                VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;

                // Get a list of personnel numbers in the pivot table
                var rowNumbers = GetPersonnelNumbers(pivotTableManager.PivotTableExcel.GetRowFields);
                var colNumbers = GetPersonnelNumbers(pivotTableManager.PivotTableExcel.GetColumnFields);
                // Numbers are read before RedactAllNames runs; GetPersonnelNumbers drops any cell
                // that already reads REDACTED or is not numeric.
                colNumbers.AddRange(rowNumbers);

                // Just getting the variables that will store the row/col fields for ease of access
                var rowFields = pivotTableManager.PivotTableExcel.GetRowFields;
                var colFields = pivotTableManager.PivotTableExcel.GetColumnFields;

	            // Everything is hidden first, so a name reappears only after UnRedactNames has
	            // checked its region. RedactAllNames turns screen updating and events back on when
	            // it finishes, which is why the code below switches them off again.
	            RedactAllNames(rowFields, pivotTableManager.PivotTableExcel);
	            RedactAllNames(colFields, pivotTableManager.PivotTableExcel);

                // We've done our haxing to the underlying pivot table and have restored most things to their normal state
                // EXCEPT the redacted names.  In all, probably only a millisecond or two has passed.  During 
                // that millisecond or two, no screen updates will take place because we don't want the user to see 
                // us redacting anything, we want our redaction to look like magic.  Since we made some huge changes 
				// to the pivot table, we'll calculate all the data we need for the white list in preparation for
                // resetting the proper names.  This will likely take the most of the time of this TCB.
                VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;
                // Both lookups query only aliases or numbers missing from the caches, so repeating
                // an update over the same people makes no database round trip.
                GetAliasToCountryMapping(colAliases);
                GetPersonnelNumberToCountryMapping(colNumbers);
                // The field collections are read again after the caption changes instead of
                // reusing the references taken before redaction.
                rowFields = pivotTableManager.PivotTableExcel.GetRowFields;
                colFields = pivotTableManager.PivotTableExcel.GetColumnFields;

				// Keep manual updating on here since we're about to setup large changes to the pivot table
                // and we want to make the updates occur at the same time.  The best way to get the update 
                // to happen is to essentially undo all the changes we made above. =/
                pivotTableManager.PivotTableExcel.ManualUpdate = true;

                // reset the names of people we can see
                UnRedactNames(rowFields, pivotTableManager.PivotTableExcel);
			    // Items are restored only if they are still captioned REDACTED; anything that is
			    // not allowed keeps the caption set above.
			    UnRedactNames(colFields, pivotTableManager.PivotTableExcel);

                // If a page, row or column field on Case Owner Workforce Individual is narrowed to
                // one protected person who is not a direct report, the labor measures are pulled
                // out. The || stops at the first area that qualifies, so RevertMeasures runs at
                // most once.
                if (ShouldRevertPivotFields(pivotTableManager.PivotTableExcel.GetPageFields) ||
                    ShouldRevertPivotFields(pivotTableManager.PivotTableExcel.GetRowFields) ||
                    ShouldRevertPivotFields(pivotTableManager.PivotTableExcel.GetColumnFields))
                {
                    // To avoid double counting we need to remove Labor and then add it back.
	                RevertMeasures(pivotTableManager);
                }

                // The Update call will decide to cache the results for this query between clicks. We catch this
                // and reprint the query given our new redaction configuration by setting ManualUpdate back to the original setting.
                pivotTableManager.PivotTableExcel.ManualUpdate = originalManualUpdate;

                // Pretty, pretty we want the pivot table to show off our new and perfectly normal looking selections.
                // Screen updating has to be turned back on to allow the spinny wheel to acknowledge the update.
                // You win animation, you've earned your hourglass.
                VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
                // Screen updating is already back on, so the recalculated table with its final
                // captions is drawn in a single refresh.
                pivotTableManager.PivotTableExcel.Update();
            }
            finally
            {
                pivotTableManager.PivotTableExcel.ManualUpdate = originalManualUpdate;
                // Restored unconditionally to true rather than to their earlier values.
                VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
                VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = true;
                // Cleared last, so events raised while the settings above are restored are still
                // ignored by the guard.
                _inRedaction = false;
            }
        }

        /// <summary>
        /// Returns at once when the set already exists, even for a different cube. If the "Labor"
        /// group is not found, the set stays empty but non-null for the rest of the process.
        /// </summary>
        private static void PopulateLaborMeasuresList(PivotTableManager pivotTableManager)
        {
            if (_laborMeasures == null)
            {
                _laborMeasures = new HashSet<string>();

                // The as-cast yields null when the match is not a measure group, and that case is
                // handled like a missing group.
                var laborMeasureGroup = Helper.FindByUniqueName(pivotTableManager.CubeCache.Measures, "Labor") as MeasureGroupCacheViewModel;
                var laborMeasureGroupCache = laborMeasureGroup == null ? null : laborMeasureGroup.MeasureGroupCache;
                if (laborMeasureGroupCache != null && laborMeasureGroupCache.Measures != null)
                {
                    foreach (MeasureCache measure in laborMeasureGroupCache.Measures)
                    {
                        string measureName = measure.Name;
                        _laborMeasures.Add(measureName);
                        // Each measure is recorded under both prefixes; for example
                        // "[Measures].[Hours]" also adds "[Labor].[Hours]", so the measure is
                        // recognised whichever name the pivot field reports.
                        string laborReplacement = measureName.Replace("[Measures]", "[Labor]");
                        _laborMeasures.Add(laborReplacement);
                    }
                    // These task labor names are added only when the Labor group was found, and
                    // they cover fields that can appear on rows or columns as well as in the data
                    // area.
                    _laborMeasures.Add("[Measures].[Task Labor Minutes]");
                    _laborMeasures.Add("[Task].[Task Labor Minutes]");
                    _laborMeasures.Add("[Fact MS Solve Task].[Task Labor]");
                    _laborMeasures.Add("[Fact MS Solve Task].[Task Labor].[Task Labor]");
                }
            }
        }

		/// <summary>
		/// Reverts measures to their redacted state.
		/// </summary>
        private static void RevertMeasures(PivotTableManager pivotTableManager)
        {
            // With no data fields there is nothing to take out, and the row and column passes are
            // skipped too.
            var dataFields = pivotTableManager.PivotTableExcel.GetDataFields;
            if (dataFields == null)
            {
                return;
            }

            var revertedFields = new List<PivotField>();
            // First remove the labor measures from the different regions.
            foreach (PivotField pivotField in dataFields)
            {
                if (_laborMeasures.Contains(pivotField.Value))
                {
                    // The symbol table is keyed by cache type and source name; when the field is
                    // unknown as a measure, only its orientation is changed below.
                    var measureCache = pivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(MeasureCache), pivotField.SourceName] as MeasureCache;
                    if (measureCache != null)
                    {
                        try
                        {
                            // A failed removal from the layout's measures region is ignored, so
                            // one bad field does not stop the rest from being reverted.
                            Helper.FindAndRemove(pivotTableManager.CurrentLayout.MeasuresRegion.Items, measureCache);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    revertedFields.Add(pivotField);
                }
            }
            // Orientation changes wait until the enumeration of dataFields has finished, so the
            // collection being walked is not changed during the loop.
            foreach (var revertedField in revertedFields)
            {
                revertedField.CubeField.Orientation = PivotFieldOrientation.Hidden;
            }


            // Labor fields on rows are looked up as dimension items rather than measures and
            // removed from the layout's row region.
            dataFields = pivotTableManager.PivotTableExcel.GetRowFields;
            foreach (PivotField pivotField in dataFields)
            {
                if (_laborMeasures.Contains(pivotField.Value))
                {
                    var dimensionItemCache = pivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), pivotField.SourceName] as DimensionItemCache;
                    if (dimensionItemCache != null)
                    {
                        try
                        {
                            Helper.FindAndRemove(pivotTableManager.CurrentLayout.RowsRegion.Items, dimensionItemCache);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    revertedFields.Add(pivotField);
                }
            }

            // Labor fields on columns go through the same dimension-item lookup as row fields and
            // are removed from the layout's column region.
            dataFields = pivotTableManager.PivotTableExcel.GetColumnFields;
            foreach (PivotField pivotField in dataFields)
            {
                if (_laborMeasures.Contains(pivotField.Value))
                {
                    var dimensionItemCache = pivotTableManager.CubeCache.CubeCache.SymbolTable[typeof(DimensionItemCache), pivotField.SourceName] as DimensionItemCache;
                    if (dimensionItemCache != null)
                    {
                        try
                        {
                            Helper.FindAndRemove(pivotTableManager.CurrentLayout.ColumnsRegion.Items, dimensionItemCache);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    revertedFields.Add(pivotField);
                }
            }
        }

        /// <summary>
        /// Returns false for a missing field collection, and true as soon as one field on the Case
        /// Owner Workforce Individual hierarchy qualifies.
        /// </summary>
        private static bool ShouldRevertPivotFields(PivotFields pivotFields)
        {
            if (pivotFields == null)
                return false;

            foreach (PivotField pivotField in pivotFields)
            {
                if (pivotField.Value.Contains("[Case Owner Workforce Individual]") && ShouldRevertField(pivotField))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool ShouldRevertField(PivotField pivotField)
        {
            // There are three cases where we want to reset the visible field values back to their un-redacted state.
            // 1. If there's a slicer filtered specifically to a single alias.
            // 2. If there's a slicer filtered to a single person.
            // 3. If the alias in the filter is a direct report of the viewer.
            // and NOT 4. If the field is selected in the pivot table itself (because that means the end user is trying to be tricky with us).
            try
            {
                // A page field with a current page name is decided by that name alone. If no
                // member name can be taken from it, a name ending in [All] means no single person
                // is selected (false), and any other name counts as filtered (true).
                if (!string.IsNullOrEmpty(pivotField.CurrentPageName))
                {
                    var alias = Helper.GetLastMemberNameOnly(pivotField.CurrentPageName);
                    // If CurrentPageName wasn't valid check and see if it was checked in the filter box.
                    if (alias == null)
                    {
                        if (pivotField.CurrentPageName.EndsWith("[All]", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return false;
                        }
                        return true;
                    }
                    return ShouldRevertAliasCheckRegionAndDirectReports(alias);
                }
            }
            catch (Exception)
            {
            }
            // Failures while reading the page name fall through to this check. Exactly one visible
            // item with a non-empty name is treated as a single-person selection; any exception
            // here produces false.
            try
            {
                var allItemsList = pivotField.VisibleItemsList as Array;
                if (allItemsList != null && allItemsList.Length == 1 && !string.IsNullOrEmpty(allItemsList.GetValue(1) as string))
                {
                    var alias = allItemsList.GetValue(1) as string;
                    return ShouldRevertAliasCheckRegionAndDirectReports(alias);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// True when the person's cached region is "EMEA" or no region was found, and they are not
        /// in _directReports. For example, an EMEA alias outside the viewer's team gives true, an
        /// alias in another region gives false, and the viewer's own alias gives false.
        /// </summary>
        private static bool ShouldRevertAliasCheckRegionAndDirectReports(string alias)
        {
            var aliasWithoutBackets = Helper.GetLastMemberNameOnly(alias);
            var aliases = new List<string> {aliasWithoutBackets};
            // Queries the warehouse only when this alias has no cached region.
            GetAliasToCountryMapping(aliases);

            string region;
            if (_aliasToCountryMapping.TryGetValue(aliasWithoutBackets, out region) && region != "EMEA")
            {
                return false;
            }
            return !_directReports.Contains(aliasWithoutBackets);
        }

        /// <summary>
        /// Always returns true once page fields exist. ShowAllItems being false is taken to mean
        /// the user has applied a filter on that field.
        /// </summary>
        private static bool GetWfiAndSystemUserAliasesFromPageFilter(out List<string> wfiAliases, PivotFields pageFields)
        {
            wfiAliases = new List<string>();

            if (pageFields == null)
                return false;

            foreach (PivotField pivotField in pageFields)
            {
                if (!pivotField.ShowAllItems && pivotField.Value.Contains("[Case Owner Workforce Individual]"))
                {
                    AddToAliasList(pivotField, wfiAliases);
                }
            }

            return true;
        }

        private static void AddToAliasList(PivotField pivotField, ICollection<string> aliasList)
        {
            string currentPageName = null;
            // A failure to read the current page name is treated the same as having no page name.
            try
            {
                currentPageName = pivotField.CurrentPageName;
            }
            catch (Exception)
            {
            }

            // A single current page name takes priority, and the visible-items list is then not
            // read.
            if (!string.IsNullOrEmpty(currentPageName))
            {
                aliasList.Add(Helper.GetLastMemberNameOnly(currentPageName));
                return;
            }

            var allItemsList = pivotField.VisibleItemsList as Array;

            if (allItemsList != null)
            {
                // A lone empty visible item means nothing is selected, so nothing is added.
                if (allItemsList.Length == 1 && string.IsNullOrEmpty(allItemsList.GetValue(1) as string))
                {
                    return;
                }

                foreach (string name in allItemsList)
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    aliasList.Add(Helper.GetLastMemberNameOnly(name));
                }
            }
        }

	    /// <summary>
	    /// Gets the current user and the user's direct reports from the data warehouse.
	    /// </summary>
	    private static HashSet<string> GetMyReportsSql()
	    {
	        // The viewer is always in the result, even when the database cannot be reached, so
	        // their own name is never redacted.
	        var reports = new HashSet<string> {_userName};

	        if (!_failedToOpenConnection)
	        {
	            SqlConnection conn = null;
	            SqlDataReader reader = null;

	            try
	            {
	                // Integrated security connects as the Windows user running Excel.
	                conn = new SqlConnection("Data Source=sql-server.example;Initial Catalog=DataWarehouse;Integrated Security=SSPI");
	                conn.Open();

	                // Get my reports from TRR
	                var cmd = new SqlCommand("SELECT DISTINCT wfi.EmailName FROM  [DataWarehouse].[dbo].[DimWorkforceIndividual] wfi WHERE ManagerEmailName = @userName AND IsCurrent = 1 AND PersonStatus IN ('Active', 'Active contingent', 'Pd Leave of Abs', 'Unpd Leave of Abs') ORDER BY EmailName", conn);
	                // A null user name is sent as an empty string so the parameter always has a
	                // value.
	                cmd.Parameters.AddWithValue("@userName", (object)_userName ?? string.Empty);
	                reader = cmd.ExecuteReader();

	                if (reader != null)
	                {
	                    // Only one level of reporting is returned: current rows with an active or
	                    // leave status whose manager is the viewer.
	                    while (reader.Read())
	                    {
	                        var alias = (string) reader["EmailName"];
	                        reports.Add(alias);
	                    }
	                }
	            }
	            catch (Exception)
	            {
	                // Any failure, whether while opening or while reading, sets the flag for the
	                // rest of the process; rows read before the failure stay in reports.
	                _failedToOpenConnection = true;
	            }
	            finally
	            {
	                if (reader != null)
	                {
	                    reader.Close();
	                }
	                if (conn != null)
	                {
	                    conn.Close();
	                }
	            }
	        }
	        return reports;
	    }

		/// <summary>
		/// Screen updating is left off when this method returns; the caller turns it back on before
		/// the final update.
		/// </summary>
		private static void UnRedactNames(PivotFields pivotFields, PivotTable table)
		{
            // Screen updating stays off while the names are restored.
			VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;
            
			foreach (PivotField pivotField in pivotFields)
			{
			    if (!pivotField.Value.StartsWith("[Case Owner Workforce Individual]", StringComparison.CurrentCultureIgnoreCase))
			        continue;

			    var pivotItems = pivotField.PivotItems();

			    if (pivotItems == null)
			    {
			        return;
			    }

			    foreach (PivotItem pivotItem in pivotItems)
			    {
			        if (pivotItem.Caption != "REDACTED")
			        {
			            continue;
			        }
			        long personnelNumber = -1;
			        string alias;

			        // There are some cases where the caption won't correctly redact so
			        // we're using values instead of captions in those cases.  As a result,
			        // we need to be able to handle personnel numbers, so we have a special
			        // case here.
			        if (pivotField.Value.StartsWith("[Case Owner Workforce Individual].[Personnel", StringComparison.CurrentCultureIgnoreCase))
			        {
			            personnelNumber = long.Parse(Helper.GetLastMemberNameOnly(pivotItem.Value), CultureInfo.CurrentCulture);
					    _personnelToAliasMapping.TryGetValue(personnelNumber, out alias);
			        }
			        else
			        {
			            alias = Helper.GetLastMemberNameOnly(pivotItem.Value);
			        }

			        // Items whose alias cannot be determined keep the REDACTED caption.
			        if (string.IsNullOrEmpty(alias))
			        {
			            continue;
			        }

				    string region;
                    // The cache is tried first, and a single-alias query is made only when no
                    // region is cached for this person.
                    _aliasToCountryMapping.TryGetValue(alias, out region);

                    // If there was no cached info added about this person before we need to look them up.
				    if (string.IsNullOrEmpty(region))
				    {
                        GetAliasToCountryMapping(new List<string> { alias});
                        _aliasToCountryMapping.TryGetValue(alias, out region);
                    }
				    // Outside "EMEA" the caption is restored to what the field identifies: a
				    // personnel-number field gets its number back as text (for example 12345
				    // becomes "12345"), and other fields get the alias.
				    if (region != "EMEA")
				    {
				        VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;
				        table.ManualUpdate = true;
				        if (pivotField.Value.StartsWith("[Case Owner Workforce Individual].[Personnel", StringComparison.OrdinalIgnoreCase))
				        {
				            VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;
                            pivotItem.Caption = personnelNumber.ToString(CultureInfo.CurrentCulture);
				        }
				        else
				        {
				            VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;
				            table.ManualUpdate = true;
				            pivotItem.Caption = alias;
				        }
				    }
				    else if (_directReports.Contains(alias))
				    {
				        VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;
				        pivotItem.Caption = alias;
				    }
				}
			}
		}

        /// <summary>
        /// Items already captioned REDACTED are skipped, so running this again does nothing to
        /// them. ManualUpdate is set before each write so the table does not recalculate after
        /// every caption.
        /// </summary>
        private static void RedactAllNames(PivotFields pivotFields, PivotTable table)
		{
			VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;
			VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = false;

			foreach (PivotField pivotField in pivotFields)
			{
				if (pivotField.Value.StartsWith("[Case Owner Workforce Individual]", StringComparison.OrdinalIgnoreCase))
				{
				    var pivotItems = pivotField.PivotItems();
				    if (pivotItems != null)
				    {
				        foreach (PivotItem pivotItem in pivotItems)
				        {
				            if (pivotItem.Caption != "REDACTED")
				            {
				                table.ManualUpdate = true;
                                pivotItem.Caption = "REDACTED";
				            }
				        }
				    }
				}
			}

			// Both settings are set to true on exit regardless of what they were on entry.
			VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = true;
			VividGlobals.VividAddIn.ApplicationInterface.EnableEvents = true;
		}

        /// <summary>
        /// Collects the displayed cell formulas of alias, workforce alias and parent alias fields,
        /// keeping non-empty cells. A result that is not an array is ignored, and any failure
        /// reading a field skips that field.
        /// </summary>
        private static List<string> GetAliases(PivotFields pivotFields)
        {
            var aliases = new List<string>();
            foreach (PivotField pivotField in pivotFields)
            {
                if (pivotField.Value.StartsWith("[Case Owner Workforce Individual].[Workforce Alias", StringComparison.OrdinalIgnoreCase) ||
                    pivotField.Value.StartsWith("[Case Owner Workforce Individual].[Alias", StringComparison.OrdinalIgnoreCase) ||
                    pivotField.Value.StartsWith("[Case Owner Workforce Individual].[Parent Alias", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var obj = pivotField.DataRange.Cells.Formula;
                        var array = obj as Array;
                        if (array != null)
                        {
                            foreach (var o in array)
                            {
                                if (o != null && !string.IsNullOrEmpty(o.ToString()))
                                {
                                    aliases.Add(o.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return aliases;
        }

        /// <summary>
        /// Each cell is cast to string; a non-string element throws, is caught, and ends that
        /// field's scan. Cells reading REDACTED or holding non-numeric text are skipped.
        /// </summary>
        private static List<long> GetPersonnelNumbers(PivotFields pivotFields)
        {
            var numbers = new List<long>();
            foreach (PivotField pivotField in pivotFields)
            {
                if (pivotField.Value.StartsWith("[Case Owner Workforce Individual].[Personnel Number", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var obj = pivotField.DataRange.Cells.Formula;
                        var array = obj as Array;
                        if (array != null)
                        {
                            foreach (string personnelNumber in array)
                            {
                                long personnelNumberAsLong;
                                if (!string.IsNullOrEmpty(personnelNumber) && personnelNumber != "REDACTED" && 
                                    long.TryParse(personnelNumber, out personnelNumberAsLong))
                                {
                                    numbers.Add(personnelNumberAsLong);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return numbers;
        }

        /// <summary>
        /// Empty aliases and aliases that are already cached are skipped; when none remain, no
        /// connection is opened.
        /// </summary>
        private static void GetAliasToCountryMapping(IEnumerable<string> aliases)
        {
            var unmappedAliases = new List<string>();

            foreach (var alias in aliases)
            {
                string region;
                if (!string.IsNullOrEmpty(alias) && !_aliasToCountryMapping.TryGetValue(alias, out region))
                    unmappedAliases.Add(alias);
            }
            if (unmappedAliases.Count == 0)
                return;

            // One parameter per alias keeps the values out of the SQL text; for example, two
            // aliases produce "(WFI.EmailName = @alias0 or WFI.EmailName = @alias1)".
            var whereClauses = new StringBuilder("(");
            var parameters = new List<SqlParameter>();
            var firstTime = true;
            foreach (var unmappedAlias in unmappedAliases)
            {
                if (!firstTime)
                {
                    whereClauses.Append(" or ");
                }
                var parameterName = "@alias" + parameters.Count.ToString(CultureInfo.InvariantCulture);
                whereClauses.AppendFormat(CultureInfo.CurrentCulture, "WFI.EmailName = {0}", parameterName);
                parameters.Add(new SqlParameter(parameterName, unmappedAlias));
                firstTime = false;
            }
            whereClauses.Append(")");

            SqlConnection conn = null;
            SqlDataReader reader = null;

            // Nothing is caught here, so a database failure propagates to the caller after the
            // finally block closes the reader and connection.
            try
            {
                conn = new SqlConnection("Data Source=sql-server.example;Initial Catalog=DataWarehouse;Integrated Security=SSPI");
                conn.Open();

                // Get country from TRR
                var cmd = new SqlCommand(string.Format(CultureInfo.CurrentCulture, "SELECT Geo.[Level2], WFI.[EmailName], WFI.[PersonnelNumber] FROM [DataWarehouse].[dbo].[DimWorkforceIndividual] as WFI inner join [DataWarehouse].[dbo].[DimGeography] as Geo ON WFI.GeographyID = Geo.GeographyID and {0} and WFI.IsCurrent = 1 ", whereClauses.ToString()), conn);
                cmd.Parameters.AddRange(parameters.ToArray());
                reader = cmd.ExecuteReader();
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        var country = reader["Level2"] as string;
                        var alias = reader["EmailName"] as string;
                        var pNumberString = reader["PersonnelNumber"] as string;

                        var pNumber = 0L;
                        // A missing or unparseable personnel number becomes 0, so all such rows
                        // share key 0 in the personnel maps and the last row read wins.
                        if (pNumberString != null && !long.TryParse(pNumberString, out pNumber))
                        {
                            pNumber = 0;
                        }
                        // An empty region is cached as "UNKNOWN", which is not "EMEA", so the
                        // redaction checks treat that person as unprotected.
                        if (string.IsNullOrEmpty(country))
                        {
                            country = "UNKNOWN";
                        }
                        if (alias != null)
                        {
                            _aliasToCountryMapping[alias] = country;
                            _personnelToAliasMapping[pNumber] = alias;
                            _personnelToCountryMapping[pNumber] = country;
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Same flow as GetAliasToCountryMapping but keyed by personnel number; numbers that are
        /// already cached are skipped.
        /// </summary>
        private static void GetPersonnelNumberToCountryMapping(List<long> numbers)
        {
            var unmappedNumbers = new List<long>();
            foreach (var number in numbers)
            {
                string region;
                if (!_personnelToCountryMapping.TryGetValue(number, out region))
                    unmappedNumbers.Add(number);
            }
            if (unmappedNumbers.Count == 0)
                return;

            var whereClauses = new StringBuilder("(");
            var firstTime = true;
            foreach (var unmappedNumber in unmappedNumbers)
            {
                if (!firstTime)
                {
                    whereClauses.Append(" or ");
                }
                // The numbers are longs and are formatted straight into the clause, for example
                // "(WFI.PersonnelNumber = 101 or WFI.PersonnelNumber = 202)".
                whereClauses.AppendFormat(CultureInfo.CurrentCulture, "WFI.PersonnelNumber = {0}", unmappedNumber);
                firstTime = false;
            }
            whereClauses.Append(")");

            SqlConnection conn = null;
            SqlDataReader reader = null;

            try
            {
                conn = new SqlConnection("Data Source=sql-server.example;Initial Catalog=DataWarehouse;Integrated Security=SSPI");
                conn.Open();

                // Get country from TRR
                var cmd = new SqlCommand(string.Format(CultureInfo.CurrentCulture, "SELECT Geo.[Level2], WFI.[EmailName], WFI.[PersonnelNumber] FROM [DataWarehouse].[dbo].[DimWorkforceIndividual] as WFI inner join [DataWarehouse].[dbo].[DimGeography] as Geo ON WFI.GeographyID = Geo.GeographyID and {0} and WFI.IsCurrent = 1 ", whereClauses.ToString()), conn);
                reader = cmd.ExecuteReader();

                if (reader != null)
                {
                    while (reader.Read())
                    {
                        var country = (string)reader["Level2"];
                        var alias = (string)reader["EmailName"];
                        var pNumber = (long)reader["PersonnelNumber"];
                        // An alias that already has a region keeps it, while both personnel maps
                        // are overwritten with the row's values.
                        if (!_aliasToCountryMapping.ContainsKey(alias))
                        {
                            _aliasToCountryMapping[alias] = country;
                        }
                        _personnelToAliasMapping[pNumber] = alias;
                        _personnelToCountryMapping[pNumber] = country;
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Page fields are not checked; labor counts only when it appears among the data, row or
        /// column fields.
        /// </summary>
        private static bool IsLaborInPivotTable(PivotTableManager pivotTableManager)
        {
            var pivotTable = pivotTableManager.PivotTableExcel;

            var dataFields = pivotTable.GetDataFields;
            var rowFields = pivotTable.GetRowFields;
            var colFields = pivotTable.GetColumnFields;

            if (dataFields != null && IsLaborInFields(dataFields))
                return true;
            if (rowFields != null && IsLaborInFields(rowFields))
                return true;
            if (colFields != null && IsLaborInFields(colFields))
                return true;

            return false;
        }

        private static bool IsLaborInFields(PivotFields dataFields)
        {
            foreach (PivotField pivotField in dataFields)
            {
                // Matching is by exact field Value against the names gathered in
                // PopulateLaborMeasuresList.
                if (_laborMeasures.Contains(pivotField.Value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Public entry that is not subscribed to any event in this class. It acts only when some
        /// column name contains "Labor" (case-sensitive substring), and the column search stops
        /// once both an alias and a country column are known.
        /// </summary>
        public static void DrillthroughSheetComplete(System.Data.DataTable table)
        {
            var countryPos = -1;
            var aliasPos = -1;
            var laborInResult = false;
            foreach (DataColumn column in table.Columns)
            {
                if (column.ColumnName.Contains("Labor"))
                {
                    laborInResult = true;
                    break;
                }
            }
            if (!laborInResult)
                return;

	        foreach (DataColumn column in table.Columns)
	        {
		        if (_countryColumns.Contains(column.ColumnName))
		        {
			        countryPos = column.Ordinal;
		        }
		        else if (_aliasColumns.Contains(column.ColumnName))
		        {
			        aliasPos = column.Ordinal;
		        }
				if (aliasPos != -1 && countryPos != -1) 
				    break; // found the columns we need
	        }

			// Without an alias column there is nothing to redact.
			if (aliasPos == -1)
				return; // we didn't find an alias column so this doesn't apply
	        
	        foreach (DataRow row in table.Rows)
	        {
				// if we're in country level or above, or country name is France / Germany, we redact the alias
                if (countryPos == -1 || row[countryPos].ToString() == "France" || row[countryPos].ToString() == "Germany")
		        {
		            row[aliasPos] = "REDACTED";
		        }
	        }
        }

		#region IVividAddIn Members

		/// <summary>
		/// PivotTableLayout and Drillthrough events are subscribed at type level, and each call to
		/// this method adds another subscription to every event.
		/// </summary>
		void IVividAddIn.AddInInitialize() 
		{
			PivotTableLayout.SyncComplete += PivotTableLayout_SyncComplete;
			Drillthrough.DrillthroughSheetComplete += Drillthrough_DrillthroughSheetComplete;

            VividGlobals.VividAddIn.ApplicationInterface.WorkbookOpen += Application_WorkbookOpen;
            VividGlobals.VividAddIn.ApplicationInterface.WorkbookActivate += Application_WorkbookActivate;
            VividGlobals.VividAddIn.ApplicationInterface.NewWorkbookEvent += Application_NewWorkbook;
        }

        /// <summary>
        /// All three workbook events lead to the same initialization, so the hidden sheet is
        /// refreshed whenever a workbook comes into focus.
        /// </summary>
        private void Application_WorkbookActivate(Workbook Workbook)
        {
            InitializeUserListSheet(Workbook);
        }

        private void Application_WorkbookOpen(Workbook Workbook)
        {
            InitializeUserListSheet(Workbook);
        }

        private void Application_NewWorkbook(Workbook Workbook)
        {
            InitializeUserListSheet(Workbook);
        }

        /// <summary>
        /// Direct reports are loaded once per process, on the first workbook that passes the gate.
        /// _directReports is assigned before the region lookup, so if that lookup throws, the
        /// exception is swallowed here and later calls skip loading and go straight to writing the
        /// sheet.
        /// </summary>
        private static void InitializeUserListSheet(Workbook workbook)
        {
            try
            {
                if (ChecksToContinueRedaction())
                {
                    if (_directReports == null)
                    {
                        _directReports = GetMyReportsSql();
                        GetAliasToCountryMapping(_directReports);
                    }

                    UpdateOrCreateNewSheetWithUserData(workbook);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like the other handlers, it acts only when ChecksToContinueRedaction allows. Unlike the
        /// public DrillthroughSheetComplete, labor is detected by an exact column name in
        /// _laborMeasures, and up to three alias columns can be redacted in each row.
        /// </summary>
        private static void Drillthrough_DrillthroughSheetComplete(DataTable table, PivotTableManager pivotTableManager)
        {
            if (!ChecksToContinueRedaction())
                return;

            PopulateLaborMeasuresList(pivotTableManager);
            var laborInResult = false;
            var aliasPositions = new List<int>();
            foreach (DataColumn column in table.Columns)
            {
                var columnName = column.ColumnName;
                if (_laborMeasures.Contains(columnName))
                {
                    laborInResult = true;
                }
                if (columnName == "[$Case Owner Workforce Individual].[Alias]" || 
                    columnName == "[$Case Owner Workforce Individual].[Workforce Alias]" ||  
                    columnName == "[$Case Owner System User Account].[Employee Email]")
                {
                    aliasPositions.Add(column.Ordinal);
                }
            }

            if (!laborInResult || aliasPositions.Count == 0)
            {
                return;
            }

            // Distinct values from every alias column are collected so that one batched query
            // covers the whole table.
            var visibleAliases = new HashSet<string>();
            foreach (DataRow row in table.Rows)
            {
                foreach (var aliasPosition in aliasPositions)
                {
                    visibleAliases.Add(row[aliasPosition].ToString());
                }
            }

            // A lookup failure is not caught here.
            GetAliasToCountryMapping(visibleAliases);

            foreach (DataRow row in table.Rows)
            {
                foreach (var aliasPosition in aliasPositions)
                {
                    var alias = row[aliasPosition].ToString();
                    string country;
                    // Aliases with no cached region stay visible; only "EMEA" people who are not
                    // direct reports are replaced with REDACTED.
                    if (_aliasToCountryMapping.TryGetValue(alias, out country))
                    {
                        if (country == "EMEA" && !_directReports.Contains(alias))
                        {
                            row[aliasPosition] = "REDACTED";
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Redacts the current context's pivot table rather than the sender, and swallows any
        /// exception so a failed pass never breaks the sync.
        /// </summary>
        private void PivotTableLayout_SyncComplete(object sender, EventArgs e)
        {
            try
            {
                if (ChecksToContinueRedaction())
                {
                    PivotTableUpdate(VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The settings switch wins first. After that, the active workbook, not necessarily the one
        /// being initialized, must have a Keywords property containing a fixed keyword
        /// (case-sensitive).
        /// </summary>
        static bool ChecksToContinueRedaction()
        {
            if (Settings.Default.DisableVividPte)
            {
                return false;
            }

            var documentProperties = VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.BuiltinDocumentProperties;
            if (documentProperties == null)
                return false;
            var keywordsString = documentProperties["Keywords"].Value as string;
            if (string.IsNullOrEmpty(keywordsString) || !keywordsString.Contains("GLAAS"))
                return false;
            return true;
        }

        private static void UpdateOrCreateNewSheetWithUserData(Workbook workbook)
        {
            Worksheet workSheet = null;
            // An existing sheet is found by exact name and reused, so its contents are replaced
            // rather than duplicated.
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                if (sheet.Name == "GLAASUserNamesAndReports")
                {
                    workSheet = sheet;
                    break;
                }
            }
            if (workSheet == null)
            {
                workSheet = workbook.Sheets.Add() as Worksheet;
                // A very hidden sheet cannot be unhidden from the normal Excel sheet menu.
                workSheet.Visible = SheetVisibility.SheetVeryHidden;
                workSheet.Name = "GLAASUserNamesAndReports";
            }
            
            // Only the contents of columns A to C are cleared, so any formatting stays and rows
            // from a longer earlier list are removed.
            workSheet.GetRange("A:C").ClearContents();

            var range = workSheet.GetRange("A1");
            range.Value = "ALIAS";
            range.GetOffset(0, 1).Value = "REGION";
            range.GetOffset(0, 2).Value = "RELATIONSHIP";
            range = range.GetOffset(1, 0);

            // Row 2 always holds the viewer, after the A1:C1 headers; for example, A2 holds the
            // alias, B2 the region or "UNKNOWN", and C2 "CURRENT USER".
            range.Value = _userName;
            string region;
            if (_aliasToCountryMapping.TryGetValue(_userName, out region))
            {
                range.GetOffset(0, 1).Value = region;
            }
            else
            {
                range.GetOffset(0, 1).Value = "UNKNOWN";
            }
            range.GetOffset(0, 2).Value = "CURRENT USER";
            range = range.GetOffset(1, 0);


            // The viewer is skipped because they are already in _directReports. Report rows start
            // at row 3 in HashSet enumeration order, which is not guaranteed to be sorted.
            foreach (var directReport in _directReports)
            {
                if (directReport == _userName)
                    continue;

                range.Value = directReport;
                if (_aliasToCountryMapping.TryGetValue(directReport, out region))
                {
                    range.GetOffset(0, 1).Value = region;
                }
                else
                {
                    range.GetOffset(0, 1).Value = "UNKNOWN";
                }
                range.GetOffset(0, 2).Value = "DIRECT REPORT";
                range = range.GetOffset(1, 0);
            }
        }

    }
}
