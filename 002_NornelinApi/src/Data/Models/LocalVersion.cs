/*
 * Client-side version stamp made of a local modification time and an optional Guid version;
 * LocalDescriptor adds the id of the item it stamps.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class LocalVersion
    {
        public DateTimeOffset LocalModifiedUtc { get; set; }

        public Guid? Version { get; set; }
    }

    public sealed class LocalDescriptor : LocalVersion
    {
        public Guid Id { get; set; }
    }
}
