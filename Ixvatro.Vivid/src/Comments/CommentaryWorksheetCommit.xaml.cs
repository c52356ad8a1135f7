/*
 * Hosts a Commit button that, through two static routed commands bound in the XAML, either
 * attaches the add-in's commentary worksheet to a comment or closes the commentary view without
 * attaching. Commit hides and protects the worksheet, adds an attachment named after the sheet to
 * CommentBox, then closes the view; cancel only closes it. CommentBox must be set before a commit
 * runs, because the commit path uses it directly.
 */
namespace Ixvatro.Vivid.Comments
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ixvatro.ReportInterface;

    /// <summary>
    /// Interaction logic for Commentary Commit Worksheet Exit...
    /// </summary>
    public partial class CommentaryWorksheetCommit : UserControl
    {
        /// <summary>
        /// The _commit comment worksheet.
        /// </summary>
        private static RoutedCommand _commitCommentWorksheet = new RoutedCommand();

        /// <summary>
        /// The _cancel comment worksheet.
        /// </summary>
        private static RoutedCommand _cancelCommentWorksheet = new RoutedCommand();

        /// <summary>
        /// Initializes a new instance of the CommentaryWorksheetCommit class.
        /// </summary>
        public CommentaryWorksheetCommit()
        {
            // Loads the XAML, which binds both commands to the handlers below.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the comment box.
        /// </summary>
        /// <value>
        /// The comment box.
        /// </value>
        public CommentEditBox CommentBox { get; set; }

        /// <summary>
        /// Gets or sets the commit comment worksheet.
        /// </summary>
        /// <value>
        /// The commit comment worksheet.
        /// </value>
        public static RoutedCommand CommitCommentWorksheet
        {
            get
            {
                return _commitCommentWorksheet;
            }

            // The XAML reads the command with x:Static when it loads, so replacing it affects only
            // controls created afterwards.
            set
            {
                _commitCommentWorksheet = value;
            }
        }

        /// <summary>
        /// Gets or sets the cancel comment worksheet.
        /// </summary>
        /// <value>
        /// The cancel comment worksheet.
        /// </value>
        public static RoutedCommand CancelCommentWorksheet
        {
            get
            {
                return _cancelCommentWorksheet;
            }

            set
            {
                _cancelCommentWorksheet = value;
            }
        }

        /// <summary>
        /// Commit Comment Worksheet executed.
        /// </summary>
        /// <param name="sender"> sender of the event </param>
        /// <param name="e"> event parameters </param>
        private void CommitCommentWorksheetExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Reached from the Commit button through the command binding.
            this.CommitWorksheet();
        }

        /// <summary>
        /// Cancel Comment Worksheet executed.
        /// </summary>
        /// <param name="sender"> sender of the event </param>
        /// <param name="e"> event parameters </param>
        private void CancelCommentWorksheetExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs when CancelCommentWorksheet is executed on this control or routed to it from a
            // child; the button issues only the commit command.
            CancelWorksheet();
        }

        /// <summary>
        /// Cancel the worksheet.
        /// </summary>
        private static void CancelWorksheet()
        {
            // Only closes the commentary view; the worksheet is not hidden, protected or attached.
            Globals.ThisAddIn.WorksheetCommentaryVisibilityChange(false);
        }

        /// <summary>
        /// Commits the worksheet.
        /// </summary>
        private void CommitWorksheet()
        {
            // The sheet is hidden and protected before the attachment is made.
            VividAddIn.CommentaryWorksheet.Visible = SheetVisibility.SheetHidden;
            VividAddIn.CommentaryWorksheet.Protect();

            // The attachment carries the sheet's name as its display name.
            CommentaryWorksheetAttachment attachment = new CommentaryWorksheetAttachment();
            attachment.DisplayName = VividAddIn.CommentaryWorksheet.Name;
            this.CommentBox.AddAttachments(attachment);

            // hide the console because you are done with it.
            Globals.ThisAddIn.WorksheetCommentaryVisibilityChange(false);
        }
    }
}
