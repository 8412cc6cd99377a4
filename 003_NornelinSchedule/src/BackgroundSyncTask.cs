/*
 * Runs a sync pass as a Windows background task, taking a deferral so the host waits for the
 * awaited work.
 */
using Windows.ApplicationModel.Background;
using Reader.Functional.SyncAPI;


namespace Nornelin.Schedule
{
    public sealed class BackgroundSyncTask : IBackgroundTask
    {
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            try
            {
                await new SyncApiManager().Synchronize(true);
            }
            catch
            {
            }
            finally
            {
                // Completed in finally so the task still ends when the sync throws.
                deferral.Complete();
            }
        }
    }
}
