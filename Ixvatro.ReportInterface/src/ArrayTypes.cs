/*
 * Declares the shared enumerations and delegate signatures used across the wrapper: option sets
 * for pivot fields, cube fields, conditional formatting, connections, list sources and saving,
 * plus callback shapes for button, chart and sheet events. Every enum member has an explicit value
 * counting up from zero in declaration order, so the zero member is what an unassigned field or
 * default(T) holds. Delegates that carry a ref bool let a handler set the flag and have the raiser
 * read it after the call. When several handlers are chained, each one sees the value left by the
 * handler before it.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Takes no arguments, so a handler learns nothing from the call itself about what was
    /// activated.
    /// </summary>
    public delegate void ActivateEventHandler();
    /// <summary>
    /// Install is zero, so an unassigned AppLanguageId reads as Install, not UI.
    /// </summary>
    public enum AppLanguageId
    {
        Install = 0,
        UI = 1,
        Help = 2,
        ExeMode = 3,
        Previous = 4
    }

    /// <summary>
    /// The clicked button comes first. A handler that sets cancelDefault to true hands that value
    /// back to the raiser through ref, and a later handler in the chain can overwrite it.
    /// </summary>
    public delegate void ButtonClickedEventHandler(CommandBarButton ctrl, ref bool cancelDefault);

    public enum CalculatedMemberType
    {
        CalculatedMember = 0,
        CalculatedSet = 1,
        CalculatedMeasure = 2
    }

    /// <summary>
    /// The In and Out marshaling attributes on cancel mark it as both read and written across an
    /// interop call, while the three integers are input only.
    /// </summary>
    public delegate void ChartBeforeDoubleClickEventHandler([System.Runtime.InteropServices.In] int elementId, [System.Runtime.InteropServices.In] int arg1, [System.Runtime.InteropServices.In] int arg2, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool cancel);
    /// <summary>
    /// All four arguments are input only, so a handler can observe the pointer but can return
    /// nothing to the sender.
    /// </summary>
    public delegate void ChartMouseMove([System.Runtime.InteropServices.In] int button, [System.Runtime.InteropServices.In] int shift, [System.Runtime.InteropServices.In] int x, [System.Runtime.InteropServices.In] int y);

    public enum CmdType
    {
        CmdCube = 0,
        CmdDefault = 1,
        CmdSql = 2,
        CmdTable = 3
    }

    public delegate void CommandBarsOnUpdateEventHandler();

    public enum ConditionValueTypes
    {
        Formula = 0,
        HighestValue = 1,
        LowestValue = 2,
        None = 3,
        Number = 4,
        Percent = 5,
        Percentile = 6
    }

    /// <summary>
    /// Popup is zero, so default(ControlType) is Popup, not Button.
    /// </summary>
    public enum ControlType
    {
        Popup = 0,
        Button = 1
    }

    public enum CubeFieldSubtype
    {
        CubeAttribute = 0,
        CubeCalculatedMeasure = 1,
        CubeHierarchy = 2,
        CubeKpiGoal = 3,
        CubeKpiStatus = 4,
        CubeKpiTrend = 5,
        CubeKpiValue = 6,
        CubeKpiWeight = 7,
        CubeMeasure = 8,
        CubeSet = 9
    }

    public enum CubeFieldType
    {
        Set = 0,
        Measure = 1,
        Hierarchy = 2
    }

    /// <summary>
    /// With a single member of value zero, every FileFormat not cast from another integer is AddIn.
    /// </summary>
    public enum FileFormat
    {
        AddIn = 0
    }

    public enum FormatConditionOperator
    {
        Between = 0,
        Equal = 1,
        Greater = 2,
        GreaterEqual = 3,
        Less = 4,
        LessEqual = 5,
        NotBetween = 6,
        NotEqual = 7
    }

    public enum IconSetImages
    {
        Icon3Arrows = 0,
        Icon3ArrowsGray = 1,
        Icon3Flags = 2,
        Icon3Signs = 3,
        Icon3Symbols = 4,
        Icon3TrafficLights1 = 5,
        Icon3TrafficLights2 = 6,
        Icon4Arrows = 7,
        Icon4ArrowsGray = 8,
        Icon4Crv = 9,
        Icon4RedToBlack = 10,
        Icon4TrafficLights = 11,
        Icon5Arrows = 12,
        Icon5ArrowsGray = 13,
        Icon5Crv = 14,
        Icon5Quarters = 15
    }

    public enum ListObjectSourceType
    {
        External = 0,
        Query = 1,
        Range = 2,
        Xml = 3
    }

    public delegate void NewWorkbookEventHandler(Workbook sender);

    public enum PivotCellType
    {
        PivotCellValue = 0,
        PivotCellPivotItem = 1,
        PivotCellSubtotal = 2,
        PivotCellGrandTotal = 3,
        PivotCellDataField = 4,
        PivotCellPivotField = 5,
        PivotCellPageFieldItem = 6,
        PivotCellCustomSubtotal = 7,
        PivotCellDataPivotField = 8,
        PivotCellBlankCell = 9
    }

    public enum PivotFieldCalculation
    {
        NoAdditionalCalculation = 0,
        DifferenceFrom = 1,
        PercentOf = 2,
        PercentDifferenceFrom = 3,
        RunningTotal = 4,
        PercentOfRow = 5,
        PercentOfColumn = 6,
        PercentOfTotal = 7,
        RankAscending = 8,
        RankDescending = 9,
        PercentOfParentRow = 10,
        PercentOfParentColumn = 11,
        PercentOfParent = 12,
        PercentOfRunningTotal = 13,
        Index = 14
    }

    /// <summary>
    /// ColumnField is zero, so a field that is never assigned reads as ColumnField; Hidden has to
    /// be set explicitly.
    /// </summary>
    public enum PivotFieldOrientation
    {
        ColumnField = 0,
        DataField = 1,
        Hidden = 2,
        PageField = 3,
        RowField = 4
    }

    public enum PivotTableSourceType
    {
        Consolidation = 0,
        Database = 1,
        External = 2,
        PivotTable = 3,
        Scenario = 4
    }

    /// <summary>
    /// Values rise with the listed order up to PivotTableVersionCurrent at 4, so numeric
    /// comparisons between members follow that order.
    /// </summary>
    public enum PivotTableVersionList
    {
        PivotTableVersion2000 = 0,
        PivotTableVersion10 = 1,
        PivotTableVersion11 = 2,
        PivotTableVersion12 = 3,
        PivotTableVersionCurrent = 4
    }

    public enum Placement
    {
        MoveAndSize = 0,
        Move = 1,
        FreeFloating = 2
    }

    public enum ReferenceStyle
    {
        XlA1 = 0,
        XlR1C1 = 1
    }

    public enum SaveAsAccessMode
    {
        Exclusive = 0,
        NoChange = 1,
        Shared = 2
    }

    public enum SaveConflictResolution
    {
        LocalSessionChanges = 0,
        OtherSessionChanges = 1,
        UserResolution = 2
    }

    public delegate void SheetActivateEventHandler(Worksheet sender);
    /// <summary>
    /// Both before-click delegates share one shape: the sheet, the clicked range, and a cancel flag
    /// that handlers may set and that is returned through ref.
    /// </summary>
    public delegate void SheetBeforeDoubleClickEventHandler([System.Runtime.InteropServices.In] Worksheet sender, [System.Runtime.InteropServices.In] Range target, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool cancel);
    public delegate void SheetBeforeRightClickEventHandler([System.Runtime.InteropServices.In] Worksheet sender, [System.Runtime.InteropServices.In] Range target, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref bool cancel);

}
