/*
 * Attaches the reader component's input handlers to its elements by connection id, and declares
 * nested helper types for animation details, text selection and page regions. A book shelf
 * template selector in the same file picks a data template from flags on each item.
 */
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Controls.Curl
{
	public sealed partial class ReaderComponent
	{
		/// <summary>
		/// Id 1 receives the tap handler and all three manipulation handlers, id 2 only a tap
		/// handler, and ids 3 and 4 share the same edge handlers. An unknown id attaches nothing.
		/// </summary>
		public void Connect(int connectionId, object target)
		{
			Windows.UI.Xaml.UIElement element;
			switch (connectionId)
			{
				case 1:
					element = (Windows.UI.Xaml.UIElement)target;
					element.Tapped += this.MainGridTappedHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationStarted += this.ManipulationStartedHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationDelta += this.ManipulationDeltaHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationCompleted += this.ManipulationCompletedHandler;
					break;
				case 2:
					element = (Windows.UI.Xaml.UIElement)target;
					element.Tapped += this.SelectionTappedHandler;
					break;
				case 3:
					element = (Windows.UI.Xaml.UIElement)target;
					element.Tapped += this.SelectionEdgeTappedHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationCompleted += this.SelectionEdgeManipulationCompletedHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationDelta += this.SelectionEdgeManipulationDeltaHandler;
					break;
				case 4:
					element = (Windows.UI.Xaml.UIElement)target;
					element.Tapped += this.SelectionEdgeTappedHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationCompleted += this.SelectionEdgeManipulationCompletedHandler;
					element = (Windows.UI.Xaml.UIElement)target;
					element.ManipulationDelta += this.SelectionEdgeManipulationDeltaHandler;
					break;
			}
			// Set after every call, including calls whose id matches no case.
			this._contentLoaded = true;
		}

		/// <summary>
		/// Takes a percent and returns a double; AnimationDetails stores one as its
		/// PositionDefiningFunction.
		/// </summary>
		private delegate double PositionDefiningHandler(double percent);

		/// <summary>
		/// Bundles a target DependencyObject, a property name held in TartgetProperty, and a
		/// PositionDefiningHandler.
		/// </summary>
		private class AnimationDetails
		{
            public string TartgetProperty { get; set; }

            public DependencyObject Target { get; set; }

            public ReaderComponent.PositionDefiningHandler PositionDefiningFunction { get; set; }
		}

		public delegate void IndexChangedHandler(int index);

		/// <summary>
		/// Holds selected text together with a list of TextBlocks; the constructor sets that list
		/// to empty rather than null.
		/// </summary>
		private class SelectionObject
		{
            public string Text { get; set; }

			public List<TextBlock> SelectedItems { get; set; }

			public SelectionObject()
			{
				this.SelectedItems = new List<TextBlock>();
			}
		}

		/// <summary>
		/// None = 2 marks neither the left nor the right page.
		/// </summary>
		private enum BookRegions
		{
			LeftPage = 0,
			RightPage = 1,
			None = 2
		}
	}
}

namespace Nornelin.Common
{
	public class BookShelfTemplateSelector : DataTemplateSelector
	{
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate FirstItemTemplate { get; set; }

        public DataTemplate AdditionalActionTemplate { get; set; }

		/// <summary>
		/// Checks run in order. A null or non-IDataItem item gets DefaultTemplate. A non-null
		/// CustomTemplate takes precedence over IsHeader. A header item gets FirstItemTemplate, and
		/// anything else gets DefaultTemplate.
		/// </summary>
		protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
		{
			Nornelin.DataModel.Objects.IDataItem dataItem = item as Nornelin.DataModel.Objects.IDataItem;
			if (dataItem == null)
			{
				return this.DefaultTemplate;
			}
			if (dataItem.CustomTemplate != null)
			{
				return dataItem.CustomTemplate;
			}
			if (dataItem.IsHeader)
			{
				return this.FirstItemTemplate;
			}
			return this.DefaultTemplate;
		}
	}
}
