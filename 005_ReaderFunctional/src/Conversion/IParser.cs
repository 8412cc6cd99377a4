using System.Collections.Generic;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using Reader.Shared.Objects;

namespace Reader.Functional.Conversion
{
	/// <summary>
	/// Defines common methods that are to be implemented by the converter class of each E-book format
	/// </summary>
	public interface IParser
	{
		/// <summary>
		/// Gets the content items (from the specified input string).
		/// </summary>
		/// <param name="xml">XML string data</param>
		/// <param name="sectionStartIndex">Index of the first section in the input string (e.g. 5 for sections with index 5 and 6)</param>
		/// <param name="formatProcessor">Format processor</param>
		/// <returns>Returns collection of content items</returns>
		List<ContentItem> GetContent(string xml, int sectionStartIndex, IFormatProcessor formatProcessor);

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        string FilePath { get; set; }
        /// <summary>
        /// Gets or sets the chapter file path.
        /// </summary>
        /// <value>
        /// The chapter file path.
        /// </value>
        string ChapterFilePath { get; set; }
	}
}
