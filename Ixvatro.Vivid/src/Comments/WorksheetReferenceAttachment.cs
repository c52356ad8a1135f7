/*
 * A serializable comment attachment that reopens a worksheet: Display activates the stored sheet,
 * or, once the comment has been loaded from the workbook, the active workbook's sheet of that name,
 * and, if that throws, shows a message box naming the sheet as no longer available.
 */
using System;
using System.Windows;
using Ixvatro.ReportInterface;
using System.Windows.Forms;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class WorksheetReferenceAttachment : Attachment
    {
        /// <summary>
        /// Excluded from serialization, so after a round trip only WorksheetName remains and
        /// Display finds the sheet by that name in the active workbook.
        /// </summary>
        [NonSerialized]
        private Worksheet _worksheet;

        public Worksheet Worksheet
        {
            get { return _worksheet; }
            set { _worksheet = value; }
        }

        public string WorksheetName
        {
            get; set;
        }

        public override void Display()
        {
            try
            {
                (Worksheet ?? Helper.GetWorksheet(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, WorksheetName)).Activate();
            }
            catch (Exception)
            {
                var error = WorksheetName + " is no longer available.";
                System.Windows.Forms.MessageBox.Show(error, WorksheetName + " is no longer available.");
            }
        }
    }
}
