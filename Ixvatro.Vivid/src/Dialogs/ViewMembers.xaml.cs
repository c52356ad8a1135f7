/*
 * Code-behind for a tree of hierarchy members that loads child members on demand. Expanding a
 * member node marks it expanded and, if the hierarchy has a level below the member's depth, queues
 * a task that populates that member's cache. The selected node is copied into the view model, and
 * a right-click selects the node under the pointer first. Setting the attached CloseWindow
 * property on the control raises Finished.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Windows.Controls;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for ViewMembers.xaml
    /// </summary>
    public partial class ViewMembers : IFinishable
    {
        public ViewMembersViewModel ViewModel { get; set; }

        public ViewMembers(ViewMembersViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Handles Expanded events bubbling up from any tree item. Worked case: a member at
        /// LevelDepth 1 in a hierarchy with four levels gives Levels.Count 4 &gt; 2, so a task
        /// labelled "On Demand: " plus the name of Levels[2] is queued. A member at depth 3 gives 4
        /// &gt; 4, which is false, so nothing is queued.
        /// </summary>
        private void TreeView_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem treeViewItem = e.OriginalSource as TreeViewItem;
            LevelMemberCacheViewModel levelMemberCacheViewModel = treeViewItem.Header as LevelMemberCacheViewModel;

            // we don't need to watch of collection changes because we assume once it is "Expanded" the first time
            // that it is expanded for the rest of its life
            levelMemberCacheViewModel.ExpandedYet = true;

            //get the next level and if it exists and has 0 children, popualte them
            int depth = levelMemberCacheViewModel.LevelDepth;
            HierarchyCache hierarchyCache = levelMemberCacheViewModel.LevelMemberCache.FirstParent<HierarchyCache>();
            if (hierarchyCache != null && hierarchyCache.Levels.Count > depth + 1)
            {
                var cancelTokenSource = new CancellationTokenSource();
                CancellationToken token = cancelTokenSource.Token;
                VividGlobals.VividAddIn.TaskQueueManager.SubmitTask(PopulateMembers, levelMemberCacheViewModel.LevelMemberCache, "On Demand: " + hierarchyCache.Levels[depth + 1].Name, null, token);
            }                 
        }

        /// <summary>
        /// Task body: ignores any argument that is not a CubeItemCache and otherwise passes it to
        /// LevelCache.PopulateMembers.
        /// </summary>
        static void PopulateMembers(object levelArgument)
        {
            CubeItemCache cubeItemCache = levelArgument as CubeItemCache;
            if (cubeItemCache != null)
                LevelCache.PopulateMembers(cubeItemCache);
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel.SelectedItem = e.NewValue as CubeItemCacheViewModel;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its TreeViewItem and selects it.
        /// That selection reaches ViewModel.SelectedItem through SelectedItemChanged.
        /// </summary>
        private void TreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = WpfHelper.GetVisualTreeAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (treeViewItem != null) treeViewItem.IsSelected = true;
        }

        /// <summary>
        /// Attached bool property, false by default. Any change of its value on a ViewMembers
        /// instance raises Finished; on any other object the change is ignored.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty =
        DependencyProperty.RegisterAttached("CloseWindow", typeof(bool),
        typeof(ViewMembers), new UIPropertyMetadata(false, CloseWindowChanged));

        /// <summary>
        /// Returns false instead of propagating an InvalidOperationException from GetValue.
        /// </summary>
        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                return (bool)obj.GetValue(CloseWindowProperty);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static void SetCloseWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseWindowProperty, value);
        }

        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ViewMembers window = obj as ViewMembers;

            if (window == null)
                return;

            window.OnFinished();
        }

        public event EventHandler Finished;

        /// <summary>
        /// Called when finished.
        /// </summary>
        public void OnFinished()
        {
            if (Finished != null)
                Finished(this, new EventArgs());
        }
    }
}
