namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines addition put modes.
	/// </summary>
	public enum PutAdditionMode : byte
	{
		/// <summary>
		/// Indicates that additions are merged with existing ones.
		/// </summary>
		Merge = 0,
		/// <summary>
		/// Indicates that additions replace existing ones.
		/// </summary>
		Replace = 1,
	}
}
