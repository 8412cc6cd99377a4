/*
 * Client-side category link: a category type and an optional id.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public sealed class CategoryDescriptorEditor
    {
        public ApiCategoryType Type { get; set; }

        public Guid? Id { get; set; }
    }
}
