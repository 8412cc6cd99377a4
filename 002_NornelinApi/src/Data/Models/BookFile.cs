/*
 * Pairs a book's content stream with its file name.
 */
using System.IO;

namespace Nornelin.Api.Data.Models
{
    public sealed class BookFile
    {
        public Stream Stream { get; set; }
        public string FileName { get; set; }
    }
}
