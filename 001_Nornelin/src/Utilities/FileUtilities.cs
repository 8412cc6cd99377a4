using System.IO;
using Reader.Functional.Objects;

namespace Nornelin.Utilities
{
    public static class FileUtilities
    {
        /// <summary>
        /// The book format by the file's extension, in any letter case; NONE for any other.
        /// </summary>
        public static Formats GetFormat(string filePath)
        {
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".fb2":
                    return Formats.FB2;
                case ".epub":
                    return Formats.EPUB;
                case ".txt":
                    return Formats.TXT;
                default:
                    return Formats.NONE;
            }
        }
    }
}
