/*
 * Chooses a XAML data template for each store item, showing books with BookTemplate and all other
 * items with FolderTemplate.
 */
using Reader.Shared.Objects;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Stores
{
	public class StoreItemTemplateSelector : DataTemplateSelector
	{
		public DataTemplate BookTemplate
		{
			get;
			set;
		}

		public DataTemplate FolderTemplate
		{
			get;
			set;
		}

		protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
		{
			// Any ItemType other than Book falls through to FolderTemplate.
			return (item as IStoreItem).ItemType == StoreItemType.Book ? BookTemplate : FolderTemplate;
		}
	}
}
