using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace ActionTimelines
{
    /// <summary>
    /// Actions added from any thread, run on the main thread by UpdateActionQueue. Each update runs
    /// at most maxActionsPerUpdate actions and starts no new one after maxMillisecondsPerUpdate, so
    /// a long queue is spread over frames; nothing is dropped.
    /// </summary>
    public class ActionQueue
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly int maxActionsPerUpdate;
        private readonly int maxMillisecondsPerUpdate;

        public ActionQueue(int maxActionsPerUpdate, int maxMillisecondsPerUpdate)
        {
            this.maxActionsPerUpdate = maxActionsPerUpdate;
            this.maxMillisecondsPerUpdate = maxMillisecondsPerUpdate;
        }

        public void Add(Action action)
        {
            queue.Enqueue(action);
        }

        public void UpdateActionQueue()
        {
            var watch = Stopwatch.StartNew();
            for (int i = 0; i < maxActionsPerUpdate && watch.ElapsedMilliseconds < maxMillisecondsPerUpdate; i++)
            {
                if (!queue.TryDequeue(out var action)) return;
                action();
            }
        }
    }
}
