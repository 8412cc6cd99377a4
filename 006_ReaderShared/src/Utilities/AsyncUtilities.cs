using System;
using System.Threading.Tasks;

namespace Reader.Shared.Utilities
{
	/// <summary>
	/// Waits for an asynchronous call from synchronous code. The call runs on the thread pool, so
	/// waiting on the UI thread does not deadlock on its own continuations.
	/// </summary>
	public static class AsyncUtilities
	{
		public static void RunSync(Func<Task> func)
		{
			Task.Run(func).GetAwaiter().GetResult();
		}

		public static T RunSync<T>(Func<Task<T>> func)
		{
			return Task.Run(func).GetAwaiter().GetResult();
		}
	}
}
