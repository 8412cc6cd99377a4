/*
 * Drives a read-aloud screen for a book. It turns formatted content into speech text, feeds that
 * text to a text-to-speech processor that plays through the Media element, and mirrors the
 * playback state onto the on-screen button and the system media transport controls. SetContent
 * must supply the formatting processor, chapter bookmarks and start index before the Loaded
 * handler runs, because LoadLists and GetCurrentChapter read them. _currentIndex is the shared
 * reading position: chapter picks, slider seeks and processor progress events write it, and
 * AddContent queues the next paragraph from it. When a batch finishes, PlaybackFinishedHandler
 * queues the following paragraph and plays again, so reading continues until the content runs out.
 */
using Nornelin.Settings;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using Reader.Shared;
using Reader.Shared.TTS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Media;
using Windows.Media.SpeechSynthesis;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.TTS
{
    public sealed partial class ReadAloudPopup: Controls.Popups.PopupBase
    {
        public ReadAloudPopup()
        {
            InitializeComponent();
            // The processor speaks through the XAML Media element, so this must come after
            // InitializeComponent has created that element.
            _ttsProcessor = new Reader.Functional.TTS.TextToSpeechProcessor(Media);
            _ttsProcessor.PlaybackFinished += PlaybackFinishedHandler;
            _ttsProcessor.ProgressChanged += ProgressChangedHandler;
            // Registers the media-key handler for the current view at construction; GoBack is the
            // only place that unregisters it.
            InitializeTransportControls();
            Loaded += LoadedHandler;
        }

        private ITextToSpeechProcessor _ttsProcessor;
        private FormattingProcessor _formattingProcessor;
        private List<BookMark> _contents;
        private int _currentIndex = 0;
        private bool _played = false;
        /// <summary>
        /// Start and end content indexes (inclusive) of the cached chapter. The initial -1 makes
        /// the cache check in GetCurrentChapter fail on first use.
        /// </summary>
        private int _loadedFrom = -1;
        private int _loadedTo = 0;
        /// <summary>
        /// Cache for GetCurrentChapter; setting it to null forces the chapter range to be
        /// recomputed from _currentIndex.
        /// </summary>
        private BookMark _currentChapter = null;

        private DataModel.Objects.BookCover _cover;
        private Action _closeList;
        private TranslateTransform _lisTranslateTransform;
        private SystemMediaTransportControls _systemControls;

        public event EventHandler Closed;

        async void LoadedHandler(object sender, RoutedEventArgs e)
        {
            await Task.Delay(200);
            // Needs SetContent to have run already, since _contents.Count is read without a null
            // check.
            LoadLists();
            ChangeChapterProgress();
        }

        /// <summary>
        /// The book to read aloud: its content, its chapters and where to start.
        /// </summary>
        public void SetContent(FormattingProcessor processor, List<BookMark> contents, int currentIndex)
        {
            // Expected before the popup loads; later calls only change what the next AddContent or
            // GetCurrentChapter reads.
            _formattingProcessor = processor;
            _contents = contents;
            _currentIndex = currentIndex;
        }

        public bool IsPlaying
        {
            get { return _ttsProcessor.IsPlaying; }
        }

        private void LoadLists()
        {
            var voices = new List<VoiceInformation>();
            foreach (var voice in SpeechSynthesizer.AllVoices)
            {
                voices.Add(voice);
            }

            LangList.ItemsSource = voices;
            if (voices.Count > 0)
            {
                // Setting the selection here stores nothing; only VoiceSelectedHandler writes the
                // voice id back to settings.
                LangList.SelectedIndex = GetSelectedVoiceIndex(voices);
            }

            ChaptersList.ItemsSource = _contents;
            if (_contents.Count > 0)
            {
                var i = GetSelectedChapterIndex();
                if (i != -1)
                {
                    ChaptersList.SelectedIndex = i;
                }
                // Subscribed only after the initial SelectedIndex is set, so restoring the current
                // chapter does not run ChangeChapter and re-queue content.
                ChaptersList.SelectionChanged += ChapterSelectedHandler;
            }

            WaitRing.IsActive = false;
            WaitRing.Visibility = Visibility.Collapsed;
        }

        private int GetSelectedVoiceIndex(List<VoiceInformation> voices)
	    {
            // A saved voice id takes priority; with none, the first voice whose language matches
            // the app's primary language override wins. If nothing matches, or the saved voice is
            // no longer installed, index 0 is used.
            string voiceId = ContentSettings.Instance.CurrentVoiceId;
            if (string.IsNullOrEmpty(voiceId))
            {
                var lang = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride;
                for (var i = 0; i < voices.Count; i++)
                {
                    if (voices[i].Language.Equals(lang, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            else
	        {
                for (var i = 0; i < voices.Count; i++)
                {
                    if (voices[i].Id == voiceId)
                    {
                        return i;
                    }
                }
	        }			 
		    return 0;		
	    }
        
        private void ChapterSelectedHandler(object sender, SelectionChangedEventArgs e)
        {
            // Runs for every selection change, including those made by HandleRew and HandleFwd
            // through ChangeChapter(int).
            ChangeChapter((BookMark)ChaptersList.SelectedItem);
        }

        private async void ChangeChapter(BookMark chapter)
        {
            var wasPlaying = false;
            if (_ttsProcessor.IsPlaying)
            {
                await Pause();
                wasPlaying = true;
            }

            // The chapter's anchor index becomes the new reading position; clearing
            // _currentChapter makes ChangeChapterProgress recompute the chapter range around it.
            _currentIndex = chapter.AnchorIndex;
            _currentChapter = null;
            this.ChangeChapterProgress();

            // The chapter's content is queued either way, so Play reads it after a pause; speech
            // resumes at once only if it was running before the switch.
            if (AddContent() && wasPlaying)
            {
                Play();
            }
        }

        private int GetSelectedChapterIndex()
        {
            // Besides finding the index, this refreshes _currentChapter and the loaded range as a
            // side effect.
            _currentChapter = GetCurrentChapter();
            if (_currentChapter != null)
            {
                for (int i = 0; i < _contents.Count; i++)
                {
                    // Chapters are matched by AnchorIndex rather than by reference, so a BookMark
                    // equal in anchor counts as the same chapter.
                    if (_contents[i].AnchorIndex == _currentChapter.AnchorIndex)
                    {
                        return i;
                    }
                } 
            }

            return -1;
        }

        /// <summary>
        /// Shows the chapter being read and how far into it the reading is.
        /// </summary>
        private void ChangeChapterProgress()
        {
            var chapter = GetCurrentChapter();
            ChapterNameBlock.Text = chapter != null ? chapter.Content : "";
            // Skipped for an empty or inverted range, which would give a zero or negative length
            // to the percent conversion.
            if (_loadedTo > _loadedFrom)
            {
                // The slider shows progress within the current chapter only. For a chapter
                // spanning items 10..24 with _currentIndex 17, the offset is 7 out of a length of
                // 14.
                ContentProgressSlider.Value = Utilities.ContentNavigationUtilities.PageStartIndexToPercent(_currentIndex - _loadedFrom, _loadedTo - _loadedFrom);
            }
        }

        private BookMark GetCurrentChapter()
        {
            // The cached chapter is reused while the position has not moved past its end. The
            // start is not checked, so moves that go backward reset _currentChapter to null first.
            if (_currentChapter != null && _loadedFrom > -1 && _loadedTo >= _currentIndex)
            {
                return _currentChapter;
            }

            for (int i = 0; i < _contents.Count; i++)
            {
                if (i < _contents.Count - 1)
                {
                    // The first chapter starts at 0 rather than at its anchor, so items before the
                    // first bookmark count as part of it.
                    var from = i == 0 ? 0 : _contents[i].AnchorIndex;
                    var to = _contents[i + 1].AnchorIndex;

                    // With anchors 0, 10, 25 and _currentIndex 12, i = 0 gives 0..9 (no match) and
                    // i = 1 gives 10..25, which matches. The stored range is 10..24.
                    if (from <= _currentIndex && _currentIndex < to)
                    {
                        _loadedFrom = from;
                        _loadedTo = to - 1;
                        _currentChapter = _contents[i];
                        break;
                    }
                } 
                
                // Reached only if no earlier chapter matched. The last chapter then covers from
                // its anchor to the final content item. With anchors 0, 10, 25, 40 items and
                // _currentIndex 30, the range is 25..39.
                if (i == _contents.Count - 1)
                {
                    _loadedFrom = _contents[i].AnchorIndex;
                    _loadedTo = _formattingProcessor.ContentItems.Count - 1;
                    _currentChapter = _contents[i];
                }
            }

            // A range that came out as 0..0 is widened to the full content count, so the progress
            // slider still gets a non-empty range.
            if (_loadedTo == 0 && _loadedFrom == 0)
            {
                _loadedTo = _formattingProcessor.ContentItems.Count;
            }
            return _currentChapter;
        }

        public event EventHandler<int> BookmarkActivated;

        private void OnBookmarkActivated(int index)
        {
            var handler = BookmarkActivated;
            if (handler != null)
            {
                handler(this, index);
            }
        }

        private void GoBack(object sender, RoutedEventArgs e)
        {
            if (_ttsProcessor.IsPlaying)
            {
                // Not awaited, so closing and the events below proceed while the pause completes.
                Pause();
            }
            // The media keys go to the next popup from here on.
            _systemControls.ButtonPressed -= SystemControlsButtonPressedHandler;
            Close();
            // The reading position is reported only if playback was started at least once through
            // HandlePlayPause.
            if (_played)
            {
                OnBookmarkActivated(_currentIndex);
            }
            OnClosed();
        }

        private void OnClosed()
        {
            var handler = Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void ChangeSize()
        {
            this.Width = Window.Current.Bounds.Width;
            this.Height = Window.Current.Bounds.Height;
            this.ChangeBackGround();
        }

        private void ChangeBackGround()
        {
            // Portrait (taller than wide) gets the portrait root style; square or landscape gets
            // the default.
            LayoutRoot.Style = (Height > Width) ?
                (Style)Application.Current.Resources["HomeRootStylePortrait"]
                : (Style)Application.Current.Resources["HomeRootStyle"];
        }

        private async void ProgressChangedHandler(object sender, EventArgs e)
        {
            // The processor can raise this off the UI thread, so the index and the slider update
            // are marshalled to the dispatcher.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
             {
                 _currentIndex = _ttsProcessor.CurrentIndex;
                 this.ChangeChapterProgress();
             });
        }
                
        private void PlaybackFinishedHandler(object sender, EventArgs e)
        {
            // Continues from wherever the processor stopped. AddContent queues the next paragraph,
            // and Play restarts speech, which gives continuous reading across paragraphs.
            _currentIndex = _ttsProcessor.CurrentIndex;

            if (AddContent())
            {
                Play();
            }
            else
            {
                // No paragraph is left after the position, so the button returns to its play look.
                SetPauseState();
            }
        }

        public void SetBookInfo(DataModel.Objects.BookCover cover)
        {
            this._cover = cover;
            this.bookImage.Source = cover.ImageSource;
            // The no-image panel is shown when the cover path points into the app package rather
            // than to a stored file.
            this.noImagePanel.Visibility = cover.ImagePath.StartsWith("ms-appx:///") ?
                Visibility.Visible : Visibility.Collapsed;
            detailsBlock.DataContext = cover;
            this.pageTitle.Text = cover.Title;
        }

        private async void PlayPauseClickHandler(object sender, RoutedEventArgs e)
        {
            HandlePlayPause();
        }

        private async void HandlePlayPause()
        {
            if (_ttsProcessor.IsPlaying)
            {
                await this.Pause();
            }
            else
            {
                // CheckContent queues text starting from _currentIndex; if nothing can be queued,
                // nothing plays and _played stays unchanged.
                if (this.CheckContent())
                {
                    // Runs before the first play so the system media overlay shows the book's
                    // title, author and cover.
                    this.UpdateSystemControlsImageAndTitle();
                    _played = true;
                    this.Play();
                }
            }
        }

        public async Task Pause()
        {
            await _ttsProcessor.Pause();
            // The button switches to its play look only after the processor's pause has completed.
            SetPauseState();
        }

        private void Play()
        {
            // Playing always goes through the background-access request, so speech can continue
            // under the lock screen.
            this.EnableFunctioningUnderLockScreen();
        }

        private async void SetPauseState()
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                this.ButtonPlayPause.Style = (Style)Application.Current.Resources["BPlayAppBarButtonStyle"]; ;
            });
        }

        private async void SetPlayState()
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                this.ButtonPlayPause.Style = (Style)Application.Current.Resources["BPauseAppBarButtonStyle"]; ;
            });
        }

        private async void EnableFunctioningUnderLockScreen()
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => 
            {
                // Starts speech and then switches the button to its pause look; used as the
                // continuation for the access request.
                Action playAction = () =>
                {
                    _ttsProcessor.Play();
                    SetPlayState();
                };
                try
                {
                    if (!this.IsInBackground)
                    {
                        // In the foreground, playback starts when the background-access request
                        // completes, whatever its result.
                        Windows.ApplicationModel.Background.BackgroundExecutionManager.RequestAccessAsync().GetAwaiter().OnCompleted(playAction);
                    }
                    else
                    {
                        // Already in the background, so play starts directly without requesting
                        // access again.
                        playAction();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private bool CheckContent()
        {
            // Content is queued only when the processor has not played anything yet (-1) or is not
            // ahead of the popup's position. Short-circuiting skips AddContent otherwise, and
            // false is returned.
            return (_ttsProcessor.CurrentIndex == -1 || _ttsProcessor.CurrentIndex <= _currentIndex) && AddContent();    
        }

        private bool AddContent()
        {
            // Returns false only when the first paragraph fetched at the position is empty;
            // skipping over unspeakable paragraphs still ends in true.
            var items = _formattingProcessor.GetParagraphForward(_currentIndex);

            if (items.Count == 0)
            {
                return false;
            }

            var enumerable = FilterOutInappropriateContent(items);
            // Skips paragraphs made only of images, footnotes or blank text. For example, if the
            // paragraph at 5 holds items 5 and 6, both images, _currentIndex moves to 7 and the
            // next paragraph is fetched. The loop ends once the position passes the last content
            // item.
            while (enumerable.Count() == 0 && _currentIndex <= _formattingProcessor.ContentItems.Count - 1)
            {
                _currentIndex = items[items.Count - 1].Index + 1;
                items = _formattingProcessor.GetParagraphForward(_currentIndex);
                enumerable = FilterOutInappropriateContent(items);
            }

            // The start index goes with the text, so the processor can report its CurrentIndex in
            // content-item terms.
            _ttsProcessor.AddText(CitemsToStringArray(enumerable), _currentIndex);

            return true;            
        }

        private string[] CitemsToStringArray(IEnumerable<ContentItem> items)
        {
            List<string> strings = new List<string>();
            foreach (ContentItem item in items)
            {
                // Trimmed so surrounding whitespace is not sent to the synthesizer.
                strings.Add(item.Content.Trim());
            }
            return strings.ToArray();
        }

        private IEnumerable<ContentItem> FilterOutInappropriateContent(IEnumerable<ContentItem> items)
        {
            // Lazy filter; each Count() call in AddContent re-evaluates it over the current items.
            return items.Where(item =>  item.ItemType != ContentType.Image
                && item.ItemType != ContentType.Footnote 
                && !string.IsNullOrEmpty(item.Content) && item.Content.Trim() != String.Empty);
        }

        public int CurrentIndex
        {
            get { return _currentIndex; }
        }

        public bool Played
        {
            get { return _played; }
        }

        private void VoicesClickHandler(object sender, RoutedEventArgs e)
        {
            ShowList("LangList", "LangListTranslate", LangListTranslate);
        }

        private void ShowList(string name, string transformName, TranslateTransform transform)
        {
            _lisTranslateTransform = transform;
            // Remembers how to hide this same list so the overlay tap or a voice pick can close it
            // without knowing which list is open.
            _closeList = () => AnimateList(name, transformName, "HideListTransition");
            AnimateList(name, transformName, "ShowListTransition");

        }

        private void AnimateList(string name, string transformName, string transitionName)
        {
            // The show and hide storyboards are shared resources; each use retargets them to the
            // requested list and its transform.
            var storyboard = (Storyboard)this.Resources[transitionName];
            if (storyboard.GetCurrentState() != ClockState.Stopped)
            {
                // Stopped first because a storyboard's targets must not be changed while it is
                // active.
                storyboard.Stop();
            }

            // The storyboard's first child is expected to animate the transform and the second the
            // list element, in that order.
            Storyboard.SetTargetName(storyboard.Children[0], transformName);
            Storyboard.SetTargetName(storyboard.Children[1], name);
            storyboard.Begin();
        }

        private void ListShownHandler(object sender, object e)
        {
            // The back panel is shown as an overlay so a tap outside the list can close it.
            BackPanel.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }

        private void ListHiddenHandler(object sender, object e)
        {
            _closeList = null;
            if (_lisTranslateTransform != null)
            {
                // Resets the list's horizontal offset to -450 after hiding.
                _lisTranslateTransform.X = -450;
            }
            BackPanel.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        private async void VoiceSelectedHandler(object sender, SelectionChangedEventArgs e)
        {
            if (_closeList != null)
            {
                // Picking a voice also closes the voice list if it was opened through ShowList.
                _closeList();
            }

            var wasPlaying = false;
            if (_ttsProcessor.IsPlaying)
            {
                 await Pause();
                 wasPlaying = true;
            }

            _ttsProcessor.SetVoice(LangList.SelectedItem);
            // Persisted so GetSelectedVoiceIndex restores this voice the next time the popup
            // loads.
            ContentSettings.Instance.CurrentVoiceId = ((VoiceInformation)LangList.SelectedItem).Id;

            if (wasPlaying)
            {
                Play();
            }
        }

        private void BlackPanelTappedHandler(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (_closeList != null)
            {
                _closeList();
            }
        }

        private async void SliderManipulationCompletedHandler(object sender, Windows.UI.Xaml.Input.ManipulationCompletedRoutedEventArgs e)
        {
            var wasPlaying = false;
            if (_ttsProcessor.IsPlaying)
            {
                await Pause();
                wasPlaying = true;
            }

            // Seeking is skipped for an empty or inverted chapter range; AddContent then re-queues
            // from the unchanged position.
            if (_loadedTo > _loadedFrom)
            {
                // The slider percent maps back to an offset within the chapter. For a chapter
                // spanning 10..24, the converted offset is added to 10.
                _currentIndex = _loadedFrom + Utilities.ContentNavigationUtilities.PercentToPageStartIndex(
                                                         ((Slider)sender).Value, _loadedTo - _loadedFrom);
            }

            if (AddContent() && wasPlaying)
            {
                Play();
            }
        }

        private void RewClickHandler(object sender, RoutedEventArgs e)
        {
            HandleRew();
        }

        private void HandleRew()
        {
            // Moves through the chapter list selection, which fires ChapterSelectedHandler. If no
            // chapter is found, -1 - 1 = -2 is rejected and nothing happens.
            ChangeChapter(GetSelectedChapterIndex() - 1);
        }

        private void ChangeChapter(int chapterIndex)
        {
            // Indexes outside the list are ignored, so Rew on the first chapter and Fwd on the
            // last do nothing.
            if (chapterIndex > -1 && chapterIndex < _contents.Count)
            {
                ChaptersList.SelectedIndex = chapterIndex;
            }
        }

        private void FwdClickHandler(object sender, RoutedEventArgs e)
        {
            HandleFwd();
        }

        private void HandleFwd()
        {
            // If no current chapter is found, -1 + 1 = 0 selects the first chapter.
            ChangeChapter(GetSelectedChapterIndex() + 1);
        }

        public event EventHandler SystemPauseClicked;

        public event EventHandler SystemPlayClicked;

        private void OnSystemPauseClicked()
        {
            var handler = SystemPauseClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnSystemPlayClicked()
        {
            var handler = SystemPlayClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set by the owner; EnableFunctioningUnderLockScreen requests background access only when
        /// this is false.
        /// </summary>
        public bool IsInBackground { get; set; }

        private void InitializeTransportControls()
        {
            //retrieve the media transport control and register for event
            _systemControls = SystemMediaTransportControls.GetForCurrentView();
            // The Music type allows the Artist and Title fields to be filled in
            // UpdateSystemControlsImageAndTitle.
            _systemControls.DisplayUpdater.Type = MediaPlaybackType.Music;
            _systemControls.ButtonPressed += SystemControlsButtonPressedHandler;
            //enable the buttons on the control
            _systemControls.IsEnabled = true;
            _systemControls.IsPlayEnabled = true;
            _systemControls.IsPauseEnabled = true;
            _systemControls.IsNextEnabled = true;
            _systemControls.IsPreviousEnabled = true;
        }

        /// <summary>
        /// Makes the system overlay metadata be set once per popup instance.
        /// </summary>
        bool _isMetaDataSet = false;

        private async void UpdateSystemControlsImageAndTitle()
        {
            
            if (!_isMetaDataSet && _systemControls != null && _cover != null)
            {
                // Set before the await, so a second play during the file lookup does not start
                // another update.
                _isMetaDataSet = true;
                if (!_cover.ImagePath.StartsWith("ms-appx:///"))
                {
                    // A cover file that is missing or can't be opened leaves the thumbnail unset.
                    try
                    {
                        // Backslashes are substituted because the path-based file lookup expects a
                        // Windows path.
                        var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(_cover.ImagePath.Replace("/", "\\"));
                        _systemControls.DisplayUpdater.Thumbnail = RandomAccessStreamReference.CreateFromFile(file);
                    }
                    catch (Exception) { }
                }
                _systemControls.DisplayUpdater.MusicProperties.Artist = _cover.Author;
                _systemControls.DisplayUpdater.MusicProperties.Title = _cover.Title;
                // Without Update the system overlay keeps showing its previous metadata.
                _systemControls.DisplayUpdater.Update();
            }
        }

        private void MediaElementStateChangedHandler(object sender, RoutedEventArgs e)
        {
            // States not listed, such as opening or buffering, leave the system playback status as
            // it was.
            switch (Media.CurrentState)
            {
                case MediaElementState.Closed:
                    _systemControls.PlaybackStatus = MediaPlaybackStatus.Closed;
                    break;
                case MediaElementState.Paused:
                    _systemControls.PlaybackStatus = MediaPlaybackStatus.Paused;
                    break;
                case MediaElementState.Playing:
                    _systemControls.PlaybackStatus = MediaPlaybackStatus.Playing;
                    break;
                case MediaElementState.Stopped:
                    _systemControls.PlaybackStatus = MediaPlaybackStatus.Stopped;
                    break;
            }
        }

        /// <summary>
        /// The system raises this off the UI thread, so each action is dispatched before touching
        /// controls.
        /// </summary>
        private async void SystemControlsButtonPressedHandler(SystemMediaTransportControls sender, SystemMediaTransportControlsButtonPressedEventArgs args)
        {
            switch (args.Button)
            {
                
                case SystemMediaTransportControlsButton.Play:
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        OnSystemPlayClicked();
                        // Play and Pause both call the same toggle, so the result depends on
                        // whether speech is running, not on which button was pressed. The matching
                        // event is raised first.
                        HandlePlayPause();
                    });
                    break;
                case SystemMediaTransportControlsButton.Pause:
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        OnSystemPauseClicked();
                        HandlePlayPause();
                    });
                    break;
                case SystemMediaTransportControlsButton.Next:
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        // Next and Previous move by chapter, using the same path as the on-screen
                        // buttons.
                        HandleFwd();
                    });
                    break;
                case SystemMediaTransportControlsButton.Previous:
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        HandleRew();
                    });
                    break;
            }
        }
    }
}
