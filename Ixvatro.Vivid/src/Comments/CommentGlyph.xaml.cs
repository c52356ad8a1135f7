/*
 * A clickable marker for one commented asset, a cell range or a chart. The constructor looks up
 * the comment tied to the asset in the active workbook's context and records where it sits through
 * MyRange or ChartArea. Top, Left, MyRange and ChartArea are dependency properties so they can be
 * bound. Clicking switches the comments pane from the global view to that comment and shows the
 * task pane, and hovering swaps visual states.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Ixvatro.Vivid;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.Comments
{
    /// <summary>
    /// Interaction logic for CommentGlyph.xaml
    /// </summary>
    public partial class CommentGlyph
    {
        #region DependencyProperty Registrations
        /// <summary>
        /// Registered without metadata, so Top and Left default to 0 and MyRange and ChartArea to
        /// null until set.
        /// </summary>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.Register("Top", typeof(double),
              typeof(CommentGlyph));

        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.Register("Left", typeof(double),
              typeof(CommentGlyph));

        public static readonly DependencyProperty MyRangeProperty =
            DependencyProperty.Register("MyRange", typeof(Range),
              typeof(CommentGlyph));

        public static readonly DependencyProperty ChartAreaProperty = 
            DependencyProperty.Register("ChartArea", typeof(ChartArea),
                typeof(CommentGlyph));
        
        #endregion
        /// <summary>
        /// The constructor adds zero or one comment; the click handler uses only the first entry.
        /// </summary>
        public ObservableCollection<Comments> AssociatedComments { get; private set; }

        #region Constructor
        /// <summary>
        /// Passes a null asset to the main constructor; whatever GetCommentWithAsset returns for
        /// null decides whether a comment is attached.
        /// </summary>
        public CommentGlyph() 
            : this(null)
        {
        }

        public CommentGlyph(Asset asset)
        {
            // The asset is looked up in the context of the workbook that is active at construction
            // time, not in a workbook passed in.
            Comments assocComment = VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook].GetCommentWithAsset(asset);

            AssociatedComments = new ObservableCollection<Comments>();
            
            if (assocComment != null)
            {
                AssociatedComments.Add(assocComment);
                // A cell-range asset sets MyRange; failing that, a chart asset sets ChartArea; an
                // asset of neither type leaves both null.
                CellRangeAsset cAsset = assocComment.AssociatedAsset as CellRangeAsset;
                if (cAsset != null)
                {
                    MyRange = cAsset.CellRange;
                }
                else
                {
                    ChartAsset chAsset = assocComment.AssociatedAsset as ChartAsset;
                    if (chAsset != null)
                    {
                        this.ChartArea = chAsset.Chart.ChartArea;
                    }
                }
            }

            // Required to initialize variables
            InitializeComponent();
        }
        #endregion

        #region Properties
        public double Top
        {
            get { return (double)GetValue(TopProperty); }
            set { SetValue(TopProperty, value); }
        }

        public double Left
        {
            get { return (double)GetValue(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }

        public Range MyRange
        {
            get { return (Range)this.GetValue(MyRangeProperty); }
            set { this.SetValue(MyRangeProperty, value); }
        }

        public ChartArea ChartArea
        {
            get { return (ChartArea)this.GetValue(ChartAreaProperty); }
            set { this.SetValue(ChartAreaProperty, value); }
        }



        #endregion

        #region Event Handlers
        void CommentGlyphButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.AssociatedComments.Count > 0)
            {
                // Unchecking the ribbon toggle and clearing IsGlobalView takes the pane out of the
                // global view before it is given this glyph's first comment.
                Globals.Ribbons.VividRibbon.CommentPaneToggleButton.Checked = false;
                VividAddIn.WorkbookContext[VividGlobals.VividAddIn.ApplicationInterface.ActiveWorkbook].IsGlobalView = false;

                VividGlobals.VividAddIn.CommentsPane.MyComments = this.AssociatedComments[0];

                Globals.ThisAddIn.CommentsTaskPane.Visible = true;
            }
            else
            {
                MessageBox.Show("No comments here -- weird!");
            }
        }

        /// <summary>
        /// GoToState changes the appearance only if the control defines states with these names;
        /// otherwise the call returns false and nothing changes.
        /// </summary>
        void CommentGlyphButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseHover", false);
        }

        void CommentGlyphButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseNotHover", false);
        }

        #endregion
    }
}
