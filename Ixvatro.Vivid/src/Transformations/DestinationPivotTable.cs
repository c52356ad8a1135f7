/*
 * Describes where a transformation that does not work in place puts its result: a new worksheet
 * of the workbook (named as given, or as the workbook names it) with a new pivot table on the
 * source table's connection at the given cell (A1 when none is given). CreatePivotTableAndManager
 * builds both and hands back the manager of the new table, on which the transformation then runs.
 */
namespace Ixvatro.Vivid.Transformations
{
    using Ixvatro.ReportInterface;

    public class DestinationPivotTable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationPivotTable"/> class.
        /// </summary>
        /// <param name="workbook">The workbook that gets the new sheet.</param>
        /// <param name="pivotTableName">The name of the new pivot table, or null for the default name.</param>
        /// <param name="sheetName">The name of the new sheet, or null for the workbook's default name.</param>
        /// <param name="cellCoordinate">The top left cell of the new pivot table, or null for A1.</param>
        public DestinationPivotTable(Workbook workbook, string pivotTableName, string sheetName, string cellCoordinate)
        {
            Workbook = workbook;
            PivotTableName = pivotTableName;
            SheetName = sheetName;
            CellCoordinate = cellCoordinate ?? "A1";
        }

        public Workbook Workbook { get; private set; }

        public string PivotTableName { get; private set; }

        public string SheetName { get; private set; }

        public string CellCoordinate { get; private set; }

        /// <summary>
        /// Adds the sheet, creates the pivot table on it from the source table's connection and
        /// returns the new table's manager, or null when the pivot table could not be created.
        /// </summary>
        /// <param name="sourcePivotTable">The manager of the pivot table being transformed.</param>
        public PivotTableManager CreatePivotTableAndManager(PivotTableManager sourcePivotTable)
        {
            Worksheet sheet = SheetName != null
                ? Workbook.Sheets.Add(SheetName)
                : Workbook.Sheets.Add(null, null, 1, SheetType.Worksheet) as Worksheet;

            PivotTable pivotTable = PivotTableManager.CreatePivotTable(sourcePivotTable, PivotTableName, sheet, CellCoordinate);
            if (pivotTable == null)
            {
                return null;
            }

            return VividGlobals.VividAddIn.ContextManager.GetPivotTableManager(pivotTable);
        }
    }
}
