/*
 * Pairs an action with the time it is meant to run: the interface exposes both, and the default
 * element wraps a delegate.
 */
using System;

namespace ActionTimelines
{
    public interface ITimelineElement
    {
        float InvocationTime { get; }
        void ActionBody();
    }

    public class DefaultTimelineElement : ITimelineElement
    {
        private readonly Action action;

        public float InvocationTime { get; private set; }

        public DefaultTimelineElement(Action action, float time)
        {
            this.action = action;
            InvocationTime = time;
        }

        public void ActionBody()
        {
            action();
        }
    }
}
