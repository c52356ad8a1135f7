/*
 * Signature for handlers that receive a drillthrough table together with its pivot table manager.
 */
namespace Ixvatro.Vivid
{
    using System.Windows;

    internal delegate void DrillthroughSheetCompleteHandler(System.Data.DataTable table, PivotTableManager pivotTableManager);
}
