/*
 * A comment attachment that points at a report published on the Vivid server. Its display name is
 * the report's title; Display opens the report by its id in a new workbook, as the report list does.
 */
using System;

namespace Ixvatro.Vivid.Comments
{
    [Serializable]
    public class ReportReferenceAttachment : Attachment
    {
        /// <summary>
        /// Gets or sets the server's id of the report.
        /// </summary>
        public int ReportId { get; set; }

        public override void Display()
        {
            VividGlobals.VividAddIn.ContextManager.OpenReportById(ReportId);
        }
    }
}
