using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Synchronization.Objects
{
    /// <summary>
    /// One entry of the sync log, kept in SyncLog.xml.
    /// </summary>
    public class SyncLog
    {
        public bool Success { get; set; }
        public DateTime SynchronizationAttemptedAt { get; set; }
        public string ErrorsInfo { get; set; }
        public LogType ErrorType { get; set; }

        public enum LogType
        {
            NotSpecified,
            ApplicationError,
            Sync,
            GetFile,
            Other
        }
    }

    [XmlRoot("SyncLogs")]
    public class SyncLogCollection : List<SyncLog>
    {
    }
}
