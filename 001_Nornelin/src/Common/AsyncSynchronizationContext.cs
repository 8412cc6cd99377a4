using System;
using System.Threading;
using Nornelin.ExceptionsHandling;

namespace Nornelin.Common
{
	/// <summary>
	/// Wraps the UI thread's synchronization context, so that an exception thrown by an async
	/// void method, which would end the app, goes to ExceptionHandler instead.
	/// </summary>
	public class AsyncSynchronizationContext : SynchronizationContext
	{
		private readonly SynchronizationContext _inner;

		private AsyncSynchronizationContext(SynchronizationContext inner)
		{
			_inner = inner;
		}

		public static void Register()
		{
			var current = SynchronizationContext.Current;
			if (current != null && !(current is AsyncSynchronizationContext))
				SynchronizationContext.SetSynchronizationContext(new AsyncSynchronizationContext(current));
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_inner.Post(Guarded(d), state);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			_inner.Send(Guarded(d), state);
		}

		public override SynchronizationContext CreateCopy()
		{
			return new AsyncSynchronizationContext(_inner.CreateCopy());
		}

		private static SendOrPostCallback Guarded(SendOrPostCallback d)
		{
			return state =>
			{
				try
				{
					d(state);
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex);
				}
			};
		}
	}
}
