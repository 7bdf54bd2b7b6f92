/*
 * Holds named events in memory: listeners are kept in a list per name, and SendEvent calls each
 * listener of that name with the argument.
 */
using System;
using System.Collections.Generic;

namespace GameCore
{
    /// <summary>
    /// Named game events: SendEvent reaches every listener of that name.
    /// </summary>
    public class EventManager
    {
        private Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();

        public void AddListener(string name, Action<object> listener)
        {
            if (!listeners.ContainsKey(name))
            {
                listeners[name] = new List<Action<object>>();
            }
            // The same listener may be added twice and then runs twice, and RemoveListener takes
            // out one copy.
            listeners[name].Add(listener);
        }

        public void RemoveListener(string name, Action<object> listener)
        {
            if (listeners.ContainsKey(name))
            {
                listeners[name].Remove(listener);
            }
        }

        public void SendEvent(string name, object arg = null)
        {
            UnityEngine.Debug.Log("[EventManager] " + name);
            // An event with no listeners is only logged.
            if (!listeners.ContainsKey(name))
            {
                return;
            }
            // A copy of the list is walked so that listeners may remove themselves while the event
            // is being sent, as WaitForGameEvent does.
            foreach (Action<object> listener in listeners[name].ToArray())
            {
                listener(arg);
            }
        }
    }
}
