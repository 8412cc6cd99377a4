/*
 * Keeps one shared, process-wide list of BookImportManager objects and lets callers add and remove
 * entries by Id. The nested collection treats two managers with the same Id as the same entry, so
 * Add never stores an Id twice.
 */
using System.Collections.Generic;
using Reader.Functional.Objects;

namespace Nornelin.BooksManagement
{
    public class BookImportManagerFactory
    {

		#region Singleton Implementation

		static BookImportManagerFactory current = new BookImportManagerFactory();
		private BookImportManagerFactory()
		{
			 
		}

		public static BookImportManagerFactory Current
		{
			get{ return current;  }
		}

		#endregion

		BookImportManagerCollection managers = new BookImportManagerCollection();

		public BookImportManagerCollection GetActiveManagers()
		{
			return managers;
		}

		public void Add(BookImportManager manager)
		{
		 // A manager whose Id is already listed is ignored, even if it is a different instance.
		 if(managers.IndexOf(manager) == -1)
			 managers.Add(manager);
		}

		public void Remove(BookImportManager manager)
		{
			managers.Remove(manager);
		}

		public class BookImportManagerCollection : List<BookImportManager>
		{
			public int IndexOf(BookImportManager item)
			{
				for (int x = 0; x < Count; x++)
				{
					// Compares Ids rather than references, so any instance carrying a listed Id
					// counts as present.
					if (this[x].Id.Equals(item.Id))
						return x;
				}

				return -1;
			}

			public bool Remove(BookImportManager item)
			{
				// Removes only the first entry with a matching Id and returns false when none
				// matches.
				var index = IndexOf(item);

				if (index == -1)
					return false;
				
				RemoveAt(index);
				return true;
			}
		}
	}
}
