/*
 * Counts down to an offer expiry time and exposes what is left as the bindable Time string.
 * ExpiryTime is read once from ContentSettings into a static field shared by all instances, and if
 * none is stored it is set to 1417 minutes from now. Start computes the remaining time, then a
 * one-second timer on the UI dispatcher decrements it until expiry, when Time shows zeros and the
 * timer stops.
 */
using System;
using System.Threading;
using Nornelin.Common;
using Nornelin.Settings;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;


namespace Nornelin.Controls.Promo
{
	public class PromoTimer : BindableBase
	{
		private string _time = "00:00:00";
		private static DateTime _expiryTime;
		private DateTime _remainingTime;
		private Timer _timer;

		private static DateTime ExpiryTime
		{
			get
			{
				if (_expiryTime == DateTime.MinValue)
				{
					_expiryTime = ContentSettings.Instance.OfferExpiryTime;
					if (_expiryTime == DateTime.MinValue)
					{
						ContentSettings.Instance.OfferExpiryTime = DateTime.Now.AddMinutes(1417); // 23 hours and 37 minutes
						_expiryTime = ContentSettings.Instance.OfferExpiryTime;
					}
				}
				return _expiryTime;
			}
		}

		public void Start()
		{
			// When already expired, no timer starts and Time already holds the zero string.
			if (!SetInitialValue())
			{
				return;
			}

			Stop();
			_timer = new Timer(state => CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
				{
					ChangeTime();
				}), null, 1000, 1000);
		}

		public void Stop()
		{
			if (_timer == null)
			{
				return;
			}
			_timer.Dispose();
			_timer = null;
		}

		private void ChangeTime()
		{
			if (IsTimeExpired(DateTime.Now))
			{
				Stop();
				return;
			}

			_remainingTime = _remainingTime.AddSeconds(-1);
			ApplyFormattedTime();
		}

		private bool SetInitialValue()
		{
			if (IsTimeExpired(DateTime.Now))
			{
				return false;
			}

			// The remaining span is kept as a DateTime with the same ticks, so "HH:mm:ss" prints
			// it as a duration, e.g. 2 h 5 min 9 s left gives "02:05:09".
			_remainingTime = ExpiryTime.Subtract(new TimeSpan(DateTime.Now.Ticks));
			ApplyFormattedTime();

			return true;
		}

		private bool IsTimeExpired(DateTime actualTime)
		{
			var timeExpired = IsExpiryTimePassed(actualTime);

			if (timeExpired)
			{
				Time = "00.00.00";
			}

			return timeExpired;
		}

		public static bool IsExpiryTimePassed(DateTime actualTime)
		{
			return !(ExpiryTime.CompareTo(actualTime) > 0);
		}

		private void ApplyFormattedTime()
		{
			Time = _remainingTime.ToString("HH:mm:ss");
		}

		public string Time
		{
			get { return _time; }
			set
			{
				_time = value;
				OnPropertyChanged("Time");
			}
		}
	}
}
