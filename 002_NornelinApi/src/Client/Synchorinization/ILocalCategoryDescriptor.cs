using System;
using Nornelin.Api.Data.Models;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Links a book to a category by type; Id is meant only for custom categories.
	/// </summary>
	public interface ILocalCategoryDescriptor
	{
		/// <summary>
		/// Gets or sets the type of the category.
		/// </summary>
		ApiCategoryType Type { get; set; }
		/// <summary>
		/// Gets or sets the id of the category, or null if <see cref="ApiCategoryType.Custom"/> is not specified.
		/// </summary>
		Guid? Id { get; set; }
	}
}
