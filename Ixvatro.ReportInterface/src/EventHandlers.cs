/*
 * Declares the delegate signatures for workbook and worksheet events, and the enumerations for
 * sheet kind, visibility, slicer cross-filtering and sorting, and three-way choices. The In and
 * Out attributes mark how each parameter is marshalled across COM. The before-close and
 * before-save handlers take cancel by ref, so a value a subscriber assigns flows back to the
 * raiser. Nothing here holds state.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Sender and target are plain In parameters, so anything a handler assigns to them stays
    /// local.
    /// </summary>
    public delegate void SheetChangeEventHandler([System.Runtime.InteropServices.In] ReportInterface.Worksheet sender, [System.Runtime.InteropServices.In] ReportInterface.Range target);
    public delegate void SheetPivotTableUpdateEventHandler([System.Runtime.InteropServices.In] ReportInterface.Worksheet sender, [System.Runtime.InteropServices.In] ReportInterface.PivotTable target);
    public delegate void SheetSelectionChangeEventHandler([System.Runtime.InteropServices.In] ReportInterface.Worksheet sender, [System.Runtime.InteropServices.In] ReportInterface.Range target);
    public enum SheetType
    {
        Worksheet = 0,
        Chart = 1,
        Excel4Macrosheet = 2,
        Excel4IntlMacrosheet = 3,
    }
    public enum SheetVisibility
    {
        /// <summary>
        /// SheetVisible is zero, so a default-initialized SheetVisibility value reads as visible.
        /// </summary>
        SheetVisible = 0,
        SheetHidden = 1,
        SheetVeryHidden = 2,
    }
    public enum SlicerCrossFilterType
    {
        SlicerNoCrossFilter = 0,
        SlicerCrossFilterShowItemsWithDataAtTop = 1,
        SlicerCrossFilterShowItemsWithNoData = 2,
    }
    public enum SlicerSort
    {
        SlicerSortDataSourceOrder = 0,
        SlicerSortAscending = 1,
        SlicerSortDescending = 2,
    }
    public delegate void WorkbookActivateEventHandler([System.Runtime.InteropServices.In] ReportInterface.Workbook sender);
    /// <summary>
    /// Every subscriber in a multicast chain gets the same cancel variable, so each one sees what
    /// earlier ones set.
    /// </summary>
    public delegate void WorkbookBeforeCloseEventHandler([System.Runtime.InteropServices.In] ReportInterface.Workbook sender, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] ref bool cancel);
    /// <summary>
    /// Only cancel travels back to the caller, and saveAsUI stays input only.
    /// </summary>
    public delegate void WorkbookBeforeSaveEventHandler([System.Runtime.InteropServices.In] ReportInterface.Workbook sender, [System.Runtime.InteropServices.In] bool saveAsUI, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] ref bool cancel);
    public delegate void WorkbookOpenEventHandler([System.Runtime.InteropServices.In] ReportInterface.Workbook sender);
    public delegate void WorkbookPivotTableOpenConnectionEventHandler([System.Runtime.InteropServices.In] ReportInterface.Workbook workbook, [System.Runtime.InteropServices.In] ReportInterface.PivotTable target);
    public enum YesNoGuess
    {
        /// <summary>
        /// Guess is zero, so an unassigned YesNoGuess field defaults to Guess rather than No.
        /// </summary>
        Guess = 0,
        Yes = 1,
        No = 2,
    }
}
