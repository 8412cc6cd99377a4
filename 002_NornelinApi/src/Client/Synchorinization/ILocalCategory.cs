using System;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// A category the user can add, rename or delete on the server.
	/// </summary>
	public interface ILocalCategory : ILocalModel
	{
		/// <summary>
		/// Gets or sets the category id.
		/// </summary>
		Guid Id { get; set; }
		/// <summary>
		/// Gets or sets the display name of this category.
		/// </summary>
		string DisplayName { get; set; }
	}
}
