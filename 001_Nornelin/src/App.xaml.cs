using Nornelin.BooksManagement;
using Nornelin.Common;
using Nornelin.Launch;
using Nornelin.Search;
using Nornelin.Settings;
using Nornelin.Cache;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Search;
using Windows.Media.Protection;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Windows.Storage;
using Windows.Foundation;
using System.Xml.Serialization;
using Windows.ApplicationModel.Resources;
using Windows.Data.Xml.Dom;
using Windows.Storage.Streams;
using Windows.Security.Authentication.Web;
using Windows.ApplicationModel.DataTransfer.ShareTarget;
using Windows.UI.Notifications;
using Nornelin.Sync;
using Nornelin.InAppPurchases;
using Nornelin.ExceptionsHandling;
using Nornelin.DataModel.Objects;
using Windows.UI.Xaml.Input;

namespace Nornelin
{
	public sealed partial class App : Application
	{
		public App()
		{
			this.InitializeComponent();
			// The text and FB2 books in windows-1251, windows-1252 or koi8-r decode through these.
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			this.Suspending += OnSuspending;
			this.UnhandledException += App_UnhandledException;
			this.Resuming += ResumingHandler;

			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
		}

		/// <summary>
		/// When the session that the app counts its working minutes from began: at start, and
		/// again when it resumes.
		/// </summary>
		private DateTime sessionStarted = DateTime.Now;

		private void ResumingHandler(object sender, object e)
		{
			sessionStarted = DateTime.Now;
			// Resuming keeps memory intact, so in-progress sync and purchase data are reset here
			// to be rebuilt rather than trusted from before suspension.
			SyncDispatcher.Current.ResetSyncProgress();
			InAppManager.Current.ResetInappsData();
		}

		private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			// Marking the exception observed stops it from being escalated when the faulted task
			// is finalized; it is then logged like any other error.
			e.SetObserved();
			ExceptionHandler.HandleException(e.Exception);
		}

		protected override void OnActivated(IActivatedEventArgs args)
		{
			base.OnActivated(args);
		}

		protected override void OnFileActivated(FileActivatedEventArgs args)
		{
			// Launch setup runs first so the root frame and session state exist before the opened
			// files are queued; no launch arguments are passed for file activation.
			PerformLunchRoutines(args.PreviousExecutionState, "");
			if (args.Kind == ActivationKind.File)
			{
				List<StorageFile> storageFiles = new List<StorageFile>();
				foreach (var item in args.Files)
				{
					// Each activated item is cast to StorageFile, so a folder or other storage
					// item here would throw an invalid cast.
					var file = (StorageFile)item;
					storageFiles.Add(file);
				}
				AddImports(storageFiles, args.PreviousExecutionState);
			}
			base.OnFileActivated(args);
		}

		private static DownloadingAndImportingDirector director;

		/// <summary>
		/// The one director of the app's imports and downloads: when its queue is done the library
		/// reloads, a toast says so and the imported books are offered for sync.
		/// </summary>
		internal static DownloadingAndImportingDirector Director
		{
			get
			{
				if (director == null)
				{
					director = new DownloadingAndImportingDirector();
					director.ListClearedEventDisabled = false;
					director.AllOperationsCompleted += async (s, e) =>
					{
						new Nornelin.Notifications.NotificationsManager().ShowImportCompletedNotification();
						// The books the batch imported are offered for sync, or synced as set.
						await director.PerformSync();
					};
				}
				return director;
			}
		}

		internal void AddImports(List<StorageFile> files, ApplicationExecutionState previousState)
		{
			Action action = () =>
			{
				var downloader = Director;

				foreach (var item in files)
				{
					downloader.AddImport(item);
				}

				// The downloads panel is shown only when at least one file was queued, so an
				// activation with no files opens nothing.
				if (files.Count > 0)
				{
					new SettingsUIManager().ShowDownloads();
				}
			};
			action();
		}

		private async void App_UnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
		{
			// Setting Handled keeps the app running after a UI-thread exception instead of letting
			// it terminate.
			e.Handled = true;
			ExceptionHandler.HandleException(e.Exception);
		}

		private async void PerformLunchRoutines(ApplicationExecutionState previousState, string arguments)
		{
			// The tile queue is enabled on every activation so several tile updates can rotate
			// rather than replace each other.
			TileUpdateManager.CreateTileUpdaterForApplication().EnableNotificationQueue(true);
			var settings = new SettingsUIManager();
			settings.AddSettingsCommands();


			// Create a Frame to act as the navigation context and navigate to the first page
			var rootFrame = Window.Current.Content as Frame;

			// Do not repeat app initialization when the Window already has content,
			// just ensure that the window is active

			if (rootFrame == null)
			{
				// Create a Frame to act as the navigation context and navigate to the first page
				rootFrame = new Frame();

				SuspensionManager.RegisterFrame(rootFrame, "AppFrame");

				if (previousState == ApplicationExecutionState.Terminated)
				{
					try
					{
						// Saved navigation state is reloaded only after a termination by the
						// system, because a suspended app still has its frames in memory.
						await SuspensionManager.RestoreAsync();
					}
					catch (SuspensionManagerException)
					{
						//Something went wrong when we attempted to restore session state.
						//We'll just continue with default session state.
					}

				}

				// The frame is attached to the window only after any restore, so the restored
				// history is in place before it is shown.
				Window.Current.Content = rootFrame;
			}

			// An empty frame means nothing was restored; a frame that already shows a page only
			// receives the launch arguments.
			if (rootFrame.Content == null)
			{
				bool isNavigated = await new LaunchManager().PerformParametrizedLaunch(arguments);
				if (!isNavigated)
				{
					Action navigateAction = () =>
					{
						// When the navigation stack isn't restored navigate to the first page, configuring
						// the new page by passing required information as a navigation parameter
						if (!rootFrame.Navigate(typeof(GroupedItemsPage), "AllGroups"))
						{
							// Throwing here surfaces the failure through the unhandled exception
							// handler rather than leaving an empty window.
							throw new Exception("Failed to create initial page");
						}
					};

					// When the launch arguments lead nowhere, the last cached book is reopened;
					// the library view is the fallback if there is no cached book or it fails to
					// open.
					var cachedBook = CacheManager.Current.GetCache();

					if (!string.IsNullOrEmpty(cachedBook))
					{
						bool isOpened = await new LaunchManager().OpenBook(cachedBook);
						if (!isOpened)
						{
							navigateAction();
						}
					}
					else
						navigateAction();
				}
			}
			else
				await new LaunchManager().PerformParametrizedLaunch(arguments);

			// Ensure the current window is active
			Window.Current.Activate();
		}

		protected override void OnLaunched(LaunchActivatedEventArgs args)
		{
			// Purchase data is cleared before the launch routines run, so pages opened during
			// launch start from fresh purchase state.
			InAppManager.Current.ResetInappsData();
			AsyncSynchronizationContext.Register();
			PerformLunchRoutines(args.PreviousExecutionState, args.Arguments);
		}

		/// <summary>
		/// Invoked when application execution is being suspended.  Application state is saved
		/// without knowing whether the application will be terminated or resumed with the contents
		/// of memory still intact.
		/// </summary>
		/// <param name="sender">The source of the suspend request.</param>
		/// <param name="e">Details about the suspend request.</param>
		private async void OnSuspending(object sender, SuspendingEventArgs e)
		{
			// The deferral keeps the app from being suspended until the asynchronous save has
			// finished.
			var deferral = e.SuspendingOperation.GetDeferral();
			// Once the app is left, the background task may sync again what was changed in it.
			new Reader.Functional.SyncAPI.SyncApiManager().ResetBackgroundSyncFlag();
			// The minutes of the session count toward the rate-the-app prompt.
			ContentSettings.Instance.NumberOfWorkingMinutes += (int)(DateTime.Now - sessionStarted).TotalMinutes;
			await SuspensionManager.SaveAsync();
			deferral.Complete();
		}

		#region search

		protected async override void OnSearchActivated(
	SearchActivatedEventArgs args)
		{
			Frame rootFrame = Window.Current.Content as Frame;

			if (rootFrame == null)
			{
				// Create a Frame to act as the navigation context and navigate to
				// the first page.
				rootFrame = new Frame();

				SuspensionManager.RegisterFrame(rootFrame, "AppFrame");

				if (args.PreviousExecutionState == ApplicationExecutionState.Terminated)
				{
					// Restore the saved session state.
					try
					{
						await SuspensionManager.RestoreAsync();
					}
					catch (SuspensionManagerException)
					{
						// An exception here simply implies that we don't
						// have any state to restore.
					}
				}
			}

			// If the library page is already showing, the query is handed to it in place, so no
			// second library page is pushed onto the stack.
			if (rootFrame.CurrentSourcePageType == typeof(LibraryPage2))
			{
				(rootFrame.Content as LibraryPage2).HandleSearch(args.QueryText);
			}
			else
			{
				rootFrame.Navigate(typeof(LibraryPage2), args.QueryText);
			}
			// Assigning the content here covers a frame created above, a restored one too; for an
			// existing frame it is the same object.
			Window.Current.Content = rootFrame;

			// Ensure the current window is active
			Window.Current.Activate();
		}

		protected override void OnWindowCreated(WindowCreatedEventArgs args)
		{
			base.OnWindowCreated(args);
			var searchPane = SearchPane.GetForCurrentView();
			// Typing anywhere in the app opens the search pane with the typed text.
			searchPane.ShowOnKeyboardInput = true;
			searchPane.QueryChanged += SearchPaneQueryChangedHandler;
			searchPane.QuerySubmitted += SearchQuerySubmittedHandler;
		}

		private void SearchQuerySubmittedHandler(SearchPane sender, SearchPaneQuerySubmittedEventArgs args)
		{
			SearchUIManager.Current.PerformQueryTask(args.QueryText);
		}

		private void SearchPaneQueryChangedHandler(SearchPane sender, SearchPaneQueryChangedEventArgs args)
		{
			SearchUIManager.Current.PerformQueryTaskByTyping(args.QueryText);
		}

		#endregion

	}

	public class OpeningParameter
	{
		public OpeningType OpeningType { get; set; }
		public StorageFile File { get; set; }
		public string Url { get; set; }
		public BookCover Cover { get; set; }
		/// <summary>
		/// The store processor is left out of XML serialization; only the remaining properties are
		/// written.
		/// </summary>
		[XmlIgnore]
		public Client.ELNONIX.Objects.IStoreProcessor StoreProcessor { get; set; }
	}

}
