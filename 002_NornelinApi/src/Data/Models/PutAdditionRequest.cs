/*
 * A batch of per-book position and bookmark edits to store.
 */
using System.Collections.Generic;


namespace Nornelin.Api.Data.Models
{
    public sealed class PutAdditionRequest : ApiRequestBase
    {
        public IReadOnlyCollection<AdditionEditor> Additions { get; set; }
    }
}
