/*
 * GetFeed awaits ProcessRequest, which asks a SyndicationClient to retrieve the feed at the given
 * URL. It then creates opds.xml in the app's local folder and copies the stream it got back into
 * that file.
 */
using System;
using System.IO;
using System.Threading.Tasks;


namespace Nornelin.OPDS
{
    using Windows.Storage;
    using Windows.Web.Syndication;

    public class OpdsProcessor
    {
        private async Task<Stream> ProcessRequest(string url)
        {
            var result = Client.RetrieveFeedAsync(new Uri(url));

            await result;

            return null;
        }

        /// <summary>
        /// Every access constructs a new SyndicationClient, so no client settings carry over
        /// between requests.
        /// </summary>
        private SyndicationClient Client
        {
            get
            {
                return new SyndicationClient();
            }
        }


        public async void GetFeed(string url)
        {
            var r = await this.ProcessRequest(url);

            // ReplaceExisting overwrites an earlier opds.xml instead of failing or picking a new
            // name.
            var file = await ApplicationData.Current.LocalFolder.CreateFileAsync(@"opds.xml", CreationCollisionOption.ReplaceExisting);

            var p = await file.OpenStreamForWriteAsync();

            await r.CopyToAsync(p);

            r.Dispose(); p.Dispose();
        }
    }
}
