using System;
using System.Threading.Tasks;
using Windows.Media;
using Windows.Media.SpeechSynthesis;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Reader.Shared.TTS;

namespace Reader.Functional.TTS
{
    public partial class TextToSpeechProcessor : ITextToSpeechProcessor
    {
        private MediaElement _mediaElement;
        private SpeechSynthesizer _synt;
        private string[] _words;
        private string _ssml;
        private int _wordIndex;
        private VoiceInformation _voice;
        private bool _isPlaying;
        /// <summary>
        /// Stays -1 until AddText supplies the position of the first queued word within the whole
        /// text.
        /// </summary>
        private int _realIndex = -1;

        public TextToSpeechProcessor(MediaElement mediaElement)
        {
            _mediaElement = mediaElement;
        }

        private void BindMediaEvents()
        {
            _mediaElement.MarkerReached += BookmarkReachedHandler;
            _mediaElement.MediaEnded += PlaybackFinishedHandler;
        }

        private void UnbindMediaEvents()
        {
            _mediaElement.MarkerReached -= BookmarkReachedHandler;
            _mediaElement.MediaEnded -= PlaybackFinishedHandler;
        }

        /// <summary>
        /// Jumps progress to the word count so CurrentIndex lands one past the last word before
        /// finish is reported; handlers are unbound first so no late marker can advance it further.
        /// </summary>
        private void PlaybackFinishedHandler(object sender, RoutedEventArgs e)
        {
            UnbindMediaEvents();
            _wordIndex = _words.Length;
            OnProgressChanged();
            FisnishSpeech();
        }

        /// <summary>
        /// One mark follows every word, so each marker reached means one more word has been spoken.
        /// </summary>
        private void BookmarkReachedHandler(object sender, TimelineMarkerRoutedEventArgs e)
        {
            _wordIndex++;
            OnProgressChanged();
        }

        private void FisnishSpeech()
        {
            _isPlaying = false;
            OnPlaybackFinished();
        }

        private SpeechSynthesizer Synt
        {
            get { return _synt ?? (_synt = new SpeechSynthesizer()); }
        }

        /// <summary>
        /// Does nothing when no words are queued; handlers are bound before synthesis so markers
        /// from the new source are counted.
        /// </summary>
        public async Task Play()
        {
            if (_words != null && _words.Length != 0)
            {
                _isPlaying = true;
                try
                {
                    BindMediaEvents();
                    var stream = await Synt.SynthesizeSsmlToStreamAsync(SSML);
                    // The element is stopped and its old markers cleared before the new source is
                    // set, so markers from an earlier passage cannot fire against it.
                    _mediaElement.Stop();
                    _mediaElement.Markers.Clear();
                    _mediaElement.SetSource(stream, stream.ContentType);
                    // Synthesized marks are copied onto the element because MarkerReached only
                    // fires for markers in its Markers collection.
                    for (var i = 0; i < stream.Markers.Count; i++)
                    {
                        var mediaMarker = stream.Markers[i];
                        _mediaElement.Markers.Add(new TimelineMarker
                        {
                            Text = mediaMarker.Text,
                            Time = mediaMarker.Time,
                            Type = mediaMarker.MediaMarkerType
                        });
                    }
                    _mediaElement.Play();
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// While playing, the chosen voice is only stored; it reaches the synthesizer on a later
        /// call made while stopped.
        /// </summary>
        public void SetVoice(object voice)
        {
            _voice = (VoiceInformation)voice;
            if (!_isPlaying)
            {
                Synt.Voice = _voice;
            }
        }

        /// <summary>
        /// Unbinding here means markers reached while paused no longer move progress.
        /// </summary>
        public async Task Pause()
        {
            _mediaElement.Pause();
            UnbindMediaEvents();
            _isPlaying = false;
        }

        public bool IsPlaying { get { return _isPlaying; } }

        public event EventHandler PlaybackFinished;

        public event EventHandler ProgressChanged;

        /// <summary>
        /// Absolute position in the whole text: with realIndex 100 and 3 words spoken, this gives
        /// 103.
        /// </summary>
        public int CurrentIndex { get { return _realIndex + _wordIndex; } }

        /// <summary>
        /// Clearing the cached SSML forces SSML to be rebuilt from the new words on the next Play.
        /// </summary>
        public void AddText(string[] words, int realIndex)
        {
            _mediaElement.Stop();
            _ssml = string.Empty;
            _wordIndex = 0;
            _words = words;
            _realIndex = realIndex;
        }

        private void OnProgressChanged()
        {
            if (ProgressChanged != null) ProgressChanged(this, EventArgs.Empty);
        }

        private void OnPlaybackFinished()
        {
            if (PlaybackFinished != null) PlaybackFinished(this, EventArgs.Empty);

        }

        /// <summary>
        /// Built once per AddText and cached; the cache is reused until AddText clears it.
        /// </summary>
        private string SSML
        {
            get
            {
                if (!string.IsNullOrEmpty(_ssml)) return _ssml;
                if (_words.Length == 0) return string.Empty;
                // When only the last word remains, reading restarts from the first word.
                if (_words.Length - 1 == _wordIndex)
                {
                    _wordIndex = 0;
                }
                // Creating new SSML text
                _ssml = "<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"" +
                        _voice.Language + "\">";
                // Each word goes in a CDATA section so markup characters in the text are not
                // parsed as SSML.
                _ssml += "<![CDATA[";
                for (var i = _wordIndex; i < _words.Length; i++)
                {
                    _ssml += _words[i];
                    // A mark after every word except the last, and END after the last, gives one
                    // marker per word; the PART number is the array position of the word before
                    // it.
                    _ssml += i < _words.Length - 1 ? "]]><mark name=\"PART" + i + "\"/><![CDATA[" : "]]><mark name=\"END\"/>";
                }
                _ssml += "</speak>";

                return _ssml;
            }
        }
    }
}
