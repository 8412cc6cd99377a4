namespace Nornelin.Api.Data
{
	/// <summary>
	/// Defines the Nornelin API specification version.
	/// </summary>
	public static class ApiVersion
	{
		/// <summary>
		/// Gets the version number.
		/// </summary>
		public const string Version = "0.7.3.0";
	}
}
