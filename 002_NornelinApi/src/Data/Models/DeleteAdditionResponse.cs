/*
 * Server versions for the additions affected by a delete.
 */
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public sealed class DeleteAdditionResponse : ApiResponseBase
    {
        public IReadOnlyCollection<AdditionDescriptor> Additions { get; set; }
    }
}
