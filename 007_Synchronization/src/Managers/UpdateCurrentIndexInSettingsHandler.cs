/*
 * Callback that records an integer index for a file path; SyncManager passes it on to SyncStorage.
 */
namespace Synchronization.Managers
{
    public delegate void UpdateCurrentIndexInSettingsHandler(string filePath, int index);
}
