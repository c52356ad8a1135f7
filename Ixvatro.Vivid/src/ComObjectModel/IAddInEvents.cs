/*
 * Dispatch-only COM event interface that reports a finished drillthrough by workbook and worksheet
 * name.
 */
namespace Ixvatro.Vivid.ComObjectModel
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void DrillthroughCompleteEventHandler(string workbookName, string worksheetName);

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAddInEvents
    {
        /// <summary>
        /// Late-bound COM clients bind to this fixed dispatch ID.
        /// </summary>
        [DispId(1)]
        void DrillthroughCompleteEvent(string workbookName, string worksheetName);
    }
}
