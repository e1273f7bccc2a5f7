/*
 * Keeps actions in time order and runs them when polled with a current time. Elements with equal
 * times share one group. Each call to TryInvokeNext fires at most one group, so a caller that
 * wants every due action must call it until it returns false.
 */
namespace ActionTimelines
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ActionTimeline
    {
        /// <summary>
        /// Keys are invocation times in ascending order, and each list keeps its elements in the
        /// order they were added. Negative times sort first and fire on the first poll.
        /// </summary>
        SortedDictionary<float, List<ITimelineElement>> dict;
        public ActionTimeline()
        {
            dict = new SortedDictionary<float, List<ITimelineElement>>();
        }

        public void Add(Action a, float time)
        {
            DefaultTimelineElement element = new DefaultTimelineElement(a, time);
            Add(element);
        }

        public void Add(ITimelineElement element)
        {
            float currTime = element.InvocationTime;

            dict.TryGetValue(currTime, out var lst);
            if (lst != null)
            {
                lst.Add(element);
            }
            else
            {
                lst = new List<ITimelineElement>();
                lst.Add(element);
                dict.Add(currTime, lst);
            }
        }

        public bool TryInvokeNext(float currTime)
        {
            if (dict.Count == 0) return false;
            var first = dict.First();

            if (first.Key <= currTime)
            {
                // The group is removed before its actions run. An action can then add new
                // elements, even at this same time, without changing the list being enumerated,
                // and those land in a new group for a later call.
                dict.Remove(first.Key);
                foreach (var element in first.Value)
                {
                    element.ActionBody();
                }

                return true;
            }

            return false;
        }

        public void Clear()
        {
            dict.Clear();
        }
    }
}
