namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines an order field when querying books.
	/// </summary>
	public enum BookOrderField : byte
	{
		/// <summary>
		/// Order by the time books were originally created.
		/// </summary>
		CreatedUtc = 0,
		/// <summary>
		/// Order by the time books were last modified.
		/// </summary>
		ModifiedUtc = 1,
		/// <summary>
		/// Order by the time books were last opened.
		/// </summary>
		OpenedUtc = 2,
		/// <summary>
		/// Order by book titles.
		/// </summary>
		Title = 3,
		/// <summary>
		/// Order by book authors.
		/// </summary>
		Author = 4,
	}
}
