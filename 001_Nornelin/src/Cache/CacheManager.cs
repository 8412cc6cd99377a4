using Windows.Storage;

namespace Nornelin.Cache
{
    /// <summary>
    /// Менеджер локального кэша, единственный для всего приложения
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// Константа, обозначающая кэш, как часть локального хранилища
        /// </summary>
        private const string CACHE_KEY = "CachedBookBath";

        /// <summary>
        /// Конструктор менеджера кэша, приватный
        /// </summary>
        private CacheManager()
        {
        }

        /// <summary>
        /// Метод, связывающий объект-единственный экземпляр управляющего кэшем, учитывая, что кэшу нужно быть только одному
        /// </summary>
        public static CacheManager Current
        {
            get { return current; }
        }

        /// <summary>
        /// Метод, сохранения локального кэша (путь до файла, хранящего сериализованный экземпляр кэша)
        /// </summary>
        /// <param name="filePath"> Путь до файла, хранящего сериализованный экземпляр кэша </param>
        public void SetCache(string filePath)
        {
            // The path goes into the local settings of the app, so it persists between launches on
            // this device only.
            ApplicationData.Current.LocalSettings.Values[CACHE_KEY] = filePath;
        }

        /// <summary>
        /// Метод, очищающий кэш книг
        /// </summary>
        public void ClearCache()
        {
            // An empty string marks a cleared cache, the same value GetCache returns when the key
            // was never set.
            SetCache("");
        }

        /// <summary>
        /// Метод, получения пути до файла, содержащего объект кэша
        /// </summary>
        /// <returns> Путь до файла, содержащего объект кэша </returns>
        public string GetCache()
        {
            var value = ApplicationData.Current.LocalSettings.Values[CACHE_KEY];
            // A missing key yields an empty string rather than null, so callers only need to check
            // for empty.
            return value == null ? "" : (string) value;
        }

        /// <summary>
        /// Created once with the type, through the private constructor; Current always returns this
        /// same instance.
        /// </summary>
        private static CacheManager current = new CacheManager();
    }
}
