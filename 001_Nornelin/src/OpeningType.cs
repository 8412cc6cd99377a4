/*
 * How content is opened: local file import (0), download (1) or local file (2).
 */
namespace Nornelin
{
    public enum OpeningType
    {
        LocalFileImport = 0,
        Download,
        LocalFile
    }
}
