using System;
using Nornelin.Api.Client.Synchorinization;
using Nornelin.Api.Data.Models;

namespace Synchronization.Objects
{
    /// <summary>
    /// Links a synchronized book to a category.
    /// </summary>
    public class SyncCategoryDescriptor : ILocalCategoryDescriptor
    {
        public ApiCategoryType Type { get; set; }
        public Guid? Id { get; set; }
    }
}
