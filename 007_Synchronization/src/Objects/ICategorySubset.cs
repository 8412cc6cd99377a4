/*
 * Links a book to a category by its Id, together with an SKind value.
 */
using System;

namespace Synchronization.Objects
{
    public interface ICategorySubset
    {
        Guid? Id { get; set; }
        int SKind { get; set; }
    }
}
