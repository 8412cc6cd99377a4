namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines group types.
	/// </summary>
	public enum ApiCategoryType
	{
		/// <summary>
		/// Reserved for testing purposes. No group has this type.
		/// </summary>
		Test = 0,
		/// <summary>
		/// Read group.
		/// </summary>
		Read = 1,
		/// <summary>
		/// To Read group.
		/// </summary>
		ToRead = 2,
		/// <summary>
		/// Reading group.
		/// </summary>
		Reading	= 3,
		/// <summary>
		/// User group.
		/// </summary>
		Custom = 255
	}
}
