namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Defines editor modes.
	/// </summary>
	public enum EditorMode
	{
		/// <summary>
		/// No data or partial data is being edited.
		/// </summary>
		Adding,
		/// <summary>
		/// Full data is being edited.
		/// </summary>
		Editing
	}
}
