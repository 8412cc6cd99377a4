/*
 * Fields shared by the add and edit category requests: id and display name.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public abstract class CategoryRequestBase : ApiRequestBase
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }
    }
}
