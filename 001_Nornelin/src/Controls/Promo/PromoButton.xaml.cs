/*
 * Flips a promo card by replaying the "Lastic" storyboard 4 seconds after StartAnimation and every
 * 6 seconds after, while TimerBlock binds to a PromoTimer countdown. StartAnimation stops any
 * earlier run first, and each threadpool tick hands the storyboard work to the main view's
 * dispatcher because it touches UI elements.
 */
using System.Threading;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Animation;


namespace Nornelin.Controls.Promo
{
	public sealed partial class PromoButton : UserControl
	{
		private Timer _timer;
		private readonly PromoTimer _pTimer;

		public PromoButton()
		{
			InitializeComponent();
			_pTimer = new PromoTimer();
		}

		public void StartAnimation()
		{
			StopAnimation();
			_pTimer.Start();
			TimerBlock.DataContext = _pTimer;
			
			_timer = new Timer(state => CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				var story = (Storyboard)Resources["Lastic"];
				SwitchOpacityValues(story);
				story.Begin();
			}), null, 4000, 6000);
		}

		public void StopAnimation()
		{
			_pTimer.Stop();
			if (_timer == null)
			{
				return;
			}
			_timer.Dispose();
			_timer = null;
		}

		private void SwitchOpacityValues(Storyboard story)
		{
			var doubleAnimation0 = (DoubleAnimation)story.Children[0];
			var doubleAnimation1 = (DoubleAnimation)story.Children[1];

			// Switch From-To values
			doubleAnimation0.From = RootProjection.RotationY;
			// Each run starts from the current state and targets its opposite, so rotation
			// alternates 0, 180, 0 and the back side's opacity 0, 1, 0.
			doubleAnimation0.To = RootProjection.RotationY == 0 ? 180 : 0;

			doubleAnimation1.From = BackSide.Opacity;
			doubleAnimation1.To = BackSide.Opacity == 0 ? 1 : 0;
		}
	}
}
