/*
 * Plain holder for one cache entry: cached content items, cached image bytes and cached page info.
 */
using Client.ELNONIX.Objects;

namespace Reader.Functional.Objects
{
	public class CacheItem
	{
		public ContentItemCollection CachedItems
		{
			get;
			set;
		}

		public byte[] CachedImage
		{
			get;
			set;
		}

		public CachedPageInfo PageInfo
		{
			get;
			set;
		}
	}
}
