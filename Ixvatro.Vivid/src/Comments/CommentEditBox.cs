/*
 * Provides the editor for writing a threaded comment: a subject, rich text and a list of
 * attachments. Commit builds a Comment from these and places it as a reply to ParentComment, as a
 * new root in TopLevelComment, or as the first root of a new thread for AssociatedAsset. It then
 * saves the workbook's whole comment store into the workbook and raises a Reset notification.
 * Commit and Cancel both raise Finished, clear the active-comment flag and empty the rich text
 * box.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Win32;
using Ixvatro.Windows.Controls;
using Ixvatro.Excel.ExcelDataStore;
using Ixvatro.ReportInterface;
using Ixvatro.Utility.ActiveDirectory;
using Ixvatro.Vivid.PresentationEngine;
using Ixvatro.Vivid.Transformations;
using Ixvatro.Vivid.Utility;
using Point=System.Windows.Point;

namespace Ixvatro.Vivid.Comments
{
    /// <summary>
    /// Interaction logic for CommentEditBox.xaml
    /// </summary>
    public partial class CommentEditBox : IFinishable
    {
        /// <summary>
        /// Falls back to the add-in's global context manager when none is given, so it is never
        /// null after construction.
        /// </summary>
        private ContextManager _contextManager;
        private Comments _topLevelComment;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentEditBox"/> class.
        /// </summary>
        /// <param name="contextManager">The context manager.</param>
        /// <param name="asset">The asset.</param>
        /// <param name="topLevelComment">The top level comment.</param>
        public CommentEditBox(ContextManager contextManager, Asset asset, Comments topLevelComment)
        {
            // All public constructors chain to this one with nulls for the arguments they omit.
            TopLevelComment = topLevelComment;
            Attachments = new ObservableCollection<Attachment>();
            AssociatedAsset = asset;

            if (contextManager != null)
            {
                ContextManager = contextManager;
            }
            else
            {
                ContextManager = VividGlobals.VividAddIn.ContextManager;
            }

            // Named controls such as RTBIxvatro and SubjectTextBox exist only after
            // InitializeComponent, so the menu setup and focus calls must follow it.
            InitializeComponent();

            // Headers, MenuFunctions and ClickHandlers are parallel lists matched by index. Entry
            // i of each describes the same menu item, so an item added, removed or reordered in
            // one list must change in all three.
            _attachmentMenuMaker.Headers =
                new System.Collections.ObjectModel.Collection<string>()
                    {
                        "Image Attachment...",
                        "Worksheet Reference",
                        "Commentary Worksheet...",
                        "Named Range Reference",
                        "Cell (Range) Reference...",
                        "Connection Reference",
                        "Report Reference"
                    };

            // A null entry means that header has no generated submenu list, as for the image,
            // commentary worksheet and cell range entries; its click handler does the work
            // instead.
            _attachmentMenuMaker.MenuFunctions =
                new System.Collections.ObjectModel.Collection<MakeMenuItems>()
                    {
                        null,
                        AttachmentListGenerator.GenerateWorksheetReferences ,
                        null,
                        AttachmentListGenerator.GenerateNamedRanges,
                        null,
                        AttachmentListGenerator.GenerateConnectionReferences,
                        AttachmentListGenerator.GenerateReportReferences                       
                    };

                       
            
            _attachmentMenuMaker.ClickHandlers =
                new System.Collections.ObjectModel.Collection<RoutedEventHandler>()
                    {
                        AttachmentListGenerator.ImageAttachment_Click,
                        AttachmentListGenerator.WorksheetReference_Click,
                        AttachmentListGenerator.WorksheetCommentaryAttachment_Click,
                        AttachmentListGenerator.NamedRange_Click,
                        AttachmentListGenerator.CellRange_Click,
                        AttachmentListGenerator.ConnectionReference_Click,
                        AttachmentListGenerator.ReportReference_Click
                    };

            // The menu lists are handed to the rich text box before ConstructFirstLevelMenu, which
            // builds the first-level menu from them.
            RTBIxvatro.AttachmentMenuMakers = _attachmentMenuMaker;
            RTBIxvatro.ConstructFirstLevelMenu();
            // Focus is set in three ways and the subject text is then selected, so the user can
            // type a subject straight away.
            SubjectTextBox.Focus();
            
            Keyboard.Focus(SubjectTextBox);
            Helper.Focus(SubjectTextBox);
            SubjectTextBox.SelectAll();
        }

        private void PreviewMouseDown_Event(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// A field initializer runs before the constructor body, so this list already exists when
        /// the constructor fills its collections.
        /// </summary>
        private readonly AttachmentList _attachmentMenuMaker = new AttachmentList();

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentEditBox"/> class.
        /// </summary>
        public CommentEditBox() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentEditBox"/> class.
        /// </summary>
        /// <param name="contextManager">The context manager.</param>
        public CommentEditBox(ContextManager contextManager) : this(contextManager, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentEditBox"/> class.
        /// </summary>
        /// <param name="contextManager">The context manager.</param>
        /// <param name="asset">The asset.</param>
        public CommentEditBox(ContextManager contextManager, Asset asset): this(contextManager, asset, null)
        {
        }

        /// <summary>
        /// Gets or sets the context manager.
        /// </summary>
        /// <value>The context manager.</value>
        public ContextManager ContextManager
        {
            get
            {
                return _contextManager;
            }
            set
            {
                _contextManager = value;
            }
        }

        /// <summary>
        /// Gets or sets the owner form.
        /// </summary>
        /// <value>The owner form.</value>
        public System.Windows.Forms.Form OwnerForm { get; set; }

        /// <summary>
        /// Gets or sets the top level comment.
        /// </summary>
        /// <value>The top level comment.</value>
        public Comments TopLevelComment
        {
            get
            {
                return _topLevelComment;
            }
            set
            {
                _topLevelComment = value;
            }
        }

        /// <summary>
        /// Dependency property for Parent comment
        /// </summary>
        public static readonly DependencyProperty ParentCommentProperty =
            DependencyProperty.Register("ParentComment", typeof(Comment),
                                        typeof(CommentEditBox));

        /// <summary>
        /// Gets or sets the parent comment item.
        /// </summary>
        /// <value>
        /// The parent comment item.
        /// </value>
        public Comment ParentComment
        {
            // When set, Commit adds the new comment as a reply to this comment instead of as a
            // root comment.
            get { return (Comment)GetValue(ParentCommentProperty); }
            set { SetValue(ParentCommentProperty, value); }
        }

        /// <summary>
        /// Dependency property for threaded comment view
        /// </summary>
        public static readonly DependencyProperty MyThreadedCommentViewProperty =
            DependencyProperty.Register("MyThreadedCommentView", typeof (ThreadedCommentView),
                                         typeof (CommentEditBox));

        /// <summary>
        /// Gets or sets the threaded comment object.
        /// </summary>
        /// <value>
        /// The threaded comment object.
        /// </value>
        public ThreadedCommentView MyThreadedCommentView
        {
            get { return (ThreadedCommentView)GetValue(MyThreadedCommentViewProperty); }
            set { SetValue(MyThreadedCommentViewProperty, value); }
        }

        /// <summary>
        /// Gets or sets the threaded item comment list.
        /// </summary>
        /// <value>
        /// The threaded item comment list.
        /// </value>
        public ObservableCollection<Comment> ThreadedCommentList { get; set; }

        /// <summary>
        /// Gets or sets the associated asset.
        /// </summary>
        /// <value>The associated asset.</value>
        public Asset AssociatedAsset { get; set; }

        /// <summary>
        /// Gets or sets the add attachment command.
        /// </summary>
        /// <value>The add attachment command.</value>
        public static RoutedCommand AddAttachmentCommand
        {
            // A single static command object shared by every instance of the editor.
            get { return _addAttachmentCommand; }
            set { _addAttachmentCommand = value; }
        }

        private static RoutedCommand _addAttachmentCommand = new RoutedCommand();

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public ObservableCollection<Attachment> Attachments { get; private set; }

        /// <summary>
        /// Executeds the delete.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExecutedDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // The XAML binds ApplicationCommands.Delete on this control, so the sender is this
            // editor. With nothing selected, the cast gives null, Remove finds nothing and the
            // list is unchanged.
            CommentEditBox cbe = sender as CommentEditBox;
            if (cbe == null)
                return;
            cbe.Attachments.Remove(((Attachment)cbe.AttachmentsListBox.SelectedItem));
        }

        /// <summary>
        /// Trues the can execute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        public void TrueCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reports the command as always executable.
            e.CanExecute = true;
        }

        /// <summary>
        /// Adds the attachments.
        /// </summary>
        /// <param name="attachments">The attachments.</param>
        public void AddAttachments(System.Collections.Generic.IList<Attachment> attachments)
        {
            // A null list is ignored. An attachment already in the collection (by Equals) is
            // skipped, so adding the same list twice adds nothing new.
            if (attachments == null)
                return;

            foreach (Attachment attachment in attachments)
            {
                if (!Attachments.Contains(attachment))
                    Attachments.Add(attachment);
            }
        }

        /// <summary>
        /// Adds the attachments.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        public void AddAttachments(Attachment attachment)
        {
            // Unlike the list overload, this adds without a duplicate check, so calling it twice
            // with the same attachment lists it twice.
            if (attachment == null)
                return;

            Attachments.Add(attachment);
        }

        /// <summary>
        /// Adds the comment.
        /// </summary>
        private void AddComment()
        {
            Comment comment = new Comment();
            string[] usertokens = WindowsIdentity.GetCurrent().Name.Split('\\');
            string fullName = ActiveDirectoryHelper.GetFullName() ?? usertokens[1];
            
            // CommentUserControl is this control's own x:Name, so this reads its subject box.
            comment.Subject = CommentUserControl.SubjectTextBox.Text;
            comment.CommentAuthorName = fullName;
            comment.CommentAuthorDomain = usertokens[0];
            comment.CommentDateTime = DateTime.Now;
            // The body is read from the rich text box here. Commit clears the box only after this
            // method returns.
            comment.RichTextStream = GetXamlPackageFromRtb();
            
            foreach (Attachment attachment in Attachments)
            {
                comment.Attachments.Add(attachment);
            }

            // A ParentComment makes the comment a reply. Otherwise it becomes a root comment,
            // either in the existing TopLevelComment thread or in a new Comments thread for
            // AssociatedAsset that is registered in the active workbook's AllRoots.
            if (ParentComment == null)
            {
                if (TopLevelComment == null)
                {
                    Comments comments =
                        new Comments(AssociatedAsset,
                                     VividAddIn.WorkbookContext[VividGlobals.VividAddIn.
                                         ApplicationInterface.ActiveWorkbook]);

                    VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook].AllRoots.Add(comments);
                    comment.RootComment = comments;
                    comments.RootComments.Add(comment);
                }
                else
                {
                    comment.RootComment = TopLevelComment;
                    TopLevelComment.RootComments.Add(comment);
                }
            }
            else
            {
                comment.ParentComment = ParentComment;
                ParentComment.Replies.Add(comment);
            }

            // Saves the entire comment store of the active workbook under the add-in's namespace
            // key, not just the new comment.
            ExcelDataStore.SaveObjectToExcelWorkbook(VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook], VividAddIn.IxvatroNamespaceKey, VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook);
            AllCommentRoots root = VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook];
            // A Reset notification tells bound views that the collection changed as a whole, so
            // they rebuild from it.
            root.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Gets the comments from RTB.
        /// </summary>
        /// <returns></returns>
        private FlowDocument GetCommentsFromRtb()
        {
            return RTBIxvatro.GetFlowDocument();
        }

        /// <summary>
        /// Gets the xaml package from RTB.
        /// </summary>
        /// <returns></returns>
        private MemoryStream GetXamlPackageFromRtb()
        {
            return RTBIxvatro.GetRichTextXamlPackage();
        }

        /// <summary>
        /// Called when finished.
        /// </summary>
        public void OnFinished()
        {
            // Raising Finished with no subscribers does nothing.
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when the form should be removed.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Handles the Click event of the CommitButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CommitButton_Click(object sender, RoutedEventArgs e)
        {
            // Finished is raised before the comment is built and saved, so its handlers run while
            // the new comment is not yet stored.
            OnFinished();
            AddComment();

            if (ParentComment != null)
            {
                ParentComment.ShowCommentEditBox = Visibility.Collapsed;
            }

            // Both values are the same as before AddComment, which does not change them, so this
            // test still picks out the new-thread case. Only a new thread adds a glyph to the
            // asset.
            if (ParentComment == null && TopLevelComment == null)
            {
                AssociatedAsset.AddGlyph();
            }

            ContextManager.IsCommentActive = false;
            // Clearing comes after AddComment, which has already read the rich text; clearing
            // first would save an empty body.
            RTBIxvatro.ClearRichText();
        }


        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel raises Finished and resets the editor but never calls AddComment, so nothing
            // is saved and the attachment list is kept.
            OnFinished();
            ContextManager.IsCommentActive = false;
            RTBIxvatro.ClearRichText();
            
            if (ParentComment != null)
            {
                ParentComment.ShowCommentEditBox = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events are forwarded only when the editor is hosted in a WpfHost; in any other
            // owner form they are ignored.
            if (!(OwnerForm is WpfHost))
                return;

            WpfHost host = OwnerForm as WpfHost;
            host.MouseLeftButtonDown(sender,e);
                        
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the GridArea control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void GridArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(OwnerForm is WpfHost))
                return;

            WpfHost host = OwnerForm as WpfHost;
            host.MouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the RTBIxvatro control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void RTBIxvatro_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling to the Grid and Border handlers, so
            // clicks inside the text box are not forwarded to the host window.
            e.Handled = true;
        }

        
    }
}
