/*
 * Numeric bookmark kinds starting at 1, so zero matches no named kind.
 */
namespace Synchronization.Objects
{
	public enum BookMarkType
	{
        Chapter = 1,
		Bookmark = 2,
		Highlight = 3
	}
}
