/*
 * Edits a book's shared fields, tagged with the client's local version.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class EditBookRequest : BookRequestBase
    {
        public LocalVersion Version { get; set; }
    }
}
