/*
 * Runs the add-in's long jobs, such as loading the members of a hierarchy from the cube, on
 * background threads, and lists the jobs that are waiting or running for the task queue pane.
 * A job is an action with one argument, a caption for the list, an optional action run with the
 * same argument once it is done, and a cancellation token: a job cancelled before it starts is
 * skipped. With 0 given to the constructor the jobs run one after the other in the order they
 * were submitted, as the add-in's jobs share a pivot table's cube connection; a larger number
 * lets up to that many run at once.
 * Changes to the list are posted to the thread that created the manager, so a WPF list can bind
 * to it.
 */
namespace Ixvatro.Vivid.TaskQueue
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Queue of background jobs with the captions of those not finished yet.
    /// </summary>
    public class TaskQueueManager
    {
        /// <summary>
        /// Null when the number of running jobs is not capped.
        /// </summary>
        private readonly SemaphoreSlim _runningSlots;

        /// <summary>
        /// The context of the creating thread, or null outside a UI thread; the list is then
        /// changed directly.
        /// </summary>
        private readonly SynchronizationContext _listContext;

        /// <summary>
        /// The last job submitted, which the next one follows when jobs run one at a time.
        /// </summary>
        private Task _lastTask = Task.FromResult(0);

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskQueueManager"/> class.
        /// </summary>
        /// <param name="maximumRunningTasks">How many jobs may run at once; 0 runs them one at a time.</param>
        public TaskQueueManager(int maximumRunningTasks)
        {
            if (maximumRunningTasks > 0)
            {
                _runningSlots = new SemaphoreSlim(maximumRunningTasks);
            }

            _listContext = SynchronizationContext.Current;
            PendingTasks = new ObservableCollection<string>();
        }

        /// <summary>
        /// Gets the captions of the jobs that are waiting or running, oldest first.
        /// </summary>
        public ObservableCollection<string> PendingTasks { get; private set; }

        /// <summary>
        /// Queues a job and returns the task that runs it.
        /// </summary>
        /// <param name="action">The job.</param>
        /// <param name="argument">The argument handed to the job and to the completion action.</param>
        /// <param name="caption">The text listed while the job waits or runs; null lists "Task".</param>
        /// <param name="completed">Run with the argument after the job, or null.</param>
        /// <param name="cancellationToken">Cancels the job if it has not started yet.</param>
        public Task SubmitTask(Action<object> action, object argument, string caption, Action<object> completed, CancellationToken cancellationToken)
        {
            string listedCaption = caption ?? "Task";
            ChangeList(() => PendingTasks.Add(listedCaption));

            Action<Task> run = previous =>
            {
                if (_runningSlots != null)
                {
                    _runningSlots.Wait();
                }

                try
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        action(argument);
                        if (completed != null)
                        {
                            completed(argument);
                        }
                    }
                }
                finally
                {
                    if (_runningSlots != null)
                    {
                        _runningSlots.Release();
                    }

                    ChangeList(() => PendingTasks.Remove(listedCaption));
                }
            };

            if (_runningSlots != null)
            {
                return Task.Factory.StartNew(() => run(null), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }

            lock (this)
            {
                _lastTask = _lastTask.ContinueWith(run, CancellationToken.None, TaskContinuationOptions.LongRunning, TaskScheduler.Default);
                return _lastTask;
            }
        }

        private void ChangeList(Action change)
        {
            if (_listContext == null)
            {
                lock (PendingTasks)
                {
                    change();
                }
            }
            else
            {
                _listContext.Post(state => change(), null);
            }
        }
    }
}
