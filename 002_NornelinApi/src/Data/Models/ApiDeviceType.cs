namespace Nornelin.Api.Data.Models
{
	/// <summary>
	/// Defines device types.
	/// </summary>
	public enum ApiDeviceType : byte
	{
		/// <summary>
		/// Unknown device type.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Desktop device.
		/// </summary>
		Desktop,
		/// <summary>
		/// Tablet device.
		/// </summary>
		Tablet,
		/// <summary>
		/// Phone device.
		/// </summary>
		Phone,
	}
}
