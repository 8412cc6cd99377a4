/*
 * Sorts the submitted additions into added, updated and not-updated groups, each reported with its
 * server versions.
 */
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class PutAdditionResponse : ApiResponseBase
    {
        public IReadOnlyCollection<AdditionDescriptor> AddedAdditions { get; set; }
        public IReadOnlyCollection<AdditionDescriptor> UpdatedAdditions { get; set; }
        public IReadOnlyCollection<AdditionDescriptor> NotUpdatedAdditions { get; set; }
    }
}
