/*
 * Builds and shows the reader's side panels: it adds entries to the Windows settings charm and,
 * for each command key, opens a popup holding a flyout chosen by that key. From the charm,
 * SettingsCommandsRequestedHandler adds the commands, and SettingsCommandSelectedHandler either
 * opens a web page or calls ShowFlyOut; the public Show methods call ShowFlyOut directly.
 * ShowFlyOut builds a new Popup, gets sized content from GetPane and docks it at a screen edge. A
 * window Activated handler is attached while a popup is shown and detached when it closes.
 */
using System;
using Windows.Foundation;
using Windows.Globalization;
using Windows.System;
using Windows.UI.ApplicationSettings;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media.Animation;
using Nornelin.About;
using Nornelin.Activation;
using Nornelin.BookContents;
using Nornelin.BooksManagement;
using Nornelin.Bookmarks;
using Nornelin.Categories;
using Nornelin.Controls.Popups;
using Nornelin.Encodings;
using Nornelin.Footnotes;
using Nornelin.Highlights;
using Nornelin.Localization;
using Nornelin.Logs;
using Nornelin.Ratings;
using Nornelin.Search;
using Nornelin.Transitions;
using Windows.UI.Popups;

namespace Nornelin.Settings
{
  public partial class SettingsUIManager
  {
    /// <summary>
    /// The popup created by the latest ShowFlyOut call; each call replaces the reference, and
    /// OnWindowActivated closes whichever popup it currently points to.
    /// </summary>
    private Popup settingsPopup;
    /// <summary>
    /// Fixed at 400 by the constructor; it is both the popup width and the width of every pane
    /// built by GetPane.
    /// </summary>
    private double settingsWidth;
    /// <summary>
    /// Cached window bounds, refreshed on every resize; the height sizes new panes and the width
    /// places right-docked popups, but popups already open are not resized.
    /// </summary>
    private Rect windowBounds;
    
    #region Constants

    /// <summary>
    /// Command ids shared by the charm commands, SettingsCommandSelectedHandler and GetPane; a key
    /// with no case in GetPane, such as FONT_COMMAND_KEY, gets the default SettingsFlyout.
    /// </summary>
    private const string FONT_COMMAND_KEY = "fontSettings";
    private const string COLOR_COMMAND_KEY = "colorSettings";
    private const string FORMATTING_KEY = "formattingKey";
    private const string PAGE_TRANSITIONS_KEY = "pageTransitionsKey";
    private const string LANGUAGE_KEY = "languageKey";
    private const string ABOUT_KEY = "aboutKey";
    private const string SUPPORT_KEY = "supportKey";
    private const string PRIVACY_KEY = "privacyKey";

    /// <summary>
    /// Keys for panels opened from the app's own UI through the public Show methods rather than
    /// from the charm list.
    /// </summary>
    private const string FOOTNOTES_COMMAND_KEY = "footnotesKey";
    private const string CONTENTS_COMMAND_KEY = "contentsKey";
    private const string BOOKMARKS_COMMAND_KEY = "bookmarksKey";
    private const string DOWNLOADS_COMMAND_KEY = "downloadsKey";
    private const string FACEBOOK_COMMAND_KEY = "facebookKey";
    private const string SEARCH_COMMAND_KEY = "searchKey";
    private const string GOTO_COMMAND_KEY = "goToKey";
    private const string HIGHLIGHTS_COMMAND_KEY = "highlightsToKey";
    private const string SYNC_SETTINGS_COMMAND_KEY = "syncSettingsKey";
    private const string CATEGORIES_COMMAND_KEY = "categoriesCommandKey";
    private const string RATINGS_COMMAND_KEY = "ratingsCommandKey";
    private const string LOGS_COMMAND_KEY = "logsCommandKey";
    private const string DUPLICATES_COMMAND_KEY = "duplicatesCommandKey";
    private const string ENCODINGS_COMMAND_KEY = "encodingsCommandKey";
    private const string ACTIVATION_KEY = "activationKey";
    private const string BACKGROUNDS_PICKER_KEY = "backgroundsPickerKey";
    private const string DEFINITION_KEY = "definitionKey";

    #endregion

    /// <summary>
    /// Reads Window.Current when constructed, so an instance must be created where the app window
    /// is already available.
    /// </summary>
    public SettingsUIManager()
    {
      settingsWidth = 400;
      windowBounds = Window.Current.Bounds;

      // Keeps windowBounds current, so a popup opened after a resize or rotation takes the new
      // height and edge position.
      Window.Current.SizeChanged += OnWindowSizeChanged;
    }

    void OnWindowSizeChanged(object sender, WindowSizeChangedEventArgs e)
    {
      windowBounds = Window.Current.Bounds;
    }

    /// <summary>
    /// Must be called once before the settings charm can show the app's commands; each call adds
    /// another subscription to the same handler.
    /// </summary>
    public void AddSettingsCommands()
    {      
      var pane = SettingsPane.GetForCurrentView();
      pane.CommandsRequested += SettingsCommandsRequestedHandler;
    }

    /// <summary>
    /// Subscribed only inside ShowFlyOut after settingsPopup is assigned, so the field is set
    /// whenever this runs.
    /// </summary>
    private void OnWindowActivated(object sender, WindowActivatedEventArgs e)
    {      
      //Window has been deactivated (e.g. the user clicked another app, or the on-screen keyboard replaced our area for
      // the popup, or ...). Check if window state is inactive and close menu if so.
      if (e.WindowActivationState == CoreWindowActivationState.Deactivated)
      {
        // Closing here raises Popup.Closed, which runs OnPopupClosed and removes this handler
        // again.
        settingsPopup.IsOpen = false;
      }
    }

    /// <summary>
    /// Receives the charm command the user picked; its Id is the key string passed to the
    /// SettingsCommand constructor.
    /// </summary>
    private void SettingsCommandSelectedHandler(IUICommand command)
    {
      //Launch support page using the default browser.
      if (command.Id.Equals(SUPPORT_KEY))
      {
        // Support and privacy open an external page and return without creating or showing a
        // popup.
        OpenSupportPage();
        return;
      }

      //Launch privacy policy page using the default browser
      if (command.Id.Equals(PRIVACY_KEY))
      {
        // PRIVACY_KEY is not among the charm commands added below, so this branch runs only if a
        // command with that id is invoked.
        OpenPrivacyPage();
        return;
      }
      else
      {        
        //Show corresponding flyout in place of the settings popup.        
        var flyout = ShowFlyOut((string)command.Id);
      }
    }

    /// <summary>
    /// async void, so the caller does not wait for the browser launch and cannot observe its result
    /// or any exception.
    /// </summary>
    private async void OpenSupportPage()
    {
      // Launches the URI with the system's default handler; the app keeps running behind it.
      await Launcher.LaunchUriAsync(new Uri("http://reader.example/contacts/"));
    }

    /// <summary>
    /// Picks the policy page from the user's first preferred language; public and async void, so
    /// callers elsewhere cannot await it.
    /// </summary>
    public async void OpenPrivacyPage()
    {
      // The first entry of the app language list takes precedence over the rest.
      var mowi = ApplicationLanguages.Languages[0];
      // Matches on a substring, with "ru" checked before "fr": "ru-RU" gives index 0 and the
      // Russian page, "fr-CA" fails the first test and gets the French page, and "en-US" falls
      // through to the English page.
      if (mowi.IndexOf("ru", StringComparison.OrdinalIgnoreCase) > -1)
        await Launcher.LaunchUriAsync(
          new Uri("http://www.reader.example/privacy-ru/"));
      else if (mowi.IndexOf("fr", StringComparison.OrdinalIgnoreCase) > -1)
        await Launcher.LaunchUriAsync(
          new Uri("http://www.reader.example/privacy-fr/"));
      else
        await Launcher.LaunchUriAsync(
          new Uri("http://www.reader.example/privacy-en/"));
    }

    /// <summary>
    /// Shows flyout corresponding to a settings command
    /// </summary>
    /// <param name="commandKey">Unique key of a settings command.</param>
    private UIElement ShowFlyOut(string commandKey)
    {
      // A new Popup on every call; the previous one is not reused, so each panel starts fresh.
      settingsPopup = new Popup();
      // Pairs with the Activated subscription below, which OnPopupClosed undoes when this popup
      // closes.
      settingsPopup.Closed += OnPopupClosed;
      // Lets a switch to another app, which deactivates the window, close the panel.
      Window.Current.Activated += OnWindowActivated;
      // A tap outside the popup closes it and raises Closed, which also detaches the Activated
      // handler.
      settingsPopup.IsLightDismissEnabled = true;
      //setting flyout's width and height in accordance with outermost element's width
      settingsPopup.Width = settingsWidth;
      // Full window height, so the panel spans the screen vertically like a charm pane.
      settingsPopup.Height = this.windowBounds.Height;
      // A new collection is needed before a transition can be added; the transition animates the
      // child as it appears.
      settingsPopup.ChildTransitions = new TransitionCollection();

      // GetPane sizes the content to the same width and height as the popup.
      var flyOutContent = this.GetPane(commandKey);

      settingsPopup.Child = flyOutContent;

      // Search results always slide in from and dock at the left edge, whatever side the system
      // settings pane uses.
      if (commandKey == SEARCH_COMMAND_KEY)
      {
        settingsPopup.ChildTransitions.Add(new PaneThemeTransition
        {
          Edge = EdgeTransitionLocation.Left
        });
        // Popup offsets are set through the Canvas attached properties.
        settingsPopup.SetValue(Canvas.LeftProperty, 0);
      }
      else
      { 
        settingsPopup.ChildTransitions.Add(new PaneThemeTransition
        {
          Edge = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? EdgeTransitionLocation.Right : EdgeTransitionLocation.Left
        });
        // Follows the settings pane edge: on the right, a window 1366 wide with width 400 puts the
        // popup at 966; on the left it sits at 0.
        settingsPopup.SetValue(Canvas.LeftProperty,
          SettingsPane.Edge == SettingsEdgeLocation.Right ? windowBounds.Width - settingsWidth : 0);
      }
      // Top at 0 so the full-height panel fills the window from the top.
      settingsPopup.SetValue(Canvas.TopProperty, 0);
      // Opened only after content, transition and position are all set, so the panel appears in
      // its final place.
      settingsPopup.IsOpen = true;
      // Returns the content rather than the popup so callers can reach the flyout's own members.
      return flyOutContent;
    }

    /// <summary>
    /// Maps a key to a newly built pane sized settingsWidth by the current window height; the
    /// cast-returning Show methods depend on each key keeping its pane type here.
    /// </summary>
    private UIElement GetPane(string commandId)
    {
      // Keys are compared as exact, case-sensitive strings against the constants above.
      switch (commandId)
      {
        case COLOR_COMMAND_KEY:
          var colorSettingsPane = new ColorSettingsFlyout();
          colorSettingsPane.Width = this.settingsWidth;
          colorSettingsPane.Height = this.windowBounds.Height;
          return colorSettingsPane;

        case FOOTNOTES_COMMAND_KEY:
          var footnotesFlyout = new FootnotesFlyout();
          footnotesFlyout.Width = this.settingsWidth;
          footnotesFlyout.Height = this.windowBounds.Height;
          return footnotesFlyout;

        case CONTENTS_COMMAND_KEY:
          var contentsFlyout = new ContentsFlyout();
          contentsFlyout.Width = this.settingsWidth;
          contentsFlyout.Height = this.windowBounds.Height;
          return contentsFlyout;

        case BOOKMARKS_COMMAND_KEY:
          var bookmarksFlyout = new BookmarksFlyout();
          bookmarksFlyout.Width = this.settingsWidth;
          bookmarksFlyout.Height = this.windowBounds.Height;
          return bookmarksFlyout;

        case DOWNLOADS_COMMAND_KEY:
          var downloadsFlyout = new DownloadsFlyout();
          downloadsFlyout.Width = this.settingsWidth;
          downloadsFlyout.Height = this.windowBounds.Height;
          return downloadsFlyout;

        case SEARCH_COMMAND_KEY:
          var searchFlyout = new SearchResultsFlyout();
          searchFlyout.Width = this.settingsWidth;
          searchFlyout.Height = this.windowBounds.Height;
          return searchFlyout;

        case GOTO_COMMAND_KEY:
          var gotoFlyout = new GoToFlyout();
          gotoFlyout.Width = this.settingsWidth;
          gotoFlyout.Height = this.windowBounds.Height;
          return gotoFlyout;

        case FORMATTING_KEY:
          var formattingPane = new FormattingFlyout();
          formattingPane.Width = this.settingsWidth;
          formattingPane.Height = this.windowBounds.Height;

          return formattingPane;

        case PAGE_TRANSITIONS_KEY:
          var transitionsPane = new PageTransitionsFlyout();
          transitionsPane.Width = this.settingsWidth;
          transitionsPane.Height = this.windowBounds.Height;
          return transitionsPane;

        case DEFINITION_KEY:
          var definitionPopup = new DefinitionPopup();
          definitionPopup.Width = this.settingsWidth;
          definitionPopup.Height = this.windowBounds.Height;
          return definitionPopup;

        case LANGUAGE_KEY:
          var lngPane = new LanguagePage();
          lngPane.Width = this.settingsWidth;
          lngPane.Height = this.windowBounds.Height;
          return lngPane;

        case ABOUT_KEY:
          var aboutFlyout = new AboutFlyout();
          aboutFlyout.Width = this.settingsWidth;
          aboutFlyout.Height = this.windowBounds.Height;
          return aboutFlyout;

        case HIGHLIGHTS_COMMAND_KEY:
          var highlightsFlyout = new HighlightsFlyout();
          highlightsFlyout.Width = this.settingsWidth;
          highlightsFlyout.Height = this.windowBounds.Height;
          return highlightsFlyout;

        case SYNC_SETTINGS_COMMAND_KEY:
          var syncSettingsPane = new SyncSettingsPage();
          syncSettingsPane.Width = this.settingsWidth;
          syncSettingsPane.Height = this.windowBounds.Height;
          return syncSettingsPane;
        
        case CATEGORIES_COMMAND_KEY:
          var categoriesFlyout = new CategoriesFlyout();
          categoriesFlyout.Width = this.settingsWidth;
          categoriesFlyout.Height = this.windowBounds.Height;
          return categoriesFlyout;

        case RATINGS_COMMAND_KEY:
          var ratingsFlyout = new RatingFlyout();
          ratingsFlyout.Width = this.settingsWidth;
          ratingsFlyout.Height = this.windowBounds.Height;
          return ratingsFlyout;

        case LOGS_COMMAND_KEY:
          var LogsFlyout = new LogsFlyout();
          LogsFlyout.Width = this.settingsWidth;
          LogsFlyout.Height = this.windowBounds.Height;
          return LogsFlyout;

        case DUPLICATES_COMMAND_KEY:
          var duplicatesFlyout = new DuplicatesFlyout();
          duplicatesFlyout.Width = this.settingsWidth;
          duplicatesFlyout.Height = this.windowBounds.Height;
          return duplicatesFlyout;

        case ENCODINGS_COMMAND_KEY:
          var encodingsFlyout = new EncodingSelectionFlyout();
          encodingsFlyout.Width = this.settingsWidth;
          encodingsFlyout.Height = this.windowBounds.Height;
          return encodingsFlyout;

        case BACKGROUNDS_PICKER_KEY:
          var backgroundsPicker = new PreloadedBackgroundsPickerFlyout();
          backgroundsPicker.Width = this.settingsWidth;
          backgroundsPicker.Height = this.windowBounds.Height;
          return backgroundsPicker;

        case ACTIVATION_KEY:
          var activationFlyout = new ActivationFlyout();
          activationFlyout.Width = this.settingsWidth;
          activationFlyout.Height = this.windowBounds.Height;
          return activationFlyout;

        // Keys without a case, including FONT_COMMAND_KEY and FACEBOOK_COMMAND_KEY, end up here
        // and get a plain SettingsFlyout of the same size.
        default:          
          var sampleSettingsFlyout = new SettingsFlyout();
          sampleSettingsFlyout.Width = this.settingsWidth;
          sampleSettingsFlyout.Height = this.windowBounds.Height;
          return sampleSettingsFlyout;
      }
    }
    

    /// <summary>
    /// Settings handler  /Charms bar.
    /// 
    /// Allows adding commands that will reside in settings section 
    /// of a charms bar
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void SettingsCommandsRequestedHandler(SettingsPane sender, SettingsPaneCommandsRequestedEventArgs args)
    {
      //check if this is a standard settings popup being displayed
      if(args.Request.ApplicationCommands.Count > 0)
      {
        // Adds nothing once the request already holds commands, so the list below is only ever
        // added to an empty request.
        return;
      }

      //if the app pane is being displayed add our commands to the list       
      UICommandInvokedHandler handler = SettingsCommandSelectedHandler;
      
      // Commands show in the charm in the order they are added; all share one handler, which tells
      // them apart by Id.
      SettingsCommand fontSettings = new SettingsCommand(FONT_COMMAND_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Font"), handler);
      args.Request.ApplicationCommands.Add(fontSettings);

      SettingsCommand colorSettings = new SettingsCommand(COLOR_COMMAND_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Color"), handler);
      args.Request.ApplicationCommands.Add(colorSettings);

      SettingsCommand formattingSettings = new SettingsCommand(FORMATTING_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Formatting"), handler);
      args.Request.ApplicationCommands.Add(formattingSettings);            

      SettingsCommand transitionSettings = new SettingsCommand(PAGE_TRANSITIONS_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Transitions"), handler);
      args.Request.ApplicationCommands.Add(transitionSettings);

      SettingsCommand syncSettings = new SettingsCommand(SYNC_SETTINGS_COMMAND_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Sync"), handler);
      args.Request.ApplicationCommands.Add(syncSettings);

      SettingsCommand languageSettings = new SettingsCommand(LANGUAGE_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Language"), handler);
      args.Request.ApplicationCommands.Add(languageSettings);

      // This entry carries SUPPORT_KEY, so picking it opens the support page instead of a flyout.
      SettingsCommand aboutSettings = new SettingsCommand(SUPPORT_KEY, AppResourceManager.Current.GetString("SettingsUIManager_Support"), handler);
      args.Request.ApplicationCommands.Add(aboutSettings);

      // This entry carries ABOUT_KEY and opens AboutFlyout through ShowFlyOut and GetPane.
      SettingsCommand contactUsCommand = new SettingsCommand(ABOUT_KEY, AppResourceManager.Current.GetString("SettingsUIManager_About"), handler);
      args.Request.ApplicationCommands.Add(contactUsCommand);
    }

    /// <summary>
    /// FONT_COMMAND_KEY has no case in GetPane, so this shows the default SettingsFlyout.
    /// </summary>
    public void ShowFontSettings()
    {
      ShowFlyOut(FONT_COMMAND_KEY);
    }

    public void ShowColorSettings()
    {
      ShowFlyOut(COLOR_COMMAND_KEY);
    }

    public UIElement ShowFootnotes()
    {
      return ShowFlyOut(FOOTNOTES_COMMAND_KEY);
    }

    public UIElement ShowContents()
    {
      return ShowFlyOut(CONTENTS_COMMAND_KEY);
    }

    public UIElement ShowBookmarks()
    {
      return ShowFlyOut(BOOKMARKS_COMMAND_KEY);
    }

    public UIElement ShowDownloads()
    {
      return ShowFlyOut(DOWNLOADS_COMMAND_KEY);
    }

    public UIElement ShowFacebook()
    {
      return ShowFlyOut(FACEBOOK_COMMAND_KEY);
    }

    public UIElement ShowSearchResults()
    {
      return ShowFlyOut(SEARCH_COMMAND_KEY);
    }

    public UIElement ShowGoToFlyOut()
    {
      return ShowFlyOut(GOTO_COMMAND_KEY);
    }

    public UIElement ShowHighlightsFlyout()
    {
      return ShowFlyOut(HIGHLIGHTS_COMMAND_KEY);
    }

    /// <summary>
    /// The cast holds because GetPane returns a CategoriesFlyout for this key; a different pane
    /// type would throw InvalidCastException.
    /// </summary>
    public CategoriesFlyout ShowCategoriesFlyout()
    {
      return (CategoriesFlyout) ShowFlyOut(CATEGORIES_COMMAND_KEY);
    }

    public UIElement ShowratingsFlyout()
    {
      return ShowFlyOut(RATINGS_COMMAND_KEY);
    }

    public void ShowSyncSettings()
    {
      ShowFlyOut(SYNC_SETTINGS_COMMAND_KEY);
    }

    public void ShowLogs()
    {
      ShowFlyOut(LOGS_COMMAND_KEY);
    }

    /// <summary>
    /// Like the other typed Show methods, this relies on the key-to-type mapping in GetPane for its
    /// cast.
    /// </summary>
    public DuplicatesFlyout ShowDuplicates()
    {
      return (DuplicatesFlyout) ShowFlyOut(DUPLICATES_COMMAND_KEY);
    }

    public EncodingSelectionFlyout ShowEncodings()
    {
      return (EncodingSelectionFlyout) ShowFlyOut(ENCODINGS_COMMAND_KEY);
    }

    public PreloadedBackgroundsPickerFlyout ShowBackgroundsPicker()
    {
      return (PreloadedBackgroundsPickerFlyout) ShowFlyOut(BACKGROUNDS_PICKER_KEY);
    }

    public UIElement ShowDefinitionPopup()
    {
      return ShowFlyOut(DEFINITION_KEY);
    }

    /// <summary>
    /// The window's activation no longer concerns a closed flyout.
    /// </summary>
    private void OnPopupClosed(object sender, object e)
    {
      // Unsubscribing here keeps a closed popup from reacting to later window deactivations.
      Window.Current.Activated -= OnWindowActivated;
    }

    /// <summary>
    /// Returns the typed flyout so the caller can work with its members directly.
    /// </summary>
    public ActivationFlyout ShowActivationFlyout()
    {
        return (ActivationFlyout) ShowFlyOut(ACTIVATION_KEY);
    }
  }
}
