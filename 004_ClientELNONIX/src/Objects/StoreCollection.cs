/*
 * Observable list of Store objects, serialized under the XML root Stores.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Client.ELNONIX.Objects
{
    [XmlRootAttribute( "Stores" )]
    public class StoreCollection : ObservableCollection<Store>
    {
        /// <summary>
        /// Matches on Id rather than on reference, returning the position of the first match or -1.
        /// </summary>
        public int IndexOf(Store store)
        {
            Store[] items = this.Where(item => item.Id.Equals(store.Id)).ToArray();
            if (items.Count() > 0)
            {
                return base.IndexOf(items[0]);
            }
            else return -1;
        }
    }
}
