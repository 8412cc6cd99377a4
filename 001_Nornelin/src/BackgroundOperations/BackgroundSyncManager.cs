/*
 * A singleton that registers or removes one background task, identified by its name among all
 * registrations. EnableBackgroundSync first unregisters any existing task with that name, so
 * repeated calls leave a single registration. It then picks a trigger from the app's background
 * access status: a repeating 15-minute time trigger when real-time connectivity is allowed,
 * otherwise a trigger that fires each time internet becomes available. Both cases get an
 * internet-available condition, and registration errors are shown as a notification instead of
 * being thrown.
 */
using System;
using System.Linq;
using Windows.ApplicationModel.Background;
using Nornelin.Notifications;

namespace Nornelin.BackgroundOperations
{
    public class BackgroundSyncManager
    {
        private const string TaskName = "ScheduledAgent";

        private BackgroundSyncManager()
        {

        }

        private static readonly BackgroundSyncManager _current = new BackgroundSyncManager();

        public static BackgroundSyncManager Current
        {
            get { return _current; }
        }

        public void EnableBackgroundSync()
        {
            try
            {
                var task = FindRegisteredTask();
                if (task != null)
                {
                    // Passing false lets an instance that is already running finish rather than
                    // cancelling it.
                    task.Unregister(false);
                }

                var builder = new BackgroundTaskBuilder();
                builder.Name = TaskName;
                builder.TaskEntryPoint = "Nornelin.Schedule.BackgroundSyncTask";

                IBackgroundTrigger trigger;
                var currentAccessStatus = BackgroundExecutionManager.GetAccessStatus();
                if (currentAccessStatus == BackgroundAccessStatus.AllowedMayUseActiveRealTimeConnectivity || currentAccessStatus == BackgroundAccessStatus.AllowedWithAlwaysOnRealTimeConnectivity)
                {
                    // Fifteen minutes is the shortest interval TimeTrigger accepts; false makes it
                    // repeat instead of firing once.
                    trigger = new TimeTrigger(15, false); 
                }
                else
                {
                    trigger = new SystemTrigger(SystemTriggerType.InternetAvailable, false); 
                }
                builder.SetTrigger(trigger);

                // Even when the trigger fires, the task runs only while internet access is
                // available.
                builder.AddCondition(new SystemCondition(SystemConditionType.InternetAvailable));

                builder.Register();
            }
            catch (Exception ex)
            {

                new NotificationsManager().ShowNotification("Failed to register the background task. Error details: " + ex.Message);
            }
        }

        public void DisableBackgroundSync()
        {
            var task = FindRegisteredTask();
            if (task != null)
            {
                task.Unregister(false);
            }
        }

        private IBackgroundTaskRegistration FindRegisteredTask()
        {
            // Returns null when no registration has this name; only the first match is used.
            return (from task in BackgroundTaskRegistration.AllTasks
                    where task.Value.Name == TaskName
                    select task.Value).FirstOrDefault();
        }

    }
}
