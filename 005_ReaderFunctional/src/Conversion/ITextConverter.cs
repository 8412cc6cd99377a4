using System.Text;

namespace Reader.Functional.Conversion
{
	/// <summary>
	/// It defines convertion methods
	/// </summary>
	public interface ITextConverter
	{
		/// <summary>
		/// Turns raw bytes into text using the given encoding.
		/// </summary>
		string GetText(byte[] data, Encoding encoding);

		string GetText(string data);
	}
}
