using System.IO;
using System.Threading.Tasks;

namespace Synchronization.Objects
{
	/// <returns>
    /// Opened stream
    /// </returns>
    /// <param name="filePath">
    /// File path
    /// </param>
    public delegate Task<Stream> FileOpeningHandler(string filePath);
}
