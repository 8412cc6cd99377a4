/*
 * Keeps one shared list of actions: Schedule appends to it, and Run later executes them together
 * in the order they were added, then empties the list.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Launch
{
    public class ScheduledActionsManager
    {
        private static ScheduledActionsManager current = new ScheduledActionsManager();

        private List<Action> actions = new List<Action>();

        private bool isRunning = false;

        private ScheduledActionsManager()
        { }

        public static ScheduledActionsManager Current
        {
            get { return current; }
        }

        public void Schedule(Action action)
        {
            actions.Add(action);
        }

        public void Run()
        {
            // Stops a Run called from inside a running action from starting a second pass over the
            // same list.
            if (isRunning) return;

            isRunning = true;
            foreach (var action in actions)
                action();
            actions.Clear();
            isRunning = false;
        }
    }
}
