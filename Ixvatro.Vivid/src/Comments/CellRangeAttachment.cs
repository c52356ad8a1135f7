/*
 * Lets a comment point at a range of cells by sheet name and address, and jumps to that range on
 * demand.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class CellRangeAttachment : Attachment
    {
        public string WorksheetName { get; set; }

        public string Address { get; set; }

        public override string DisplayName
        {
            get
            {
                // For sheet "Data" and address "B2:C5" this yields "Data!B2:C5".
                return WorksheetName + "!" + Address;
            }
        }

        public override void Display()
        {
            // Any failure to find the sheet or range, such as a renamed or deleted sheet, ends in
            // a message instead of an exception.
            try
            {
                Worksheet worksheet = Helper.GetWorksheet(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, WorksheetName);
                worksheet.Activate();
                Range range = worksheet.GetRange(Address);
                range.Select();
            }
            catch (Exception e)
            {
                string message = WorksheetName+" is no longer available for this range.";
                System.Windows.Forms.MessageBox.Show(message, "Can't open range attachment.");
            }
        }
    }

}
