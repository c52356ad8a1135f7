/*
 * Holds a connection reference attached to a comment. When displayed, it shows the details of each
 * active-workbook connection whose name matches the attachment's DisplayName.
 */
using System;
using Ixvatro.Vivid;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class ConnectionReferenceAttachment : Attachment
    {
        public string Description { get; set; }
        public string ConnectionString { get; set; }
        public string CommandText { get; set; }
        public string ICmdType { get; set; }

        public override void Display()
        {
            // Every connection whose name is exactly equal (case-sensitive) opens its own modal
            // dialog in turn; if none match, nothing is shown.
            foreach (Ixvatro.ReportInterface.WorkbookConnection connection in VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook.Connections)
            {
                if (this.DisplayName.Equals(connection.Name))
                {
                    ConnectionStringWindow csw = new ConnectionStringWindow(connection.Name, connection.OleDBConnection.Connection.ToString());
                    csw.ShowDialog();
                }
            }
        }

    }
}
