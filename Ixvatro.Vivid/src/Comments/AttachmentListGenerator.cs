/*
 * Fills and handles the "attach" menu of the comment editor. The generators list, each time the
 * menu opens, what can be attached from the active workbook or the server: worksheet names, range
 * names, connection names and report titles. The click handlers turn the chosen entry (the menu
 * item's header), the current selection, an image file or a new commentary worksheet into an
 * attachment and add it to the comment editor that owns the menu.
 */
namespace Ixvatro.Vivid.Comments
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.DataContracts;
    using Ixvatro.Vivid.Utility;

    public static class AttachmentListGenerator
    {
        #region Menu generators

        /// <summary>
        /// The names of the active workbook's worksheets, in workbook order.
        /// </summary>
        public static Collection<object> GenerateWorksheetReferences()
        {
            var list = new Collection<object>();
            foreach (Worksheet worksheet in ActiveWorkbook.Worksheets)
            {
                list.Add(worksheet.Name);
            }

            return list;
        }

        /// <summary>
        /// The names defined in the active workbook.
        /// </summary>
        public static Collection<object> GenerateNamedRanges()
        {
            var list = new Collection<object>();
            foreach (Name name in ActiveWorkbook.Names)
            {
                list.Add(name.NameValue);
            }

            return list;
        }

        /// <summary>
        /// The names of the active workbook's connections.
        /// </summary>
        public static Collection<object> GenerateConnectionReferences()
        {
            var list = new Collection<object>();
            foreach (WorkbookConnection connection in ActiveWorkbook.Connections)
            {
                list.Add(connection.Name);
            }

            return list;
        }

        /// <summary>
        /// The titles of the reports the server holds, as last synchronized; empty when there is
        /// no connection to the server.
        /// </summary>
        public static Collection<object> GenerateReportReferences()
        {
            var list = new Collection<object>();
            var serviceConnector = VividGlobals.VividAddIn.ContextManager.CurrentContext.ServiceConnector;
            if (serviceConnector != null && serviceConnector.Reports != null)
            {
                foreach (Report report in serviceConnector.Reports)
                {
                    list.Add(report.Title);
                }
            }

            return list;
        }

        #endregion

        #region Click handlers

        /// <summary>
        /// Lets the user pick an image file and attaches it.
        /// </summary>
        public static void ImageAttachment_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Images (*.bmp;*.gif;*.jpg;*.jpeg;*.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png|All files (*.*)|*.*"
            };
            if (dialog.ShowDialog() == true)
            {
                AddAttachment(sender, new ImageAttachment(dialog.FileName));
            }
        }

        /// <summary>
        /// Attaches the worksheet named by the clicked entry.
        /// </summary>
        public static void WorksheetReference_Click(object sender, RoutedEventArgs e)
        {
            string worksheetName = Header(sender);
            Worksheet worksheet = Helper.GetWorksheet(ActiveWorkbook, worksheetName);
            if (worksheet != null)
            {
                AddAttachment(sender, new WorksheetReferenceAttachment { Worksheet = worksheet, WorksheetName = worksheetName, DisplayName = worksheetName });
            }
        }

        /// <summary>
        /// Adds a new worksheet for a commentary and shows the commentary view, whose commit button
        /// hides the sheet and attaches it to this editor's comment.
        /// </summary>
        public static void WorksheetCommentaryAttachment_Click(object sender, RoutedEventArgs e)
        {
            VividAddIn.CommentaryWorksheet = ActiveWorkbook.Sheets.Add(null, null, 1, SheetType.Worksheet) as Worksheet;
            VividGlobals.VividAddIn.WorksheetCommit.CommentBox = FindEditBox(sender);
            Globals.ThisAddIn.WorksheetCommentaryVisibilityChange(true);
        }

        /// <summary>
        /// Attaches the range that the clicked name refers to.
        /// </summary>
        public static void NamedRange_Click(object sender, RoutedEventArgs e)
        {
            string rangeName = Header(sender);
            Name name = ActiveWorkbook.Names.Cast<Name>().FirstOrDefault(n => n.NameValue == rangeName);
            if (name != null && name.RefersToRange != null)
            {
                AddAttachment(sender, CellRangeAttachmentOf(name.RefersToRange));
            }
        }

        /// <summary>
        /// Attaches the cells selected on the active sheet.
        /// </summary>
        public static void CellRange_Click(object sender, RoutedEventArgs e)
        {
            Range selection = VividGlobals.VividAddIn.ApplicationInterface.RangeSelection;
            if (selection != null)
            {
                AddAttachment(sender, CellRangeAttachmentOf(selection));
            }
        }

        /// <summary>
        /// Attaches the connection named by the clicked entry, with its connection string and
        /// command.
        /// </summary>
        public static void ConnectionReference_Click(object sender, RoutedEventArgs e)
        {
            string connectionName = Header(sender);
            WorkbookConnection connection = ActiveWorkbook.Connections.Cast<WorkbookConnection>().FirstOrDefault(c => c.Name == connectionName);
            if (connection != null)
            {
                AddAttachment(sender, new ConnectionReferenceAttachment
                {
                    DisplayName = connection.Name,
                    Description = connection.Description,
                    ConnectionString = connection.OleDBConnection.Connection,
                    CommandText = connection.OleDBConnection.CommandText,
                    ICmdType = connection.OleDBConnection.CommandType.ToString()
                });
            }
        }

        /// <summary>
        /// Attaches the first server report with the clicked title.
        /// </summary>
        public static void ReportReference_Click(object sender, RoutedEventArgs e)
        {
            string title = Header(sender);
            Report report = VividGlobals.VividAddIn.ContextManager.CurrentContext.ServiceConnector.Reports.FirstOrDefault(r => r.Title == title);
            if (report != null)
            {
                AddAttachment(sender, new ReportReferenceAttachment { ReportId = report.ReportID, DisplayName = report.Title });
            }
        }

        #endregion

        private static Workbook ActiveWorkbook
        {
            get { return VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook; }
        }

        private static string Header(object sender)
        {
            var menuItem = sender as MenuItem;
            return menuItem == null ? null : menuItem.Header as string;
        }

        private static CellRangeAttachment CellRangeAttachmentOf(Range range)
        {
            return new CellRangeAttachment
            {
                WorksheetName = range.Worksheet.Name,
                Address = range.GetAddress(true, true, ReferenceStyle.XlA1, null, null)
            };
        }

        private static void AddAttachment(object sender, Attachment attachment)
        {
            CommentEditBox editBox = FindEditBox(sender);
            if (editBox != null)
            {
                editBox.AddAttachments(attachment);
            }
        }

        /// <summary>
        /// The comment editor that owns the clicked menu item. Submenu items live in popups, so the
        /// logical tree is followed first, and the visual tree where it ends.
        /// </summary>
        private static CommentEditBox FindEditBox(object sender)
        {
            var current = sender as DependencyObject;
            while (current != null && !(current is CommentEditBox))
            {
                current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null);
            }

            return current as CommentEditBox;
        }
    }
}
