namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines an order direction.
	/// </summary>
	public enum OrderDirection : byte
	{
		/// <summary>
		/// Indicates ascending order.
		/// </summary>
		Ascending = 0,
		/// <summary>
		/// Indicates descending order.
		/// </summary>
		Descending = 1
	}
}
