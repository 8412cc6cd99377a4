using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.Common
{
	/// <summary>
	/// Base of the app's pages and flyouts. When a frame navigates to the page, LoadState gets the
	/// navigation parameter and the state the page saved earlier (null on a new visit); when it
	/// navigates away, SaveState fills the state, which SuspensionManager keeps per frame.
	/// </summary>
	public class LayoutAwarePage : Page
	{
		private string _pageKey;

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			var frameState = SuspensionManager.SessionStateForFrame(this.Frame);
			_pageKey = "Page-" + this.Frame.BackStackDepth;
			if (e.NavigationMode == NavigationMode.New)
			{
				// A new page ahead of the others drops the state of the pages that were ahead.
				int index = this.Frame.BackStackDepth;
				while (frameState.Remove("Page-" + index))
					index++;
				LoadState(e.Parameter, null);
			}
			else
			{
				object pageState;
				frameState.TryGetValue(_pageKey, out pageState);
				LoadState(e.Parameter, pageState as Dictionary<string, object>);
			}
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			var pageState = new Dictionary<string, object>();
			SaveState(pageState);
			SuspensionManager.SessionStateForFrame(this.Frame)[_pageKey] = pageState;
		}

		protected virtual void LoadState(object navigationParameter, Dictionary<string, object> pageState)
		{
		}

		protected virtual void SaveState(Dictionary<string, object> pageState)
		{
		}

		/// <summary>
		/// Goes back, or to the start page when there is nothing to go back to.
		/// </summary>
		protected void GoBackOrHome()
		{
			if (this.Frame.CanGoBack)
				this.Frame.GoBack();
			else
				this.Frame.Navigate(typeof(GroupedItemsPage), "AllGroups");
		}
	}
}
