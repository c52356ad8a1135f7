/*
 * Converts option values between the spreadsheet automation library's enumerations and the
 * reporting layer's own enumerations. Each conversion is one static method built around a single
 * switch with one case per known member. The methods hold no state and call nothing else, so they
 * can be called in any order and need no setup. Methods named Xl...To... read a spreadsheet value
 * into the reporting type, and methods named ...ToXl... or ...ToMso... turn a reporting value into
 * the spreadsheet's type. For an unlisted value, some methods throw and others fall back to a
 * fixed member, so a round trip is exact only for the listed members.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface {
    /// <summary>
    /// Every member is static and keeps no fields, so the same input always gives the same output.
    /// Being internal, it can be reached only from code in the same assembly.
    /// </summary>
    internal static class EnumMapper {
        /// <summary>
        /// Reads a slicer's sort order. Each of the three spreadsheet members has exactly one
        /// reporting counterpart, and SlicerSortToXlSlicerSort maps them back. For example,
        /// xlSlicerSortDescending becomes SlicerSortDescending and returns to
        /// xlSlicerSortDescending unchanged.
        /// </summary>
        public static SlicerSort XlSlicerSortToSlicerSort(XlSlicerSort type) {
            switch (type) {
                case XlSlicerSort.xlSlicerSortAscending:
                    return SlicerSort.SlicerSortAscending;
                case XlSlicerSort.xlSlicerSortDataSourceOrder:
                    return SlicerSort.SlicerSortDataSourceOrder;
                case XlSlicerSort.xlSlicerSortDescending:
                    return SlicerSort.SlicerSortDescending;
                // A C# enum variable can hold any integer through a cast, so a value outside the
                // three named members lands here. It is rejected rather than given a guessed
                // order.
                default:
                    // The exception names the parameter "type", which matches this method's
                    // argument, so the message points the caller at the bad input.
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Reads a slicer's cross-filter setting: items with data shown at the top, items without
        /// data shown, or no cross filtering. SlicerCrossFilterTypeToXlSlicerCrossFilterType
        /// converts the same three members back one to one.
        /// </summary>
        public static SlicerCrossFilterType XlSlicerCrossFilterTypeToSlicerCrossFilterType(
            XlSlicerCrossFilterType type) {
            switch (type) {
                case XlSlicerCrossFilterType.xlSlicerCrossFilterShowItemsWithDataAtTop:
                    return
                        SlicerCrossFilterType.SlicerCrossFilterShowItemsWithDataAtTop;
                case XlSlicerCrossFilterType.xlSlicerCrossFilterShowItemsWithNoData:
                    return SlicerCrossFilterType.SlicerCrossFilterShowItemsWithNoData;
                case XlSlicerCrossFilterType.xlSlicerNoCrossFilter:
                    return SlicerCrossFilterType.SlicerNoCrossFilter;
                // An unlisted filter value throws, as the slicer sort mapping does, instead of
                // silently switching the slicer to another filtering mode.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Reads the extra calculation applied to a pivot data field. All fifteen listed members
        /// map one to one, and each pair differs only by the xl prefix. For example,
        /// xlPercentOfParentRow becomes PercentOfParentRow, and
        /// PivotFieldCalculationToXlPivotFieldCalculation turns it back into xlPercentOfParentRow.
        /// </summary>
        public static PivotFieldCalculation XlPivotFieldCalculationToPivotFieldCalculation(
            XlPivotFieldCalculation type) {
            switch (type) {
                case XlPivotFieldCalculation.xlNoAdditionalCalculation:
                    return PivotFieldCalculation.NoAdditionalCalculation;
                case XlPivotFieldCalculation.xlIndex:
                    return PivotFieldCalculation.Index;
                case XlPivotFieldCalculation.xlDifferenceFrom:
                    return PivotFieldCalculation.DifferenceFrom;
                case XlPivotFieldCalculation.xlRankAscending:
                    return PivotFieldCalculation.RankAscending;
                // Case labels must match the enumeration members exactly, spelling included.
                // The spreadsheet spells this member xlRankDecending; it becomes RankDescending,
                // and the reverse switch maps RankDescending back to it.
                case XlPivotFieldCalculation.xlRankDecending:
                    return PivotFieldCalculation.RankDescending;
                case XlPivotFieldCalculation.xlPercentOfParent:
                    return PivotFieldCalculation.PercentOfParent;
                case XlPivotFieldCalculation.xlPercentOfParentColumn:
                    return PivotFieldCalculation.PercentOfParentColumn;
                case XlPivotFieldCalculation.xlPercentOfParentRow:
                    return PivotFieldCalculation.PercentOfParentRow;
                case XlPivotFieldCalculation.xlRunningTotal:
                    return PivotFieldCalculation.RunningTotal;
                case XlPivotFieldCalculation.xlPercentOfTotal:
                    return PivotFieldCalculation.PercentOfTotal;
                case XlPivotFieldCalculation.xlPercentOfRow:
                    return PivotFieldCalculation.PercentOfRow;
                case XlPivotFieldCalculation.xlPercentOfColumn:
                    return PivotFieldCalculation.PercentOfColumn;
                case XlPivotFieldCalculation.xlPercentOf:
                    return PivotFieldCalculation.PercentOf;
                case XlPivotFieldCalculation.xlPercentDifferenceFrom:
                    return PivotFieldCalculation.PercentDifferenceFrom;
                case XlPivotFieldCalculation.xlPercentRunningTotal:
                    return PivotFieldCalculation.PercentOfRunningTotal;
                // Any value outside the fifteen cases throws ArgumentOutOfRangeException naming
                // "type", so an unknown calculation never reaches the reporting layer as a
                // different calculation.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Classifies a cell inside a pivot table, such as a value, an item label, a subtotal, a
        /// grand total, a field header, a page-field item or a blank cell. Each of the ten
        /// spreadsheet members maps to exactly one reporting member.
        /// </summary>
        public static PivotCellType XlPivotCellTypeToPivotCellType(XlPivotCellType type) {
            switch (type) {
                // A value cell becomes PivotCellType.PivotCellValue.
                case XlPivotCellType.xlPivotCellValue:
                    return PivotCellType.PivotCellValue;
                case XlPivotCellType.xlPivotCellPivotItem:
                    return PivotCellType.PivotCellPivotItem;
                case XlPivotCellType.xlPivotCellSubtotal:
                    return PivotCellType.PivotCellSubtotal;
                case XlPivotCellType.xlPivotCellGrandTotal:
                    return PivotCellType.PivotCellGrandTotal;
                case XlPivotCellType.xlPivotCellDataField:
                    return PivotCellType.PivotCellDataField;
                case XlPivotCellType.xlPivotCellPivotField:
                    return PivotCellType.PivotCellPivotField;
                case XlPivotCellType.xlPivotCellPageFieldItem:
                    return PivotCellType.PivotCellPageFieldItem;
                case XlPivotCellType.xlPivotCellCustomSubtotal:
                    return PivotCellType.PivotCellCustomSubtotal;
                case XlPivotCellType.xlPivotCellDataPivotField:
                    return PivotCellType.PivotCellDataPivotField;
                case XlPivotCellType.xlPivotCellBlankCell:
                    return PivotCellType.PivotCellBlankCell;
                // An unlisted cell type throws instead of being treated as blank, so callers that
                // walk pivot cells stop on input they cannot classify.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Distinguishes a calculated member from a calculated set. There are only two cases, and
        /// any other value throws.
        /// </summary>
        public static CalculatedMemberType XlCalculatedMemberTypeToCalculatedMemberType(
            XlCalculatedMemberType type) {
            switch (type) {
                case XlCalculatedMemberType.xlCalculatedMember:
                    return CalculatedMemberType.CalculatedMember;
                case XlCalculatedMemberType.xlCalculatedSet:
                    return CalculatedMemberType.CalculatedSet;
                // An unlisted value is rejected with the parameter name "type", the same way as in
                // the other throwing mappings above.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Reads the kind of value behind a conditional-format threshold: none, a fixed number, the
        /// lowest or highest value, a percent, a formula or a percentile.
        /// ConditionValueTypesToXlConditionValueTypes maps the same seven members back.
        /// </summary>
        public static ConditionValueTypes XlConditionValueTypesToConditionValueTypes(
            XlConditionValueTypes types) {
            switch (types) {
                case XlConditionValueTypes.xlConditionValueNone:
                    return ConditionValueTypes.None;
                case XlConditionValueTypes.xlConditionValueNumber:
                    return ConditionValueTypes.Number;
                case XlConditionValueTypes.xlConditionValueLowestValue:
                    return ConditionValueTypes.LowestValue;
                case XlConditionValueTypes.xlConditionValueHighestValue:
                    return ConditionValueTypes.HighestValue;
                case XlConditionValueTypes.xlConditionValuePercent:
                    return ConditionValueTypes.Percent;
                case XlConditionValueTypes.xlConditionValueFormula:
                    return ConditionValueTypes.Formula;
                case XlConditionValueTypes.xlConditionValuePercentile:
                    return ConditionValueTypes.Percentile;
                // The parameter here is named "types", and the exception passes that exact name,
                // so the message matches the argument.
                default:
                    throw new ArgumentOutOfRangeException("types");
            }
        }

        /// <summary>
        /// Reads the comparison operator of a format condition. Each of the eight spreadsheet
        /// operators maps to a reporting member with the same meaning, prefixed
        /// FormatConditionOperator. FormatConditionOperatorToXlFormatConditionOperator reverses
        /// this member by member.
        /// </summary>
        public static FormatConditionOperator XlFormatConditionOperatorToFormatConditionOperator
            (XlFormatConditionOperator conditionOperator) {
            switch (conditionOperator) {
                case XlFormatConditionOperator.xlBetween:
                    return FormatConditionOperator.Between;
                case XlFormatConditionOperator.xlNotBetween:
                    return FormatConditionOperator.NotBetween;
                case XlFormatConditionOperator.xlEqual:
                    return FormatConditionOperator.Equal;
                case XlFormatConditionOperator.xlNotEqual:
                    return FormatConditionOperator.NotEqual;
                case XlFormatConditionOperator.xlGreater:
                    return FormatConditionOperator.Greater;
                case XlFormatConditionOperator.xlLess:
                    return FormatConditionOperator.Less;
                case XlFormatConditionOperator.xlGreaterEqual:
                    return FormatConditionOperator.GreaterEqual;
                case XlFormatConditionOperator.xlLessEqual:
                    return FormatConditionOperator.LessEqual;
                // An unlisted operator throws with the name "conditionOperator" rather than
                // defaulting to a comparison that would change which cells are formatted.
                default:
                    throw new ArgumentOutOfRangeException("conditionOperator");
            }
        }

        /// <summary>
        /// Reads where a list object's data comes from: XML, a cell range, a query or an external
        /// source. The four members map one to one, and
        /// ListObjectSourceTypeToXlListObjectSourceType reverses them.
        /// </summary>
        public static ListObjectSourceType XlListObjectSourceTypeToListObjectSourceType(XlListObjectSourceType type) {
            switch (type) {
                case XlListObjectSourceType.xlSrcXml:
                    return ListObjectSourceType.Xml;
                case XlListObjectSourceType.xlSrcRange:
                    return ListObjectSourceType.Range;
                case XlListObjectSourceType.xlSrcQuery:
                    return ListObjectSourceType.Query;
                case XlListObjectSourceType.xlSrcExternal:
                    return ListObjectSourceType.External;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }


        /// <summary>
        /// Maps the three-state setting Guess, No or Yes by name. YesNoGuessToXlYesNoGuess provides
        /// the opposite direction with the same three pairs.
        /// </summary>
        public static YesNoGuess XlYesNoGuessToYesNoGuess(XlYesNoGuess yesNoGuess) {
            switch (yesNoGuess) {
                case XlYesNoGuess.xlGuess:
                    return YesNoGuess.Guess;
                case XlYesNoGuess.xlNo:
                    return YesNoGuess.No;
                case XlYesNoGuess.xlYes:
                    return YesNoGuess.Yes;
                // Unlike the fallbacks further down, this mapping throws for an unknown value,
                // using the parameter name "yesNoGuess".
                default:
                    throw new ArgumentOutOfRangeException("yesNoGuess");
            }
        }

        /// <summary>
        /// Reads a command type (cube, SQL, default or table). From here on, several mappings no
        /// longer throw and instead return a fixed member for unknown input.
        /// </summary>
        public static CmdType XlCmdTypeToCmdType(XlCmdType cmdType) {
            switch (cmdType) {
                case XlCmdType.xlCmdCube:
                    return CmdType.CmdCube;
                case XlCmdType.xlCmdSql:
                    return CmdType.CmdSql;
                case XlCmdType.xlCmdDefault:
                    return CmdType.CmdDefault;
                case XlCmdType.xlCmdTable:
                    return CmdType.CmdTable;
                // Any unlisted command type returns CmdType.CmdDefault, the same result as the
                // explicit xlCmdDefault case. After conversion, a caller cannot tell an unknown
                // value from a real default.
                default:
                    return CmdType.CmdDefault;
            }
        }

        /// <summary>
        /// Reads a sheet's visibility: visible, hidden or very hidden.
        /// SheetVisibilityToXlSheetVisibility maps the same three members back.
        /// </summary>
        public static SheetVisibility XlSheetVisibilityToSheetVisibility(XlSheetVisibility visibility) {
            switch (visibility) {
                case XlSheetVisibility.xlSheetVisible:
                    return SheetVisibility.SheetVisible;
                case XlSheetVisibility.xlSheetHidden:
                    return SheetVisibility.SheetHidden;
                case XlSheetVisibility.xlSheetVeryHidden:
                    return SheetVisibility.SheetVeryHidden;
                // An unlisted visibility is reported as Visible rather than throwing. For example,
                // an integer cast to XlSheetVisibility that matches none of the three cases comes
                // out as Visible.
                default:
                    return SheetVisibility.SheetVisible;
            }
        }

        /// <summary>
        /// Reads the pivot table version from the fixed set 10, 11, 12, 2000 and current. Each
        /// named version maps to the reporting member with the same suffix.
        /// </summary>
        public static PivotTableVersionList XlVersionListToVersionList(XlPivotTableVersionList version) {
            switch (version) {
                case XlPivotTableVersionList.xlPivotTableVersion10:
                    return PivotTableVersionList.PivotTableVersion10;
                case XlPivotTableVersionList.xlPivotTableVersion11:
                    return PivotTableVersionList.PivotTableVersion11;
                case XlPivotTableVersionList.xlPivotTableVersion12:
                    return PivotTableVersionList.PivotTableVersion12;
                case XlPivotTableVersionList.xlPivotTableVersion2000:
                    return PivotTableVersionList.PivotTableVersion2000;
                case XlPivotTableVersionList.xlPivotTableVersionCurrent:
                    return PivotTableVersionList.PivotTableVersionCurrent;
                // Any unlisted version becomes PivotTableVersionCurrent. A version outside these
                // five therefore reads as current, and VersionListToXlVersionList would later
                // write it back as xlPivotTableVersionCurrent, not as the original value.
                default:
                    return PivotTableVersionList.PivotTableVersionCurrent;
            }
        }

        /// <summary>
        /// Reads where a pivot field is placed: row, page, hidden, data or column. The case order
        /// differs from the reverse method, but each label is a distinct constant, so the order has
        /// no effect on the result.
        /// </summary>
        public static PivotFieldOrientation XlPivotFieldOrientationToPivotFieldOrientation(
            XlPivotFieldOrientation orientation) {
            switch (orientation) {
                case XlPivotFieldOrientation.xlRowField:
                    return PivotFieldOrientation.RowField;
                case XlPivotFieldOrientation.xlPageField:
                    return PivotFieldOrientation.PageField;
                case XlPivotFieldOrientation.xlHidden:
                    return PivotFieldOrientation.Hidden;
                case XlPivotFieldOrientation.xlDataField:
                    return PivotFieldOrientation.DataField;
                case XlPivotFieldOrientation.xlColumnField:
                    return PivotFieldOrientation.ColumnField;
                // An unlisted orientation is reported as Hidden, the same result as xlHidden, so
                // it cannot be told apart from a field that really is hidden.
                default:
                    return PivotFieldOrientation.Hidden;
            }
        }

        /// <summary>
        /// Reads whether a cube field is a set, a measure or a hierarchy.
        /// CubeFieldTypeToXlCubeFieldType maps them back with the same fallback.
        /// </summary>
        public static CubeFieldType XlCubeFieldTypeToCubeFieldType(XlCubeFieldType type) {
            switch (type) {
                case XlCubeFieldType.xlSet:
                    return CubeFieldType.Set;
                case XlCubeFieldType.xlMeasure:
                    return CubeFieldType.Measure;
                case XlCubeFieldType.xlHierarchy:
                    return CubeFieldType.Hierarchy;
                // An unlisted cube field type becomes Hierarchy. In both directions the fallback
                // is the hierarchy member, so an unknown value turns into a hierarchy after a
                // round trip.
                default:
                    return CubeFieldType.Hierarchy;
            }
        }

        /// <summary>
        /// Reads a cube field's subtype: set, measure, the five KPI parts (weight, value, trend,
        /// status, goal), hierarchy, calculated measure or attribute. The ten members map one to
        /// one.
        /// </summary>
        public static CubeFieldSubtype XlCubeFieldSubTypeToCubeFieldSubType(XlCubeFieldSubType type) {
            switch (type) {
                case XlCubeFieldSubType.xlCubeSet:
                    return CubeFieldSubtype.CubeSet;
                case XlCubeFieldSubType.xlCubeMeasure:
                    return CubeFieldSubtype.CubeMeasure;
                case XlCubeFieldSubType.xlCubeKPIWeight:
                    return CubeFieldSubtype.CubeKpiWeight;
                case XlCubeFieldSubType.xlCubeKPIValue:
                    return CubeFieldSubtype.CubeKpiValue;
                case XlCubeFieldSubType.xlCubeKPITrend:
                    return CubeFieldSubtype.CubeKpiTrend;
                case XlCubeFieldSubType.xlCubeKPIStatus:
                    return CubeFieldSubtype.CubeKpiStatus;
                case XlCubeFieldSubType.xlCubeKPIGoal:
                    return CubeFieldSubtype.CubeKpiGoal;
                case XlCubeFieldSubType.xlCubeHierarchy:
                    return CubeFieldSubtype.CubeHierarchy;
                case XlCubeFieldSubType.xlCubeCalculatedMeasure:
                    return CubeFieldSubtype.CubeCalculatedMeasure;
                case XlCubeFieldSubType.xlCubeAttribute:
                    return CubeFieldSubtype.CubeAttribute;
                // Any unlisted subtype becomes Attribute, the same result as xlCubeAttribute,
                // rather than throwing.
                default:
                    return CubeFieldSubtype.CubeAttribute;
            }
        }

        /// <summary>
        /// Reads what a pivot table is built from: consolidation, database, external data, another
        /// pivot table or a scenario. xlPivotTable becomes PivotTable, the only pair here whose names
        /// differ beyond the prefix.
        /// </summary>
        public static PivotTableSourceType XlSourceTypeToSourceType(XlPivotTableSourceType type) {
            switch (type) {
                case XlPivotTableSourceType.xlConsolidation:
                    return PivotTableSourceType.Consolidation;
                case XlPivotTableSourceType.xlDatabase:
                    return PivotTableSourceType.Database;
                case XlPivotTableSourceType.xlExternal:
                    return PivotTableSourceType.External;
                case XlPivotTableSourceType.xlPivotTable:
                    return PivotTableSourceType.PivotTable;
                case XlPivotTableSourceType.xlScenario:
                    return PivotTableSourceType.Scenario;
                // An unlisted source type is reported as External. SourceTypeToXlSourceType uses
                // the same fallback, so an unknown source reads and writes back as external.
                default:
                    return PivotTableSourceType.External;
            }
        }

        /// <summary>
        /// Converts a reporting sort order back into the slicer's sort setting. It is the exact
        /// inverse of XlSlicerSortToSlicerSort for the three listed members.
        /// </summary>
        public static XlSlicerSort SlicerSortToXlSlicerSort(SlicerSort type) {
            switch (type) {
                case SlicerSort.SlicerSortAscending:
                    return XlSlicerSort.xlSlicerSortAscending;
                case SlicerSort.SlicerSortDataSourceOrder:
                    return XlSlicerSort.xlSlicerSortDataSourceOrder;
                case SlicerSort.SlicerSortDescending:
                    return XlSlicerSort.xlSlicerSortDescending;
                // An unlisted reporting value throws ArgumentOutOfRangeException naming "type"
                // instead of picking a sort order.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Converts the reporting cross-filter choice back into the spreadsheet setting. It is the
        /// exact inverse of XlSlicerCrossFilterTypeToSlicerCrossFilterType for the three members.
        /// </summary>
        public static XlSlicerCrossFilterType SlicerCrossFilterTypeToXlSlicerCrossFilterType(
            SlicerCrossFilterType type) {
            switch (type) {
                case SlicerCrossFilterType.SlicerCrossFilterShowItemsWithDataAtTop:
                    return
                        XlSlicerCrossFilterType.xlSlicerCrossFilterShowItemsWithDataAtTop;
                case SlicerCrossFilterType.SlicerCrossFilterShowItemsWithNoData:
                    return XlSlicerCrossFilterType.xlSlicerCrossFilterShowItemsWithNoData;
                case SlicerCrossFilterType.SlicerNoCrossFilter:
                    return XlSlicerCrossFilterType.xlSlicerNoCrossFilter;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Converts a reporting calculation into the spreadsheet's pivot field calculation. The
        /// cases are listed in a different order from the forward method, but each of the fifteen
        /// pairs matches it. For example, PercentRunningTotal becomes xlPercentRunningTotal.
        /// </summary>
        public static XlPivotFieldCalculation PivotFieldCalculationToXlPivotFieldCalculation(
            PivotFieldCalculation type) {
            switch (type) {
                case PivotFieldCalculation.RunningTotal:
                    return XlPivotFieldCalculation.xlRunningTotal;
                case PivotFieldCalculation.PercentOfTotal:
                    return XlPivotFieldCalculation.xlPercentOfTotal;
                case PivotFieldCalculation.PercentOfRow:
                    return XlPivotFieldCalculation.xlPercentOfRow;
                case PivotFieldCalculation.PercentOfColumn:
                    return XlPivotFieldCalculation.xlPercentOfColumn;
                case PivotFieldCalculation.PercentOf:
                    return XlPivotFieldCalculation.xlPercentOf;
                case PivotFieldCalculation.PercentDifferenceFrom:
                    return XlPivotFieldCalculation.xlPercentDifferenceFrom;
                case PivotFieldCalculation.NoAdditionalCalculation:
                    return XlPivotFieldCalculation.xlNoAdditionalCalculation;
                case PivotFieldCalculation.Index:
                    return XlPivotFieldCalculation.xlIndex;
                case PivotFieldCalculation.DifferenceFrom:
                    return XlPivotFieldCalculation.xlDifferenceFrom;
                case PivotFieldCalculation.RankAscending:
                    return XlPivotFieldCalculation.xlRankAscending;
                case PivotFieldCalculation.RankDescending:
                    return XlPivotFieldCalculation.xlRankDecending;
                case PivotFieldCalculation.PercentOfParent:
                    return XlPivotFieldCalculation.xlPercentOfParent;
                case PivotFieldCalculation.PercentOfParentColumn:
                    return XlPivotFieldCalculation.xlPercentOfParentColumn;
                case PivotFieldCalculation.PercentOfParentRow:
                    return XlPivotFieldCalculation.xlPercentOfParentRow;
                case PivotFieldCalculation.PercentOfRunningTotal:
                    return XlPivotFieldCalculation.xlPercentRunningTotal;
                // An unlisted calculation throws rather than falling back to
                // xlNoAdditionalCalculation, so a data field is never silently stripped of its
                // calculation.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Picks which of the application's language settings is meant: install, user interface,
        /// help, executable mode or previous user interface. It returns the matching Office Core
        /// MsoAppLanguageID member.
        /// </summary>
        public static Microsoft.Office.Core.MsoAppLanguageID AppLanguageIdToMsoAppLanguageId(AppLanguageId id) {
            switch (id) {
                case AppLanguageId.Install:
                    return Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDInstall;
                case AppLanguageId.UI:
                    return Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI;
                case AppLanguageId.Help:
                    return Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDHelp;
                case AppLanguageId.ExeMode:
                    return Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDExeMode;
                case AppLanguageId.Previous:
                    return Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUIPrevious;
                // An unlisted setting throws with the parameter name "id".
                default:
                    throw new ArgumentOutOfRangeException("id");
            }
        }

        /// <summary>
        /// Converts the access mode passed when saving a workbook under a new name: exclusive, no
        /// change or shared. Each of the three members has one spreadsheet counterpart.
        /// </summary>
        public static XlSaveAsAccessMode SaveAsAccessModeToXlSaveAsAccessMode(SaveAsAccessMode mode) {
            switch (mode) {
                case SaveAsAccessMode.Exclusive:
                    return XlSaveAsAccessMode.xlExclusive;
                case SaveAsAccessMode.NoChange:
                    return XlSaveAsAccessMode.xlNoChange;
                case SaveAsAccessMode.Shared:
                    return XlSaveAsAccessMode.xlShared;
                // An unlisted access mode throws rather than defaulting to xlNoChange, so a save
                // is never attempted with a mode the caller did not choose.
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        /// <summary>
        /// Converts a reporting threshold value type back to the spreadsheet's. It covers the same
        /// seven members as XlConditionValueTypesToConditionValueTypes and throws for anything
        /// else.
        /// </summary>
        public static XlConditionValueTypes ConditionValueTypesToXlConditionValueTypes(
            ConditionValueTypes types) {
            switch (types) {
                case ConditionValueTypes.None:
                    return XlConditionValueTypes.xlConditionValueNone;
                case ConditionValueTypes.Number:
                    return XlConditionValueTypes.xlConditionValueNumber;
                case ConditionValueTypes.LowestValue:
                    return XlConditionValueTypes.xlConditionValueLowestValue;
                case ConditionValueTypes.HighestValue:
                    return XlConditionValueTypes.xlConditionValueHighestValue;
                case ConditionValueTypes.Percent:
                    return XlConditionValueTypes.xlConditionValuePercent;
                case ConditionValueTypes.Formula:
                    return XlConditionValueTypes.xlConditionValueFormula;
                case ConditionValueTypes.Percentile:
                    return XlConditionValueTypes.xlConditionValuePercentile;
                default:
                    throw new ArgumentOutOfRangeException("types");
            }
        }

        /// <summary>
        /// Converts a reporting comparison operator into the spreadsheet's format condition
        /// operator. The eight pairs are the exact inverse of
        /// XlFormatConditionOperatorToFormatConditionOperator. For example,
        /// FormatConditionOperatorNotBetween becomes xlNotBetween.
        /// </summary>
        public static XlFormatConditionOperator FormatConditionOperatorToXlFormatConditionOperator
            (FormatConditionOperator conditionOperator) {
            switch (conditionOperator) {
                case FormatConditionOperator.Between
                    :
                    return XlFormatConditionOperator.xlBetween;
                case FormatConditionOperator.NotBetween
                    :
                    return XlFormatConditionOperator.xlNotBetween;
                case FormatConditionOperator.Equal:
                    return XlFormatConditionOperator.xlEqual;
                case FormatConditionOperator.NotEqual
                    :
                    return XlFormatConditionOperator.xlNotEqual;
                case FormatConditionOperator.Greater
                    :
                    return XlFormatConditionOperator.xlGreater;
                case FormatConditionOperator.Less:
                    return XlFormatConditionOperator.xlLess;
                case FormatConditionOperator.GreaterEqual
                    :
                    return XlFormatConditionOperator.xlGreaterEqual;
                case FormatConditionOperator.LessEqual
                    :
                    return XlFormatConditionOperator.xlLessEqual;
                // As in the forward mapping, an unlisted operator throws with the name
                // "conditionOperator".
                default:
                    throw new ArgumentOutOfRangeException("conditionOperator");
            }
        }

        /// <summary>
        /// Converts a reporting icon set into the spreadsheet's icon set for conditional
        /// formatting. The sixteen members map by name. The reporting members start with an
        /// underscore because a C# identifier cannot begin with a digit, so _3Arrows pairs with
        /// xl3Arrows.
        /// </summary>
        public static XlIconSet IconSetImagesToXlIconSet(IconSetImages image) {
            switch (image) {
                case IconSetImages.Icon3Arrows:
                    return XlIconSet.xl3Arrows;
                case IconSetImages.Icon3ArrowsGray:
                    return XlIconSet.xl3ArrowsGray;
                case IconSetImages.Icon3Flags:
                    return XlIconSet.xl3Flags;
                case IconSetImages.Icon3Signs:
                    return XlIconSet.xl3Signs;
                case IconSetImages.Icon3Symbols:
                    return XlIconSet.xl3Symbols;
                case IconSetImages.Icon3TrafficLights1:
                    return XlIconSet.xl3TrafficLights1;
                case IconSetImages.Icon3TrafficLights2:
                    return XlIconSet.xl3TrafficLights2;
                case IconSetImages.Icon4Arrows:
                    return XlIconSet.xl4Arrows;
                case IconSetImages.Icon4ArrowsGray:
                    return XlIconSet.xl4ArrowsGray;
                case IconSetImages.Icon4Crv:
                    return XlIconSet.xl4CRV;
                case IconSetImages.Icon4RedToBlack:
                    return XlIconSet.xl4RedToBlack;
                case IconSetImages.Icon4TrafficLights:
                    return XlIconSet.xl4TrafficLights;
                case IconSetImages.Icon5Arrows:
                    return XlIconSet.xl5Arrows;
                case IconSetImages.Icon5ArrowsGray:
                    return XlIconSet.xl5ArrowsGray;
                case IconSetImages.Icon5Crv:
                    return XlIconSet.xl5CRV;
                case IconSetImages.Icon5Quarters:
                    return XlIconSet.xl5Quarters;
                // An unlisted icon set throws with the parameter name "image" instead of drawing a
                // different set of icons.
                default:
                    throw new ArgumentOutOfRangeException("image");
            }
        }

        /// <summary>
        /// Converts a reporting list source back to the spreadsheet's source type, one to one for
        /// the four members.
        /// </summary>
        public static XlListObjectSourceType ListObjectSourceTypeToXlListObjectSourceType
            (ListObjectSourceType type) {
            switch (type) {
                case ListObjectSourceType.Xml:
                    return XlListObjectSourceType.xlSrcXml;
                case ListObjectSourceType.Range:
                    return XlListObjectSourceType.xlSrcRange;
                case ListObjectSourceType.Query:
                    return XlListObjectSourceType.xlSrcQuery;
                case ListObjectSourceType.External:
                    return XlListObjectSourceType.xlSrcExternal;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Converts the reporting Guess, No or Yes choice back to the spreadsheet's. It is the
        /// inverse of XlYesNoGuessToYesNoGuess and throws for anything else.
        /// </summary>
        public static XlYesNoGuess YesNoGuessToXlYesNoGuess(YesNoGuess yesNoGuess) {
            switch (yesNoGuess) {
                case YesNoGuess.Guess:
                    return XlYesNoGuess.xlGuess;
                case YesNoGuess.No:
                    return XlYesNoGuess.xlNo;
                case YesNoGuess.Yes:
                    return XlYesNoGuess.xlYes;
                default:
                    throw new ArgumentOutOfRangeException("yesNoGuess");
            }
        }

        /// <summary>
        /// Converts a reporting cube field type back into the spreadsheet's. An unlisted value
        /// gives xlHierarchy, so the original value cannot be recovered from the result.
        /// </summary>
        public static XlCubeFieldType CubeFieldTypeToXlCubeFieldType(CubeFieldType type) {
            switch (type) {
                case CubeFieldType.Set:
                    return XlCubeFieldType.xlSet;
                case CubeFieldType.Measure:
                    return XlCubeFieldType.xlMeasure;
                case CubeFieldType.Hierarchy:
                    return XlCubeFieldType.xlHierarchy;
                default:
                    return XlCubeFieldType.xlHierarchy;
            }
        }

        /// <summary>
        /// Converts a reporting cube field subtype back into the spreadsheet's, one to one for the
        /// ten members.
        /// </summary>
        public static XlCubeFieldSubType CubeFieldSubTypeToXlCubeFieldSubType(CubeFieldSubtype type) {
            switch (type) {
                case CubeFieldSubtype.CubeSet:
                    return XlCubeFieldSubType.xlCubeSet;
                case CubeFieldSubtype.CubeMeasure:
                    return XlCubeFieldSubType.xlCubeMeasure;
                case CubeFieldSubtype.CubeKpiWeight:
                    return XlCubeFieldSubType.xlCubeKPIWeight;
                case CubeFieldSubtype.CubeKpiValue:
                    return XlCubeFieldSubType.xlCubeKPIValue;
                case CubeFieldSubtype.CubeKpiTrend:
                    return XlCubeFieldSubType.xlCubeKPITrend;
                case CubeFieldSubtype.CubeKpiStatus:
                    return XlCubeFieldSubType.xlCubeKPIStatus;
                case CubeFieldSubtype.CubeKpiGoal:
                    return XlCubeFieldSubType.xlCubeKPIGoal;
                case CubeFieldSubtype.CubeHierarchy:
                    return XlCubeFieldSubType.xlCubeHierarchy;
                case CubeFieldSubtype.CubeCalculatedMeasure:
                    return XlCubeFieldSubType.xlCubeCalculatedMeasure;
                case CubeFieldSubtype.CubeAttribute:
                    return XlCubeFieldSubType.xlCubeAttribute;
                // Any unlisted subtype becomes xlCubeAttribute, the same fallback used in the
                // forward direction.
                default:
                    return XlCubeFieldSubType.xlCubeAttribute;
            }
        }

        /// <summary>
        /// Converts a reporting field placement into the spreadsheet's pivot field orientation.
        /// </summary>
        public static XlPivotFieldOrientation PivotFieldOrientationToXlPivotFieldOrientation(
            PivotFieldOrientation orientation) {
            switch (orientation) {
                case PivotFieldOrientation.RowField:
                    return XlPivotFieldOrientation.xlRowField;
                case PivotFieldOrientation.PageField:
                    return XlPivotFieldOrientation.xlPageField;
                case PivotFieldOrientation.Hidden:
                    return XlPivotFieldOrientation.xlHidden;
                case PivotFieldOrientation.DataField:
                    return XlPivotFieldOrientation.xlDataField;
                case PivotFieldOrientation.ColumnField:
                    return XlPivotFieldOrientation.xlColumnField;
                // An unlisted orientation becomes xlHidden rather than an error, so a caller
                // passing an unknown placement gets the hidden orientation.
                default:
                    return XlPivotFieldOrientation.xlHidden;
            }
        }

        /// <summary>
        /// Converts a reporting command type back into the spreadsheet's. It is the inverse of
        /// XlCmdTypeToCmdType for cube, SQL, default and table.
        /// </summary>
        public static XlCmdType CmdTypeToXlCmdType(CmdType cmdType) {
            switch (cmdType) {
                case CmdType.CmdCube:
                    return XlCmdType.xlCmdCube;
                case CmdType.CmdSql:
                    return XlCmdType.xlCmdSql;
                case CmdType.CmdDefault:
                    return XlCmdType.xlCmdDefault;
                case CmdType.CmdTable:
                    return XlCmdType.xlCmdTable;
                // An unlisted command type gives xlCmdDefault, the same as CmdType.CmdDefault, so
                // both paths produce the same command type.
                default:
                    return XlCmdType.xlCmdDefault;
            }
        }

        /// <summary>
        /// Converts a reporting pivot source into the spreadsheet's. The cases run in the reverse
        /// order of XlSourceTypeToSourceType, but every pair matches it. For example, Pivot becomes
        /// xlPivotTable.
        /// </summary>
        public static XlPivotTableSourceType SourceTypeToXlSourceType(PivotTableSourceType type) {
            switch (type) {
                case PivotTableSourceType.Scenario:
                    return XlPivotTableSourceType.xlScenario;
                case PivotTableSourceType.PivotTable:
                    return XlPivotTableSourceType.xlPivotTable;
                case PivotTableSourceType.External:
                    return XlPivotTableSourceType.xlExternal;
                case PivotTableSourceType.Database:
                    return XlPivotTableSourceType.xlDatabase;
                case PivotTableSourceType.Consolidation:
                    return XlPivotTableSourceType.xlConsolidation;
                // Any unlisted source becomes xlExternal, matching the forward fallback to
                // External.
                default:
                    return XlPivotTableSourceType.xlExternal;
            }
        }

        /// <summary>
        /// Converts a reporting pivot version back into the spreadsheet's. An unlisted version
        /// becomes xlPivotTableVersionCurrent, just as the forward method falls back to
        /// PivotTableVersionCurrent.
        /// </summary>
        public static XlPivotTableVersionList VersionListToXlVersionList(PivotTableVersionList version) {
            switch (version) {
                case PivotTableVersionList.PivotTableVersion10:
                    return XlPivotTableVersionList.xlPivotTableVersion10;
                case PivotTableVersionList.PivotTableVersion11:
                    return XlPivotTableVersionList.xlPivotTableVersion11;
                case PivotTableVersionList.PivotTableVersion12:
                    return XlPivotTableVersionList.xlPivotTableVersion12;
                case PivotTableVersionList.PivotTableVersion2000:
                    return XlPivotTableVersionList.xlPivotTableVersion2000;
                case PivotTableVersionList.PivotTableVersionCurrent:
                    return XlPivotTableVersionList.xlPivotTableVersionCurrent;
                default:
                    return XlPivotTableVersionList.xlPivotTableVersionCurrent;
            }
        }

        /// <summary>
        /// Converts the kind of command bar control to add. Menu becomes msoControlPopup, a pop-up
        /// control, and Button becomes msoControlButton.
        /// </summary>
        public static Microsoft.Office.Core.MsoControlType ControlTypeToMsoControlType(ControlType type) {
            switch (type) {
                case ControlType.Popup:
                    return Microsoft.Office.Core.MsoControlType.msoControlPopup;
                case ControlType.Button:
                    return Microsoft.Office.Core.MsoControlType.msoControlButton;
                // Any other control type throws NotSupportedException without a parameter name,
                // unlike the ArgumentOutOfRangeException used by the other throwing methods.
                // Callers that catch one kind will not catch this one.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Converts the reporting cell reference style into the spreadsheet's A1 or R1C1 style.
        /// </summary>
        public static XlReferenceStyle ReferenceStyleToXlReferenceStyle(ReferenceStyle referenceStyle) {
            switch (referenceStyle) {
                case ReferenceStyle.XlA1:
                    return XlReferenceStyle.xlA1;
                case ReferenceStyle.XlR1C1:
                    return XlReferenceStyle.xlR1C1;
                // An unlisted style gives xlA1, so A1 notation is the result unless R1C1 is asked
                // for explicitly.
                default:
                    return XlReferenceStyle.xlA1;
            }
        }

        /// <summary>
        /// Converts a reporting sheet visibility into the spreadsheet's. It is the inverse of
        /// XlSheetVisibilityToSheetVisibility, with an unlisted value falling back to
        /// xlSheetVisible.
        /// </summary>
        public static XlSheetVisibility SheetVisibilityToXlSheetVisibility(SheetVisibility visibility) {
            switch (visibility) {
                case SheetVisibility.SheetVisible:
                    return XlSheetVisibility.xlSheetVisible;
                case SheetVisibility.SheetHidden:
                    return XlSheetVisibility.xlSheetHidden;
                case SheetVisibility.SheetVeryHidden:
                    return XlSheetVisibility.xlSheetVeryHidden;
                default:
                    return XlSheetVisibility.xlSheetVisible;
            }
        }

        /// <summary>
        /// Picks the kind of sheet to create. WorkSheet maps to xlWorksheet, Chart to xlChart,
        /// ExcelMacro to xlExcel4MacroSheet, and International to xlExcel4IntlMacroSheet.
        /// </summary>
        public static XlSheetType SheetTypeToXlSheetType(SheetType sheetType) {
            switch (sheetType) {
                case SheetType.Worksheet:
                    return XlSheetType.xlWorksheet;
                case SheetType.Excel4Macrosheet:
                    return XlSheetType.xlExcel4MacroSheet;
                case SheetType.Chart:
                    return XlSheetType.xlChart;
                case SheetType.Excel4IntlMacrosheet:
                    return XlSheetType.xlExcel4IntlMacroSheet;
                // Every other value, including any SheetType member not among these four, becomes
                // xlDialogSheet rather than a worksheet. For example, an integer cast to SheetType
                // that matches no case produces a dialog sheet.
                default:
                    return XlSheetType.xlDialogSheet;
            }
        }
    }
}
