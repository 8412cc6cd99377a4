/*
 * Prompts for a page number inside a Popup: the caller sets LastPageNumber, the user types, and
 * the flyout raises PageNumberSelected with the parsed number, then closes the popup. KeyUpHandler
 * keeps the box digits-only and enables Go only for 1 to LastPageNumber. Any popup close raises
 * ScreenHidden.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using System.Runtime.InteropServices.WindowsRuntime;


namespace Nornelin.Search
{
	public sealed partial class GoToFlyout : Nornelin.Common.LayoutAwarePage
	{
		public GoToFlyout()
		{
			InitializeComponent();
			Loaded += LoadedHandler;
		}

		#region Fields

		int lastPageNumber = 0;
		/// <summary>
		/// Last accepted digits-only or empty text, restored when a keystroke breaks that rule.
		/// </summary>
		string previousText;

		#endregion Fields


		#region Event Handlers

		void LoadedHandler(object sender, RoutedEventArgs e)
		{
			// Looks up the hosting Popup so that its closing is reported as ScreenHidden.
			Popup popup = this.Parent as Popup;

			popup.Closed += PopupClosedHandler;
		}

		protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState) { }

		void PopupClosedHandler(object sender, object e)
		{
			this.OnScreenHidden();
		}

		public event EventHandler ScreenHidden;
		private void OnScreenHidden()
		{
			if (this.ScreenHidden != null)
			{
				ScreenHidden(this, EventArgs.Empty);
			}
		}

        protected override void SaveState(Dictionary<String, Object> pageState) { }

		#endregion Event Handlers


		#region Properties

		/// <summary>
		/// Setting it appends the value to the caption and focuses the entry box; KeyUpHandler uses
		/// it as the upper page limit.
		/// </summary>
		public int LastPageNumber
		{
			set
			{
				this.lastPageNumber = value;
				this.captionBlock.Text += " " + this.lastPageNumber;
				this.pageTextBox.Focus(FocusState.Pointer);
			}
			get
			{
				return this.lastPageNumber;
			}
		}

		#endregion Properties


		#region Publication

		public event EventHandler<int> PageNumberSelected;
		private void OnPageNumberSelected(int number)
		{
			if (this.PageNumberSelected != null)
			{
				this.PageNumberSelected(this, number);
			}
		}

		private void GoToButtonClickHandler(object sender, RoutedEventArgs e)
		{
			this.PerformGoTo();
		}

		private void PerformGoTo()
		{
			int pageNumber = 0;
			// Unparsable or empty text leaves pageNumber at 0, which is still published.
			int.TryParse(this.pageTextBox.Text, out pageNumber);
			this.OnPageNumberSelected(pageNumber);
			this.ClosePopup();
		}

		private void BackClickedHandler(object sender, RoutedEventArgs e)
		{
			this.ClosePopup();
		}

		private void ClosePopup()
		{
			Popup popup = this.Parent as Popup;

			if (popup != null)
			{
				popup.IsOpen = false;
			}
		}

		private void KeyUpHandler(object sender, KeyRoutedEventArgs e)
		{
			// Non-Enter keys are filtered: text like "12a" is replaced by the last accepted text,
			// "12".
			if (e.Key != Windows.System.VirtualKey.Enter)
			{
				if (new Regex("^[0-9]+$").IsMatch((sender as TextBox).Text) || String.IsNullOrEmpty((sender as TextBox).Text))
				{
					this.previousText = (sender as TextBox).Text;
				}
				else
				{
					(sender as TextBox).Text = this.previousText;
				}
			}

			int pageNumber = 0;
			int.TryParse(this.pageTextBox.Text, out pageNumber);

			// With LastPageNumber 120, "45" enables Go, "0" or "130" disables it, and Enter on
			// "45" navigates; Enter on an out-of-range number only disables Go.
			if (pageNumber < 1 || pageNumber > this.LastPageNumber)
			{
                this.buttonGoTo.IsEnabled = false;
			}
			else if (e.Key != Windows.System.VirtualKey.Enter)
			{
				this.buttonGoTo.IsEnabled = true;
			}
			else
			{
				this.PerformGoTo();
			}

			e.Handled = true;
		}

		#endregion Publication
	}
}
