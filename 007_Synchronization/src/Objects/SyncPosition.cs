using System;
using Nornelin.Api.Client.Synchorinization;

namespace Synchronization.Objects
{
    /// <summary>
    /// The reading position of a synchronized book.
    /// </summary>
    public class SyncPosition : ILocalPosition
    {
        public long Value { get; set; }
        public bool IsDirty { get; set; }
        public bool IsDeleted { get; set; }
        public DateTimeOffset? LocalModifiedUtc { get; set; }
        public Guid? Version { get; set; }
        public DateTimeOffset? CreatedUtc { get; set; }
        public DateTimeOffset? ModifiedUtc { get; set; }
    }
}
