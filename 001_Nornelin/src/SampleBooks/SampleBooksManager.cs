/*
 * Inserts a packaged XML list of sample books into the book store, guarded by a settings flag,
 * through one async method on a singleton.
 */
using Nornelin.Settings;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Storage;
using System.Xml.Serialization;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace Nornelin.SampleBooks
{
    public class SampleBooksManager
    {
        private SampleBooksManager() { }
        private static SampleBooksManager current = new SampleBooksManager();

        public static SampleBooksManager Current
        {
            get { return current; }
        }


        public async Task AddSampleBooksIfNeeded() 
        {
            if (ContentSettings.Instance.AreSampleBooksAdded)
                return;
            
            // The flag is set before loading, so it is already true even when the loading below
            // fails.
            ContentSettings.Instance.AreSampleBooksAdded = true;
            // Any exception from reading, deserializing or inserting is swallowed.
            try
            {

                StorageFile packageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appx:///SampleBooks/books_default.xml"));
            
                XmlSerializer serializer = new XmlSerializer(typeof(BookInfoCollection));

                // The package file is deserialized straight into a BookInfoCollection, which is
                // passed whole to InsertList.
                BookInfoCollection bookCollection = (BookInfoCollection)serializer.Deserialize((await packageFile.OpenAsync(FileAccessMode.Read)).AsStreamForRead());
                await new Client.ELNONIX.Managers.BookInfoManager().InsertList(bookCollection);
            }
            catch (Exception)
            {
            }
            

        }
    }
}
