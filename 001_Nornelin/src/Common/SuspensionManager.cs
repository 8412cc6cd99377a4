using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Common
{
	/// <summary>
	/// Keeps the session state of the registered frames, their navigation history and the states
	/// their pages saved, across a suspension: SaveAsync writes it to the local folder and
	/// RestoreAsync reads it back after the app was terminated.
	/// </summary>
	public static class SuspensionManager
	{
		private const string SessionStateFileName = "_sessionState.xml";
		private static readonly DependencyProperty FrameSessionStateKeyProperty =
			DependencyProperty.RegisterAttached("_FrameSessionStateKey", typeof(string), typeof(SuspensionManager), null);
		private static readonly DependencyProperty FrameSessionStateProperty =
			DependencyProperty.RegisterAttached("_FrameSessionState", typeof(Dictionary<string, object>), typeof(SuspensionManager), null);
		private static readonly List<WeakReference<Frame>> RegisteredFrames = new List<WeakReference<Frame>>();
		private static Dictionary<string, object> _sessionState = new Dictionary<string, object>();

		public static Dictionary<string, object> SessionState
		{
			get { return _sessionState; }
		}

		public static void RegisterFrame(Frame frame, string sessionStateKey)
		{
			frame.SetValue(FrameSessionStateKeyProperty, sessionStateKey);
			RegisteredFrames.Add(new WeakReference<Frame>(frame));
			RestoreFrameNavigationState(frame);
		}

		public static Dictionary<string, object> SessionStateForFrame(Frame frame)
		{
			var frameState = (Dictionary<string, object>)frame.GetValue(FrameSessionStateProperty);
			if (frameState == null)
			{
				var frameSessionKey = (string)frame.GetValue(FrameSessionStateKeyProperty);
				object state;
				if (frameSessionKey != null && SessionState.TryGetValue(frameSessionKey, out state))
					frameState = (Dictionary<string, object>)state;
				else
					frameState = new Dictionary<string, object>();
				if (frameSessionKey != null)
					SessionState[frameSessionKey] = frameState;
				frame.SetValue(FrameSessionStateProperty, frameState);
			}
			return frameState;
		}

		public static async Task SaveAsync()
		{
			try
			{
				foreach (var reference in RegisteredFrames)
				{
					Frame frame;
					if (reference.TryGetTarget(out frame))
						SessionStateForFrame(frame)["Navigation"] = frame.GetNavigationState();
				}
				var stream = new MemoryStream();
				new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, _sessionState);
				StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(SessionStateFileName, CreationCollisionOption.ReplaceExisting);
				await FileIO.WriteBytesAsync(file, stream.ToArray());
			}
			catch (Exception e)
			{
				throw new SuspensionManagerException(e);
			}
		}

		public static async Task RestoreAsync()
		{
			_sessionState = new Dictionary<string, object>();
			try
			{
				StorageFile file = await ApplicationData.Current.LocalFolder.GetFileAsync(SessionStateFileName);
				using (Stream stream = await file.OpenStreamForReadAsync())
				{
					_sessionState = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
				}
				foreach (var reference in RegisteredFrames)
				{
					Frame frame;
					if (reference.TryGetTarget(out frame))
					{
						frame.ClearValue(FrameSessionStateProperty);
						RestoreFrameNavigationState(frame);
					}
				}
			}
			catch (Exception e)
			{
				throw new SuspensionManagerException(e);
			}
		}

		private static void RestoreFrameNavigationState(Frame frame)
		{
			object navigation;
			if (SessionStateForFrame(frame).TryGetValue("Navigation", out navigation))
				frame.SetNavigationState((string)navigation);
		}
	}

	public class SuspensionManagerException : Exception
	{
		public SuspensionManagerException(Exception e)
			: base("SuspensionManager failed", e)
		{
		}
	}
}
