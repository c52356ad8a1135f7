/*
 * Shows a tree of threaded comments inside a Windows Forms window and lets the user reply to them,
 * delete them, filter them and open their attachments. The tree is fed from the MyComments
 * dependency property, whose RootComments the markup binds. Each detail row gets its comment
 * through the ButtonComment attached property, which the Reply and Delete handlers read back. The
 * shared ContextManager.IsCommentActive flag allows one comment editor at a time: Reply sets it,
 * and closing the owner form or cancelling clears it. Whenever the grid's height changes, the
 * owner form is resized to fit.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.ReportInterface;
using MessageBox = System.Windows.Forms.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Button = System.Windows.Controls.Button;
using ListBox = System.Windows.Controls.ListBox;
using Size = System.Drawing.Size;
using System.Windows.Forms;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Comments
{
    public partial class ThreadedCommentView : IFinishable, INotifyPropertyChanged
    {
        private Workbook workbook;
        private AllCommentRoots allCommentRoots;
        private ObservableCollection<Comments> allRoots;
        private Form _ownerForm;
        private bool _closing;

        /// <summary>
        /// Backs MyComments. The TreeView binds to this value's RootComments, so replacing the
        /// value, as ChangeTreeRoot does, redraws the whole tree.
        /// </summary>
        public static readonly DependencyProperty MyCommentsProperty =
            DependencyProperty.Register("MyComments",
            typeof(Comments), typeof(ThreadedCommentView));
        /// <summary>
        /// Attached to the Reply and Delete buttons in the detail template and bound to the
        /// selected tree item, so each click handler can recover the comment its button belongs to.
        /// </summary>
        public static readonly DependencyProperty ButtonCommentProperty =
            DependencyProperty.RegisterAttached("ButtonComment",typeof(Comment),typeof(ThreadedCommentView),new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The parameterless and Asset constructors both forward to the ContextManager/Asset
        /// constructor with the add-in's context manager, so the asset's comments are looked up in the active
        /// workbook.
        /// </summary>
        public ThreadedCommentView()
            : this(VividGlobals.VividAddIn.ContextManager, (Asset)null)
        {

        }
        public ThreadedCommentView(Asset asset)
            : this(VividGlobals.VividAddIn.ContextManager, asset)
        {

        }
        /// <summary>
        /// Unlike the other constructors, this one always loads the markup, leaves MyComments unset
        /// and does not track the grid's height.
        /// </summary>
        public ThreadedCommentView(Workbook workbook)
        {
            this.Workbook = workbook;
            this.ContextManager = VividGlobals.VividAddIn.ContextManager;

            InitializeComponent();

        }


        public ThreadedCommentView(Comments myComments)
        {
            this.ContextManager = VividGlobals.VividAddIn.ContextManager;
            MyComments = myComments;


            // With nothing to show, the markup is never loaded. OnFinished runs before any caller
            // can subscribe to Finished, so the caller can learn of this only through Closing
            // being true.
            if (myComments != null && myComments.RootComments.Count != 0)
            {
                InitializeComponent();
                AddActualHeightPropertyEvent();
            }
            else
            {
                OnFinished();
            }

        }

        public ThreadedCommentView(ContextManager contextManager, Asset asset)
        {
            this.ContextManager = contextManager;
            // Asks the active workbook's comment roots for the thread attached to this asset. A
            // null or empty result ends the view the same way the Comments constructor does.
            MyComments = VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook].GetCommentWithAsset(asset);
                
            if (MyComments != null && MyComments.RootComments.Count != 0)
            {
                InitializeComponent();
                AddActualHeightPropertyEvent();
            }
            else
            {
                OnFinished();
            }
        }

        public Workbook Workbook
        {
            get { return workbook; }
            set
            {
                // Changing the workbook also swaps AllCommentRoots and AllRoots to that workbook's
                // context, which keeps the three in step. Assigning the same workbook again does
                // nothing.
                if (workbook != value)
                {
                    workbook = value;
                    this.AllCommentRoots = VividAddIn.WorkbookContext[workbook];
                    AllRoots = this.AllCommentRoots.AllRoots;
                    OnPropertyChanged("Workbook");
                }
            }
        }

        public AllCommentRoots AllCommentRoots
        {
            get { return allCommentRoots; }
            set
            {
                if (allCommentRoots != value)
                {
                    allCommentRoots = value;
                    OnPropertyChanged("AllCommentRoots");
                }
            }
        }

        public ObservableCollection<Comments> AllRoots
        {
            get { return allRoots; }
            set
            {
                if (value != allRoots)
                {
                    allRoots = value;
                    OnPropertyChanged("AllRoots");
                }
            }
        }

        public Comments MyComments
        {
            get { return (Comments)GetValue(MyCommentsProperty); }
            set { SetValue(MyCommentsProperty, value); }
        }
       
        public static Comment GetButtonComment(DependencyObject dependencyObject)
        {
            return (Comment)dependencyObject.GetValue(ButtonCommentProperty);
        }

        public static void SetButtonComment(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(ButtonCommentProperty, value);
        }

        public ContextManager ContextManager { get; set; }

        public Form OwnerForm
        {
            get { return _ownerForm; }
            set
            {
                if (_ownerForm != value)
                {
                    _ownerForm = value;
                    // Sizes the form to the current content height right away. Later height
                    // changes are handled by MainGridActualHeightChanged.
                    _ownerForm.Height = (int)ActualHeight + 1;

                    // Closing the owner form clears IsCommentActive, so another editor can be
                    // opened afterwards.
                    _ownerForm.FormClosed += new FormClosedEventHandler(OwnerForm_FormClosed);
                }
            }
        }

        public bool Closing
        {
            get { return _closing; }
            set
            {
                if (value != _closing)
                {
                    _closing = value;
                    OnPropertyChanged("Closing");
                }
            }
        }

        void OwnerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            ContextManager.IsCommentActive = false;
            if (MainGrid != null)
                DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualHeightProperty, typeof(FrameworkElement)).RemoveValueChanged(MainGrid, MainGridActualHeightChanged);
        }

        #region Interface Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sets Closing before raising Finished, so listeners already see the view as closing.
        /// </summary>
        public void OnFinished()
        {
            Closing = true;
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        public event EventHandler Finished;
        #endregion

        #region Public Methods


        public void ChangeTreeRoot(Comments newRoot)
        {
            MyComments = newRoot;
        }
        #endregion // Public Methods




        #region Private Methods

        /// <summary>
        /// Uses a property descriptor to be told of every change to MainGrid's ActualHeight. Each
        /// change calls MainGridActualHeightChanged.
        /// </summary>
        private void AddActualHeightPropertyEvent()
        {
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualHeightProperty, typeof(FrameworkElement));
            dpd.AddValueChanged(MainGrid, MainGridActualHeightChanged);
        }

        private static FileStream LoadXamlPackage(string _fileName)
        {
            if (File.Exists(_fileName))
            {
                FileStream fileStream = new FileStream(_fileName, FileMode.OpenOrCreate);
                return fileStream;
            }
            else
            {
                return null;
            }
        }

        private void ReplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one comment editor may be open at a time. While the flag is set, further Reply
            // clicks are ignored.
            if (VividGlobals.VividAddIn.ContextManager.IsCommentActive)
                return;


            Button button = sender as Button;
            if (button == null)
            {
                return;
            }
            VividGlobals.VividAddIn.ContextManager.IsCommentActive = true;

            Comment comment = GetButtonComment(button);

            ContextManager.IsCommentActive = true;

            // In the workbook-wide view, a Comments object in the button's Tag makes the editor
            // start from that thread and its asset. Otherwise an empty editor is created.
            Comments comments = button.Tag as Comments;

 
            WpfHost commentEditBoxHost;
            if (this.AllCommentRoots != null && this.AllCommentRoots.IsGlobalView && comments != null)
            {
                CommentEditBox ceb = new CommentEditBox(VividGlobals.VividAddIn.ContextManager, comments.AssociatedAsset, comments);
                commentEditBoxHost = new WpfHost("vividCommentWindow", "Vivid Comment", ceb,false, .8);

            }
            else
            {
                CommentEditBox ceb = new CommentEditBox();
                commentEditBoxHost = new WpfHost("vividCommentWindow", "Vivid Comment", ceb, false, .8);
            }

            CommentEditBox commentEditBox = commentEditBoxHost.HostUserControl.WpfChild as CommentEditBox;
            if (commentEditBox != null) commentEditBox.OwnerForm = commentEditBoxHost;

            // A reply to a specific comment goes into that comment's Replies list, with the
            // comment as its parent. Without one, the editor keeps its own defaults.
            if (comment != null)
            {
                commentEditBox.ThreadedCommentList = comment.Replies;
                commentEditBox.ParentComment = comment;
            }
            Helper.ShowFormAsExcelChild(commentEditBoxHost, false);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ContextManager.IsCommentActive = false;
            OnFinished();
        }

        void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult result = MessageBox.Show("Do you wish to permanantly delete this comment?  All child comments of this comment will also be deleted.",
                            "Delete Comments", MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            // No is the default button, so pressing Enter keeps the comment.
            if (result == DialogResult.No)
            {
                return;
            }

            Button button = sender as Button;
            if (button == null)
            {
                return;
            }
            Comment comment = GetButtonComment(button);

            // A null ButtonComment means the selected tree item is not a Comment, which the
            // message treats as an asset.
            if (comment == null)
            {
                MessageBox.Show("Can not directly delete asset.  Please select a comment from the list below to delete.",
                "Can not directly delete asset.");
                return;
            }
            comment.Delete();
        }

        void AttachmentsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }
            // Only Attachment items react. Display is virtual, so a cell-range attachment selects
            // its range.
            Attachment attachment = listBox.SelectedItem as Attachment;
            if (attachment != null)
            {
                attachment.Display();
            }
        }

        /// <summary>
        /// Example: an ActualHeight of 240.7 truncates to 240, so both the form and its hosted
        /// control become 245 pixels tall. OwnerForm must be set, and must be a WpfHost, before the
        /// first height change.
        /// </summary>
        void MainGridActualHeightChanged(object sender, EventArgs e)
        {
            OwnerForm.Height = (int)MainGrid.ActualHeight + 5;
            ((WpfHost)OwnerForm).HostUserControl.Size = new Size(((WpfHost)OwnerForm).HostUserControl.Size.Width, (int)MainGrid.ActualHeight + 5);
            OwnerForm.Update();
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // In the workbook-wide view the text filters every thread in the workbook. Otherwise
            // it filters only the thread shown here.
            if (this.AllCommentRoots != null && this.AllCommentRoots.IsGlobalView)
            {
                VividAddIn.WorkbookContext[this.Workbook].Filter(FilterTextBox.Text);
                return;
            }
            MyComments.Filter(FilterTextBox.Text);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WpfHost wpfHost = OwnerForm as WpfHost;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WpfHost wpfHost = OwnerForm as WpfHost;
        }

        private void TreeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further up the element tree.
            e.Handled = true;
        }

        #endregion // Private Methods
    }

}
