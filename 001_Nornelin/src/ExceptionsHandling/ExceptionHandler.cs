using System;
using Client.ELNONIX.DAO;
using Synchronization.Objects;

namespace Nornelin.ExceptionsHandling
{
	/// <summary>
	/// Receives the exceptions nothing else caught, and keeps them in the app's log as
	/// application errors.
	/// </summary>
	public static class ExceptionHandler
	{
		public static async void HandleException(Exception exception)
		{
			try
			{
				await new SyncLogDAO().Add(new SyncLog
				{
					Success = false,
					SynchronizationAttemptedAt = DateTime.Now,
					ErrorsInfo = exception.ToString(),
					ErrorType = SyncLog.LogType.ApplicationError
				});
			}
			catch (Exception)
			{
				// The log itself failing must not raise another unhandled exception.
			}
		}
	}
}
