namespace Reader.Functional.Objects
{
    /// <summary>
    /// Represents types of supported E-book formats.
    /// </summary>
    public enum Formats
    {
        /// <summary>
        /// Plain text, handled by TextConverter.
        /// </summary>
        TXT,
        FB2,
        EPUB,
        NONE,
        FB2Zip
    }
}
