/*
 * Holds one note: its identifiers, its text and its source file.
 */
namespace Reader.Shared.Objects
{
    public class NoteItem
    {
        public string NoteId { get; set; }
        public string NoteIdText { get; set; }
        public string NoteText { get; set; }
        public string SourceFile { get; set; }
    }
}
