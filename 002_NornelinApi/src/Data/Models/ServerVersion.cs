/*
 * Server version stamp made of a modification time and a Guid; ServerDescriptor adds the id of the
 * stamped item.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class ServerVersion
    {
        public DateTimeOffset ModifiedUtc { get; set; }

        public Guid Version { get; set; }
    }

    public sealed class ServerDescriptor : ServerVersion
    {
        public Guid Id { get; set; }
    }

}
