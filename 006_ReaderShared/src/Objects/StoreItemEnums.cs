/*
 * Content formats of store items and kinds of catalog entries, numbered from zero.
 */
namespace Reader.Shared.Objects
{
    public enum StoreContentType : int
    {
        Unknown,
        Zip,
        Epub,
        Fb2,
        Txt
    }

    public enum StoreItemType : int
    {
        Book,
        Category,
        None
    }
}
