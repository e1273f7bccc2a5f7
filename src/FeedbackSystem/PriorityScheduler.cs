/*
 * Tasks wait in one blocking collection that worker threads drain; the threads start when the
 * first task is queued, and a task never runs inline on the caller's thread, so each one waits in
 * the queue.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FeedbackSystem
{
    /// <summary>
    /// Runs its tasks on background threads of the given priority, one thread per processor.
    /// </summary>
    public class PriorityScheduler : TaskScheduler
    {
        public static readonly PriorityScheduler Lowest = new PriorityScheduler(ThreadPriority.Lowest);

        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        private readonly ThreadPriority priority;
        private Thread[] threads;

        public PriorityScheduler(ThreadPriority priority)
        {
            this.priority = priority;
        }

        public override int MaximumConcurrencyLevel { get { return System.Environment.ProcessorCount; } }

        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
            // Checked once without the lock and again inside it, so concurrent first calls start
            // only one set of threads; threads is assigned only after all of them have started.
            if (threads != null) return;
            lock (tasks)
            {
                if (threads != null) return;
                var started = new Thread[MaximumConcurrencyLevel];
                for (int i = 0; i < started.Length; i++)
                {
                    started[i] = new Thread(() =>
                    {
                        // Each worker blocks until a task is available, runs it, then waits for
                        // the next.
                        foreach (var t in tasks.GetConsumingEnumerable()) TryExecuteTask(t);
                    }) { Name = "PriorityScheduler " + priority, Priority = priority, IsBackground = true };
                    started[i].Start();
                }
                threads = started;
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks.ToArray();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }
    }
}
