/*
 * The membership pane: the roles and organizations the signed-in user belongs to on the Vivid
 * server, as the current workbook's service connector last synchronized them. The pane follows the
 * context manager, so switching to a workbook bound to another server shows that server's lists.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Shows the user's roles and organizations.
    /// </summary>
    public class Membership : UserControl
    {
        private readonly ContextManager _contextManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="Membership"/> class.
        /// </summary>
        /// <param name="contextManager">The context manager whose current service connector is shown.</param>
        public Membership(ContextManager contextManager)
        {
            _contextManager = contextManager;

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Roles" });
            panel.Children.Add(BoundList("MyRoles"));
            panel.Children.Add(new TextBlock { Text = "Organizations" });
            panel.Children.Add(BoundList("MyOrganizations"));
            Content = panel;

            _contextManager.CurrentContextChanged += ContextManager_CurrentContextChanged;
            ShowServiceConnector();
        }

        private void ContextManager_CurrentContextChanged(object sender, EventArgs e)
        {
            ShowServiceConnector();
        }

        /// <summary>
        /// Binds the lists to the current context's service connector, or to the default one when
        /// the context has none.
        /// </summary>
        private void ShowServiceConnector()
        {
            ContextItem context = _contextManager.CurrentContext;
            DataContext = context != null && context.ServiceConnector != null ? context.ServiceConnector : _contextManager.DefaultServiceConnector;
        }

        private static ListBox BoundList(string path)
        {
            var list = new ListBox { DisplayMemberPath = "Name" };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path));
            return list;
        }
    }
}
