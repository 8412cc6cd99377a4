/*
 * A titled, observable list of BookCover items with an untyped State slot for any object the
 * caller attaches; only Title raises a change.
 */
using System.Collections.ObjectModel;
using Nornelin.Common;

namespace Nornelin.DataModel.Objects
{
    public class LibraryGroup : BindableBase
    {
        private ObservableCollection<BookCover> _items = new ObservableCollection<BookCover>();
       
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public ObservableCollection<BookCover> Items
        {
            get { return _items; }
        }

        public object State { get; set;}
    }
}
