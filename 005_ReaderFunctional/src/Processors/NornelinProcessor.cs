using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client;
using Nornelin.Api.Data.Models;
using Reader.Shared.Objects;
using Reader.Shared.Utilities;
using Windows.Web.Syndication;

namespace Reader.Functional.Processors
{
   /// <summary>
   /// The cloud account: signs in with the store's user name and password, and lists the
   /// account's books page by page.
   /// </summary>
   public class NornelinProcessor : OPDSProcessor
   {
      private const string ServiceUrlKey = "NornelinServiceUrl";
      // The stand-in server on this machine, as the README starts it.
      private const string DefaultServiceUrl = "http://127.0.0.1:5000/";
      private const int PageSize = 50;
      private static string serviceUrl;
      private int loadedCount;
      private bool hasMore;

      /// <summary>
      /// The address of the cloud service, ending with "/": the "NornelinServiceUrl" value of the
      /// app's local settings unless it is set here; the stand-in on this machine when neither
      /// names one.
      /// </summary>
      public static string ServiceUrl
      {
         get { return serviceUrl ?? (serviceUrl = AppSettingsManager.Current.GetValue(ServiceUrlKey) as string ?? DefaultServiceUrl); }
         set { serviceUrl = value; }
      }

      public ApiClient Client
      {
         get { return NornelinApiClientFactory.Current.GetClientInstance(ServiceUrl, Store.CustomData as string); }
      }

      public override bool RequiresAuthentificationToViewBookDetails { get { return true; } }
      public override bool CanScrollDown { get { return hasMore; } }
      public override bool CanScrollUp { get { return false; } }

      public async Task<bool> SendAuthorizationRequestAsync()
      {
         bool success = false;
         string message = null;
         try
         {
            success = await Client.TryAuthorizeAsync(Store.UserName, Store.Password, null, CancellationToken.None);
         }
         catch (Exception ex)
         {
            message = ex.Message;
         }
         OnAuthorizationResponseReceived(success, message);
         return success;
      }

      public override async void SendAuthorizationRequest()
      {
         await SendAuthorizationRequestAsync();
      }

      /// <summary>
      /// The account has one folder, its books; a request for it starts again at the first page.
      /// </summary>
      public override async Task<IStoreItem[]> SendFolderRequestAsync(IStoreItem folder, bool addToHistory)
      {
         loadedCount = 0;
         CurrentFeed = new SyndicationFeed(Store.Name, Store.Description, new Uri(ServiceUrl));
         return await SendScrollDownRequestAsync();
      }

      public override async Task<IStoreItem[]> SendScrollDownRequestAsync()
      {
         if (!Client.IsAuthorized && !await SendAuthorizationRequestAsync())
            return new IStoreItem[0];
         var response = await Client.QueryBookAsync(new QueryBookRequest { Skip = loadedCount, Take = PageSize, SkipDeleted = true, IncludeBookmarks = true, IncludePosition = true }, CancellationToken.None);
         if (!response.Success || response.Books == null)
            return new IStoreItem[0];
         loadedCount += response.Books.Count;
         hasMore = response.HasMore;
         return response.Books.Select(book => (IStoreItem)new NornelinStoreItem
         {
            ItemType = StoreItemType.Book,
            UID = book.Id.ToString(),
            Name = book.Title,
            Author = book.Author,
            Description = book.Description,
            IconPath = book.ThumbnailUrl,
            BookUrl = book.DownloadUrl,
            ContentType = ContentTypeOf(book.DownloadUrl),
            Version = book.Version,
            SynchronizationEnabled = book.SynchronizationEnabled,
            CustomData = book
         }).ToArray();
      }

      /// <summary>
      /// A book's format, from the extension of the file its address names.
      /// </summary>
      private static StoreContentType ContentTypeOf(string url)
      {
         StoreContentType type;
         return !string.IsNullOrEmpty(url) && Enum.TryParse(System.IO.Path.GetExtension(WebUtilities.GetFileNameFromUrl(url)).TrimStart('.'), true, out type) ? type : StoreContentType.Unknown;
      }
   }
}
