/*
 * Hosts the task queue view: the TaskQueueManager becomes the DataContext before
 * InitializeComponent, so bindings in the markup resolve against it as soon as they are created.
 */
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.TaskQueue;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for TaskQueuePane.xaml
    /// </summary>
    public partial class TaskQueuePane : UserControl
    {
        public TaskQueuePane(TaskQueueManager taskManager)
        {
            DataContext = taskManager;
            InitializeComponent();
        }
    }
}
