using System;
using Nornelin.Api.Client.Synchorinization;

namespace Synchronization.Objects
{
    /// <summary>
    /// A user category as the synchronization sees it.
    /// </summary>
    public class SyncCategory : ILocalCategory
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsDirty { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset? LocalModifiedUtc { get; set; }
        public Guid? Version { get; set; }
        public DateTimeOffset? CreatedUtc { get; set; }
        public DateTimeOffset? ModifiedUtc { get; set; }
    }
}
