using Reader.Shared.Objects.Epub;
using System;
using System.Threading.Tasks;

namespace Reader.Shared.TTS
{
    /// <summary>
    /// Playback contract for reading text aloud.
    /// </summary>
    public interface ITextToSpeechProcessor
    {
        /// <summary>
        /// Повторное включение воспроизведения после паузы или старт
        /// </summary>
        Task Play();
        /// <summary>
        /// Голос из списка, выбранный пользователем (установка из вне приложения  - приостанавление, пересоздание speechSynthesizer)
        /// </summary>
        void SetVoice(object voice);

        /// <summary>
        /// Пауза. 
        /// </summary>
        Task Pause();
        bool IsPlaying { get; }
        event EventHandler PlaybackFinished;
        event EventHandler ProgressChanged;
        /// <summary>
        /// Position in the text being read; ProgressChanged signals when it moves.
        /// </summary>
        int CurrentIndex { get; }
        /// <summary>
        /// realIndex ties the given words to their position in the book, so progress can be mapped
        /// back to it.
        /// </summary>
        void AddText(string[] words, int realIndex);
    }
}
