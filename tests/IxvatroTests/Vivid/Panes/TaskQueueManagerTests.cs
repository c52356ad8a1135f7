/*
 * Tests the add-in's task queue, which the member loads go through: tasks submitted to the queue
 * the add-in makes run one after the other in the order they came, the list the task queue pane
 * shows holds the tasks waiting or running, a task cancelled before its turn is skipped, and a
 * failing task does not stop the ones behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixvatro.Vivid.TaskQueue;
using Xunit;

namespace IxvatroTests.Vivid.Panes
{
    public class TaskQueueManagerTests
    {
        [Fact]
        public void JobsRunInTurnWhileThePaneListsThoseNotDone()
        {
            // The add-in makes its queue with 0 (VividAddIn.InitializeControlsForPanes). Off a UI
            // thread the list is changed at once rather than posted.
            SynchronizationContext.SetSynchronizationContext(null);
            var queue = new TaskQueueManager(0);
            var gate = new ManualResetEventSlim();
            var log = new List<string>();
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();

            var first = queue.SubmitTask(a => { gate.Wait(); lock (log) log.Add("load " + a); }, "Year", "Loading Members: Year", a => { lock (log) log.Add("shown " + a); }, CancellationToken.None);
            var second = queue.SubmitTask(a => { lock (log) log.Add("load " + a); }, "Month", "On Demand: Month", null, cancelled.Token);
            var third = queue.SubmitTask(a => { lock (log) log.Add("load " + a); }, "City", null, null, CancellationToken.None);

            Assert.Equal(new[] { "Loading Members: Year", "On Demand: Month", "Task" }, queue.PendingTasks.ToArray());
            Thread.Sleep(100);
            Assert.Empty(log);

            gate.Set();
            Assert.True(Task.WaitAll(new[] { first, second, third }, 5000));
            Assert.Equal(new[] { "load Year", "shown Year", "load City" }, log);
            Assert.Empty(queue.PendingTasks);
        }

        [Fact]
        public void AFailingJobLeavesTheListAndTheNextJobStillRuns()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var queue = new TaskQueueManager(0);
            bool nextRan = false;

            var failing = queue.SubmitTask(a => { throw new InvalidOperationException("cube gone"); }, null, "Loading Members: Year", null, CancellationToken.None);
            var next = queue.SubmitTask(a => nextRan = true, null, "Loading Members: City", null, CancellationToken.None);

            Assert.True(next.Wait(5000));
            Assert.True(nextRan);
            Assert.Equal("cube gone", Assert.Throws<AggregateException>(() => failing.Wait()).InnerException.Message);
            Assert.Empty(queue.PendingTasks);
        }
    }
}
