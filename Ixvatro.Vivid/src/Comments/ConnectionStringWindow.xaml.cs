/*
 * Shows a connection's name and string through self-binding. Both values are set before
 * InitializeComponent, so bindings see them on load.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Vivid.Comments
{
    public partial class ConnectionStringWindow : Window
    {

        public ConnectionStringWindow()
            : this(null, null)
        {
        }

        public ConnectionStringWindow(string connectionName, string connectionString)
        {
            // The properties raise no change notification, so later assignments are not seen by
            // bindings.
            this.DataContext = this;
            this.ConnectionString = connectionString;
            this.ConnectionName = connectionName;

            InitializeComponent();
        }

        public string ConnectionString
        {
            get;
            set;
        }

        public string ConnectionName
        {
            get;
            set;
        }
    }
}
