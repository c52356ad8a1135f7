/*
 * A comment attachment that points at a commentary worksheet: a sheet the user wrote a longer
 * commentary on, which was hidden and protected when it was attached. Its display name is the
 * sheet's name; Display makes the sheet visible again and activates it, or tells the user when the
 * sheet no longer exists.
 */
using System;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class CommentaryWorksheetAttachment : Attachment
    {
        public override void Display()
        {
            Worksheet worksheet = Helper.GetWorksheet(VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook, DisplayName);
            if (worksheet == null)
            {
                System.Windows.Forms.MessageBox.Show(DisplayName + " is no longer available.", DisplayName + " is no longer available.");
                return;
            }

            worksheet.Visible = SheetVisibility.SheetVisible;
            worksheet.Activate();
        }
    }
}
