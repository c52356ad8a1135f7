/*
 * Decides whether permissioned commands may run by matching a request against the denied assets of
 * a server-supplied capabilities matrix. It also keeps the enabled state of registered commands in
 * step with the workbook. Initialize hooks sheet change, workbook open and selection change, and
 * each of these events re-evaluates every registered command through UpdateCanChange.
 * RequestForPermission filters the denied assets by command name, runs each one through a chain of
 * checks from global deny down to report level and returns the first denial. A missing matrix
 * yields an Indeterminate result, neither granted nor denied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.ReportInterface;
using System.Security.Principal;
using MessageBox = System.Windows.MessageBox;
using System.Windows;

namespace Ixvatro.Vivid.Security
{
    /// <summary>
    /// Decides whether permissioned commands may run, based on the denied assets of the capabilities matrix.
    /// </summary>
    public static class CapabilitiesManager
    {
        /// <summary>
        /// Assigned from outside this class; until it is set, every permission request returns
        /// Indeterminate.
        /// </summary>
        public static CapabilitiesMatrix CapabilitiesMatrix { get; set; }
        /// <summary>
        /// Filled only through Register; every entry is re-evaluated on each hooked Excel event.
        /// </summary>
        private static List<IPermissionedCommand> CommandList { get; set; }

        static CapabilitiesManager()
        {
            CommandList = new List<IPermissionedCommand>();
        }

        private static bool CapabilitiesManagerNotAvailable { get; set; }

        /// <summary>
        /// this is called after the excel commandbars have been initialized (control bar initialized event)
        /// basically it determines if the relevant commandbars controls commands need to be enabled/disabled
        /// </summary>
        public static void Initialize()
        {
            // Runs before the first UpdateCanChange, so any commands registered during it are
            // evaluated at once rather than on the next Excel event.
            VividRibbonCommands.Initialize();
            VividGlobals.VividAddIn.ApplicationInterface.SheetChange += ApplicationInterface_SheetChange;
            VividGlobals.VividAddIn.ApplicationInterface.WorkbookOpen += ApplicationInterface_WorkbookOpen;
            VividGlobals.VividAddIn.ApplicationInterface.SheetSelectionChange += ApplicationInterface_SheetSelectionChange;

            UpdateCanChange();
        }

        private static void ApplicationInterface_SheetChange(Worksheet sender, Range target)
        {
            UpdateCanChange();
        }

        private static void ApplicationInterface_WorkbookOpen(Workbook sender)
        {
            UpdateCanChange();
        }

        private static void ApplicationInterface_SheetSelectionChange(Worksheet sender, Range target)
        {
            UpdateCanChange();
        }

        private static void UpdateCanChange()
        {
            try
            {
                // Each command is asked CanExecute with a null parameter, and its control is
                // enabled or disabled to match. An exception from any command ends the pass
                // silently, and the commands after it keep their previous state.
                foreach (IPermissionedCommand pc in CommandList)
                {
                    pc.DisableEnable(pc.CanExecute(null));
                }
            }
            catch (Exception)
            {

            }
        }

        public static void Register<T>(PermissionedCommand<T> command)
        {
            // The same command may be added more than once, and each entry is then evaluated on
            // every pass.
            CommandList.Add(command);
        }

        /// <summary>
        /// Checks the denied assets of the capabilities matrix for the given command against
        /// the assets the current operation is looking at (report, worksheet, cell range,
        /// pivot table and cube item) and returns the first denial found.
        /// </summary>
        /// <returns></returns>
        public static PermissionResult RequestForPermission(string commandName, CapabilitiesAsset arguments)
        {
            if (CapabilitiesMatrix == null)
            {
                // Records that the matrix was unavailable when a request arrived.
                CapabilitiesManagerNotAvailable = true;
                return new PermissionResult(PermissionStatus.Indeterminate, "Problem connecting to server");
            }

            // Only assets whose CommandName equals the requested name take part. An empty matrix,
            // or one with no matching asset, falls through to Granted.
            var deniedList = CapabilitiesMatrix.DeniedAssets.Where(asset => asset.CommandName == commandName);

            // For each asset the checks run from global deny down to the broad report scope. The
            // first match returns Denied with that asset's Description, so the order of assets in
            // the matrix decides which description is shown. Example: an asset with ReportId 7,
            // SheetName "Sales" and no pivot table, range or cube item, tested against ReportId 7
            // on sheet Sales, fails the earlier checks and is denied by CheckWorksheet.
            foreach (CapabilitiesAsset deniedAsset in deniedList) {
                PermissionResult result = CheckGlobalDeny(deniedAsset);
                if (result != null) {
                    return result;   
                }

                result = CheckCubeItemCachePivotTableWorksheet(deniedAsset, arguments);
                if (result != null) {
                    return result;
                }

                result = CheckCellRangePivotTableWorksheet(deniedAsset, arguments);
                if (result != null) {
                    return result;
                }

                result = CheckPivotTableWorksheet(deniedAsset, arguments);
                if (result != null) {
                    return result;
                }

                result = CheckCellRangeWorksheet(deniedAsset, arguments);
                if (result != null) {
                    return result;
                }

                result = CheckWorksheet(deniedAsset, arguments);
                if (result != null) {
                    return result;
                }

                result = CheckReport(deniedAsset, arguments);
                if (result != null) {
                    return result;
                }
            }

            return new PermissionResult(PermissionStatus.Granted, null);
        }


        internal static PermissionResult CheckReport(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            // Matches a report-wide entry: only ReportId is set, and it equals the request's. A
            // ReportId of 0 turns off this check and every other check except global deny.
            if (deniedAsset.SheetName == null && deniedAsset.PivotTableName == null && deniedAsset.CellRange == null &&
                deniedAsset.CubeItemCacheUniqueName == null && deniedAsset.ReportId != 0 && deniedAsset.ReportId == arguments.ReportId)
            {
                return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
            }
            return null;
        }

        internal static PermissionResult CheckWorksheet(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            // A sheet-scoped entry: sheet and report are set and match, while pivot table, range
            // and cube item are all null. The C# == operator compares strings ordinally and
            // case-sensitively.
            if (deniedAsset.SheetName != null && deniedAsset.PivotTableName == null && deniedAsset.CellRange == null &&
                deniedAsset.CubeItemCacheUniqueName == null && deniedAsset.ReportId != 0 && deniedAsset.SheetName == arguments.SheetName && deniedAsset.ReportId == arguments.ReportId)
            {
                return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
            }
            return null;
        }

        internal static PermissionResult CheckCellRangeWorksheet(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            // The range condition is evaluated before the sheet and report comparisons. The
            // intersection is therefore computed on the active sheet even for entries that name
            // another sheet or report.
            if (deniedAsset.PivotTableName == null && deniedAsset.SheetName != null && 
                deniedAsset.CellRange != null && deniedAsset.CubeItemCacheUniqueName == null && deniedAsset.ReportId != 0 &&
                GetIntersection(deniedAsset, arguments) != null && deniedAsset.SheetName == arguments.SheetName && deniedAsset.ReportId == arguments.ReportId)
            {
                return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
            }
            return null;
        }

        internal static PermissionResult CheckPivotTableWorksheet(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            // A pivot table entry without a range or cube item; report, sheet and pivot table name
            // must all match.
            if (deniedAsset.PivotTableName != null && deniedAsset.SheetName != null && deniedAsset.CellRange == null &&
                deniedAsset.CubeItemCacheUniqueName == null && deniedAsset.ReportId != 0 && 
                deniedAsset.PivotTableName == arguments.PivotTableName && deniedAsset.SheetName == arguments.SheetName && deniedAsset.ReportId == arguments.ReportId)
            {
                return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
            }

            return null;
        }

        internal static PermissionResult CheckGlobalDeny(CapabilitiesAsset deniedAsset)
        {
            // Matches whatever the request contains, so it is checked first and takes no request
            // argument.
            if (deniedAsset.GlobalDeny == true)
            {
                return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
            }
            return null;
        }

        internal static PermissionResult CheckCubeItemCachePivotTableWorksheet(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            // Unlike the other scoped checks, this one does not require CellRange to be null. An
            // entry that names a cube item, a pivot table and a sheet matches on those, whatever
            // range it carries.
            if (deniedAsset.CubeItemCacheUniqueName != null && deniedAsset.PivotTableName != null && deniedAsset.SheetName != null && deniedAsset.ReportId != 0 &&
               deniedAsset.ReportId == arguments.ReportId && deniedAsset.CubeItemCacheUniqueName == arguments.CubeItemCacheUniqueName &&
               deniedAsset.PivotTableName == arguments.PivotTableName && deniedAsset.SheetName == arguments.SheetName)
            {
                return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
            }
            return null;
        }

        internal static PermissionResult CheckCellRangePivotTableWorksheet(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            if (deniedAsset.CellRange != null && deniedAsset.PivotTableName != null && deniedAsset.SheetName != null && deniedAsset.ReportId != 0)
            {
                // A request without a cell range is denied by any entry of this shape whose
                // report, sheet and pivot table match the request's.
                if (arguments.CellRange == null)
                {
                    if (deniedAsset.ReportId == arguments.ReportId &&
                        deniedAsset.PivotTableName == arguments.PivotTableName && deniedAsset.SheetName == arguments.SheetName)
                    {
                        return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
                    }
                }
                else 
                {
                        Range rangesIntersection = GetIntersection(deniedAsset, arguments);
                        if (rangesIntersection != null && deniedAsset.ReportId == arguments.ReportId &&
                            deniedAsset.PivotTableName == arguments.PivotTableName && deniedAsset.SheetName == arguments.SheetName)
                        {
                            return new PermissionResult(PermissionStatus.Denied, deniedAsset.Description);
                        }
                }
            }
            return null;
        }

        private static Range GetIntersection(CapabilitiesAsset deniedAsset, CapabilitiesAsset arguments)
        {
            // Both addresses are resolved on the active sheet, not on the sheet the assets name;
            // callers treat a null result as no overlap.
            Worksheet sheet = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet;
            Range deniedAssetsCellRange = sheet.GetRange(deniedAsset.CellRange);
            Range argumentsCellRange = sheet.GetRange(arguments.CellRange);
            return VividGlobals.VividAddIn.ApplicationInterface.Intersect(deniedAssetsCellRange, argumentsCellRange);
        }
    }
}
