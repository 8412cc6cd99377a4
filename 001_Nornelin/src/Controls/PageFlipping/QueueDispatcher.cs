/*
 * Runs page-turn actions one at a time, with at most two waiting. AddToPageTurningQueue enqueues
 * an action and tries to start it. Each action must end by calling CompletePageTurningExecution,
 * which clears the busy flag and starts the next queued action. Without that call, the queue stays
 * blocked.
 */
using System;
using System.Collections.Generic;

namespace Nornelin.Controls.PageFlipping
{
    public class QueueDispatcher
    {
        static QueueDispatcher current = new QueueDispatcher();
        public static QueueDispatcher Current { get { return current; } }

        List<Action> pageTurningOperations = new List<Action>();

        private QueueDispatcher() { }
        public void AddToPageTurningQueue(Action action) {
            // The list holds only pending actions, because the running one has already been
            // removed. A third request while two are pending is dropped without being queued.
            if (this.pageTurningOperations.Count < 2) {
                this.pageTurningOperations.Add(action);
                ExecutePageTurning();
            }
        }

        bool PageTurningInProgress { get; set; }
        public void CompletePageTurningExecution() {
            this.PageTurningInProgress = false;
            ExecutePageTurning();
        }

        void ExecutePageTurning() {
            if (this.pageTurningOperations.Count > 0 && !this.PageTurningInProgress) {
                this.PageTurningInProgress = true;
                var operation = this.pageTurningOperations[0];
                // The action is removed before it is invoked. An action that finishes
                // synchronously and calls CompletePageTurningExecution therefore starts the next
                // action instead of running itself again.
                this.pageTurningOperations.RemoveAt(0);
                operation.Invoke();
            }
        }
    }
}
