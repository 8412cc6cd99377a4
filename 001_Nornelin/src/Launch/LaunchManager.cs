/*
 * Turns a launch argument string into app navigation. SerializeLaunchParameters packs a parameter
 * type, an action type and an argument string into JSON, and PerformParametrizedLaunch later reads
 * that JSON back and dispatches on it. A toast carrying OpenLibrary sets the library sorting
 * method and navigates to the library page. A tile carrying OpenBook looks up a book by file name
 * and shows it on the reading page. Empty input, unreadable JSON or any other type/action pairing
 * returns false.
 */
using Nornelin.AppResuming;
using Nornelin.Settings;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.SyncAPI;
using Nornelin.DataModel.Objects;
using Nornelin.Sync;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Runtime.Serialization.Json;

namespace Nornelin.Launch
{
    public class LaunchManager
    {
        /// <summary>
        /// OpenBook calls this only when it navigates to a new reading page, not when an open
        /// reading page switches books.
        /// </summary>
        void Sync()
        {
            // mark sync as converged
            new SyncApiManager().MarkBackgroundSyncIsDone();

            // sync
            SyncDispatcher.Current.PerformForegroundSynchronization();
        }
        public async Task<bool> PerformParametrizedLaunch(string arguments)
        {
            if (string.IsNullOrEmpty(arguments))
            {
                return false;
            }

            // Malformed JSON gives null here rather than an exception, so it ends in false below.
            var parameters = DeserializeLaunchParameters(arguments);
            if (parameters == null)
            {
                return false;
            }
            // Only Toast with OpenLibrary and Tile with OpenBook are handled; every other pairing
            // falls through to the final false.
            if (parameters.ParameterType == (int)LaunchParameterTypes.Toast)
            {
                if (parameters.ActionType == (int)LaunchActionTypes.OpenLibrary)
                {
                    // ActionArgs must parse as an integer, since OpenLibrary stores it as the
                    // sorting method.
                    OpenLibrary(parameters.ActionArgs);
                    return true;
                }
            }
            else if (parameters.ParameterType == (int)LaunchParameterTypes.Tile)
            {
                if (parameters.ActionType == (int)LaunchActionTypes.OpenBook)
                {
                    return await OpenBook(parameters.ActionArgs);
                }
            }
            return false;
        }


        public string SerializeLaunchParameters(LaunchParameterTypes parameterType, LaunchActionTypes actionType, string actionArguments)
        {
            DataContractJsonSerializer dataContractJsonSerializer =
                        new DataContractJsonSerializer(typeof(LaunchParameters));

            LaunchParameters contract = new LaunchParameters()
            {
                ParameterType = (int)parameterType,
                ActionType = (int)actionType,
                ActionArgs = actionArguments
            };

            MemoryStream stream = new MemoryStream();
            dataContractJsonSerializer.WriteObject(stream, contract);

            // The serializer writes UTF-8 JSON whose keys are the three DataMember names of
            // LaunchParameters, so DeserializeLaunchParameters can read it back.
            return Encoding.UTF8.GetString(stream.ToArray(), 0, (int)stream.Length);
        }

        LaunchParameters DeserializeLaunchParameters(string parameters)
        {
            DataContractJsonSerializer dataContractJsonSerializer =
                        new DataContractJsonSerializer(typeof(LaunchParameters));
            LaunchParameters result = null;
            try
            {
                // Any exception from reading is swallowed and leaves result null.
                result = (LaunchParameters)dataContractJsonSerializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(parameters)));
            }
            catch
            {
                
            }
            return result;
        }
        
        void OpenLibrary(string arguments)
        {
            // The sorting method is stored before navigating; a toast from NotificationsManager
            // supplies "10".
            ContentSettings.Instance.LibrarySortingMethod = int.Parse(arguments);
            var frame = Window.Current.Content as Frame;
            frame.Navigate(typeof(LibraryPage2));
        }

        public async Task<bool> OpenBook(string arguments)
        {
            Frame frame = Window.Current.Content as Frame;
            BookInfoCollection books = await new BookInfoManager().GetList();
            // Matches on file name without extension and ignores case, e.g. argument "mybook"
            // matches a book whose FilePath ends in "MyBook.epub".
            var bookList = books.Where(book => Path.GetFileNameWithoutExtension(book.FilePath).Equals(arguments, StringComparison.OrdinalIgnoreCase));


            if (bookList.Count() > 0)
            {
                // With several matches, the first in list order is used.
                var book = bookList.First().ToBookCover();

                // If a reading page is already shown, the book opens in place, and nothing happens
                // when it is the same file; sync runs only on the navigation path.
                if ((frame.Content != null) && (frame.Content is ReadingPage))
                {
                    if ((frame.Content as ReadingPage).FilePath != book.FilePath)
                    {
                        (frame.Content as ReadingPage).OpenBook(book);
                    }
                }
                else
                {
                    this.Sync();
                    // The book goes to ReadingPage wrapped in a one-element object array
                    // serialized by ObjectSerializer.
                    frame.Navigate(typeof(ReadingPage), new ObjectSerializer().SerializeParameters(new object[] { book }));
                }
                // True is returned for any match, including when that book was already open.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
