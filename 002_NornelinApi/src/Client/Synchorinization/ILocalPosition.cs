namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// The reading position of one book, stored as a document offset.
	/// </summary>
	public interface ILocalPosition : ILocalModel
	{
		/// <summary>
		/// Gets or sets the position.
		/// </summary>
		long Value { get; set; }
	}
}
