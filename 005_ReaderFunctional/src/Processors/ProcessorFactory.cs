using Reader.Functional.Objects;

namespace Reader.Functional.Processors
{
    public class ProcessorFactory
    {
        /// <summary>
        /// Detects and returns the specific implementation of the IProcessor interface that can process the given file.
        /// </summary>
        /// <param name="filePath">Path to a book.</param>
        /// <returns>A specific implementation of the IProcessor interface that can process the give file.</returns>
        public static IFormatProcessor GetProcessor(Formats format, string filePath)
        {
            // Any format not listed falls back to the FB2 parser instead of failing.
            switch (format)
            {
                case Formats.FB2:
                    return new FB2Processor(filePath);
                case Formats.EPUB:
                    return new EpubProcessor(filePath);
                case Formats.TXT:
                    return new TextProcessor(filePath);

                default:
                    return new FB2Processor(filePath);
            }
        }
    }
}
