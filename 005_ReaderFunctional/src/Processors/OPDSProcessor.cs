using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Client.ELNONIX.Objects;
using Reader.Shared.Objects;
using Reader.Shared.Utilities;
using Windows.Web.Syndication;

namespace Reader.Functional.Processors
{
   /// <summary>
   /// Browses an OPDS catalog: the store's service URL is the root feed, entries become store
   /// items through OPDSExtensions, and the feed's "next", "previous" and "search" links page and
   /// search it.
   /// </summary>
   public class OPDSProcessor : StoreProcessorBase, IStoreProcessor
   {
      private IStoreItem[] currentItems = new IStoreItem[0];
      private string searchTemplate;
      // The current feed's own address: CurrentUrl is the last one asked, which may be the
      // feed's OpenSearch description.
      private string feedUrl;
      // The list shows pages in a row: its "previous" link is its first page's, its "next" link
      // its last page's.
      private string previousLink;
      private string nextLink;
      // The thread the processor is made on (the UI thread), which its answers are raised on.
      private readonly SynchronizationContext context = SynchronizationContext.Current;

      public SyndicationFeed CurrentFeed { get; protected set; }
      public string CurrentFeedString { get; set; }
      public IStoreItem CurrentFolder { get; set; }
      public List<IStoreItem> History { get; set; } = new List<IStoreItem>();

      public event StoreAuthenticationHandler PasswordRecovered;
      public event StoreAuthenticationHandler AuthorizationResponseReceived;
      public event StoreAuthenticationHandler SignupResponseReceived;
      public event StoreFolderResponseHandler GetFolderResponseReceived;
      public event StoreItemImageCachedHandler ItemImageCached;
      public event StoreBookDetailsHandler BookDetailsResponseReceived;
      public event CurrentFolderUpdatedHandler CurrentFolderUpdated;
      public event StoreBookPurchaseCheckHandler PurchaseCheckPerformed;
      public event StoreBookDownloadLinkResultHandler DownloadLinkReceived;
      public event StoreFolderResponseHandler GetNextPortionOfItemsResponseReceived;
      public event StoreFolderResponseHandler GetPreviousPortionOfItemsResponseReceived;
      public event StoreErrorHandler StoreErrorReceived;

      protected override string ApiServiceUri
      {
         get { return Store.ServiceURL; }
      }

      public virtual bool RequiresAuthentificationToViewBookDetails { get { return false; } }
      public bool CanGoBack { get { return History.Count > 0; } }
      public virtual bool CanScrollDown { get { return nextLink != null; } }
      public virtual bool CanScrollUp { get { return previousLink != null; } }
      public bool HasBookShelf { get { return !string.IsNullOrEmpty(Store.BookShelfUrl) && !Store.BookShelfInBrowser; } }
      public bool HasSearchSupport { get { return !Store.CantSearch && searchTemplate != null; } }

      #region folders

      /// <summary>
      /// Loads the folder's feed (the root feed for null) and makes it the current one; with
      /// addToHistory the folder left behind can be gone back to.
      /// </summary>
      public virtual async Task<IStoreItem[]> SendFolderRequestAsync(IStoreItem folder, bool addToHistory)
      {
         if (addToHistory && CurrentFeed != null)
            History.Add(CurrentFolder);
         CurrentFolder = folder;
         CurrentFolderUpdated?.Invoke(folder);
         return await LoadFeedAsync(folder == null ? WithParameters(Store.ServiceURL, Store.UrlParameters) : folder.BookUrl);
      }

      public virtual async Task<IStoreItem[]> SendScrollDownRequestAsync()
      {
         return await LoadFeedAsync(nextLink, first: false);
      }

      public void SendRootFolderRequest()
      {
         History.Clear();
         Raise(SendFolderRequestAsync(null, false), () => GetFolderResponseReceived);
      }

      public void SendFolderRequest(IStoreItem item)
      {
         Raise(SendFolderRequestAsync(item, true), () => GetFolderResponseReceived);
      }

      public void SendScrollDownRequest()
      {
         Raise(SendScrollDownRequestAsync(), () => GetNextPortionOfItemsResponseReceived);
      }

      public void SendScrollUpRequest()
      {
         Raise(LoadFeedAsync(previousLink, last: false), () => GetPreviousPortionOfItemsResponseReceived);
      }

      public void SendRefreshRequest()
      {
         Raise(LoadFeedAsync(CurrentUrl), () => GetFolderResponseReceived);
      }

      public void GoBack()
      {
         IStoreItem folder = History[History.Count - 1];
         History.RemoveAt(History.Count - 1);
         Raise(SendFolderRequestAsync(folder, false), () => GetFolderResponseReceived);
      }

      public void SendBookShelfRequest()
      {
         Raise(LoadFeedAsync(Store.BookShelfUrl), () => GetFolderResponseReceived);
      }

      /// <summary>
      /// The search template comes from the feed's search link, either directly or from the
      /// OpenSearch description it points at.
      /// </summary>
      public void PerformSearch(string searchCriteria)
      {
         // A catalog without search finds nothing.
         if (searchTemplate == null)
         {
            Raise(Task.FromResult(new IStoreItem[0]), () => GetFolderResponseReceived);
            return;
         }
         string url = WithParameters(searchTemplate.Replace("{searchTerms}", Uri.EscapeDataString(searchCriteria)), Store.SearchUrlParameters);
         Raise(LoadFeedAsync(url), () => GetFolderResponseReceived);
      }

      public void CancelOperations()
      {
         CancelAllRequests();
      }

      public void SetCurrentFeedFromString()
      {
         CurrentFeed = new SyndicationFeed();
         CurrentFeed.Load(CurrentFeedString);
      }

      /// <summary>
      /// Loads a feed as the list's first page, its last, or (a folder, the root, a search) both.
      /// </summary>
      private async Task<IStoreItem[]> LoadFeedAsync(string url, bool first = true, bool last = true)
      {
         var response = await SendWebClientRequestAsync(url, Store.UserName, Store.Password);
         if (response == null)
            return new IStoreItem[0];
         CurrentFeedString = await response.Content.ReadAsStringAsync();
         SetCurrentFeedFromString();
         feedUrl = url;
         if (first)
            previousLink = GetFeedLink("previous");
         if (last)
            nextLink = GetFeedLink("next");
         currentItems = CurrentFeed.Items.Select(item => (IStoreItem)item.ToOPDSStoreItem(url)).Where(item => item != null).ToArray();
         foreach (var item in currentItems.Where(item => string.IsNullOrEmpty(item.UID)))
            item.UID = item.BookUrl;
         RequestSearchTemplate(url);
         return currentItems;
      }

      private void RequestSearchTemplate(string feedUrl)
      {
         SyndicationLink link = CurrentFeed.Links.FirstOrDefault(l => "search".Equals(l.Relationship, StringComparison.OrdinalIgnoreCase));
         if (link == null || searchTemplate != null)
            return;
         string href = link.Uri.IsAbsoluteUri ? link.Uri.AbsoluteUri : PathUtilities.JoinRelativeUrlWithBaseUrl(feedUrl, link.Uri.OriginalString);
         if (Uri.UnescapeDataString(href).Contains("{searchTerms}"))
         {
            searchTemplate = Uri.UnescapeDataString(href);
            OnSearchFunctionalityAcquired();
         }
         else
         {
            SendWebClientRequest(href, null, ResponseType.OpenSearchDescription);
         }
      }

      private string GetFeedLink(string relationship)
      {
         SyndicationLink link = CurrentFeed == null ? null : CurrentFeed.Links.FirstOrDefault(l => relationship.Equals(l.Relationship, StringComparison.OrdinalIgnoreCase));
         if (link == null)
            return null;
         return link.Uri.IsAbsoluteUri ? link.Uri.AbsoluteUri : PathUtilities.JoinRelativeUrlWithBaseUrl(feedUrl, link.Uri.OriginalString);
      }

      private static string WithParameters(string url, string[] parameters)
      {
         if (parameters == null || parameters.Length == 0)
            return url;
         return url + (url.Contains("?") ? "&" : "?") + string.Join("&", parameters);
      }

      protected async void Raise(Task<IStoreItem[]> request, Func<StoreFolderResponseHandler> handler)
      {
         try
         {
            IStoreItem[] items = await request;
            if (context != null)
               context.Post(state => handler()?.Invoke(items), null);
            else
               handler()?.Invoke(items);
         }
         catch (Exception ex)
         {
            HandleError("Store_Processor_Base_Connectivity_Error", ex);
         }
      }

      #endregion

      #region books

      private IStoreItem FindItem(string UID)
      {
         return currentItems.FirstOrDefault(item => item.UID == UID);
      }

      public void SendBookDetailsRequest(string UID, object state)
      {
         BookDetailsResponseReceived?.Invoke(FindItem(UID), state);
      }

      /// <summary>
      /// A catalog keeps no purchases of its own, so a book counts as not purchased.
      /// </summary>
      public void SendIsBookPurchasedRequest(string UID, object state)
      {
         PurchaseCheckPerformed?.Invoke(false, state);
      }

      public void SendBookDownloadLinkRequest(string UID, object state)
      {
         string link = FindItem(UID)?.BookUrl ?? UID;
         DownloadLinkReceived?.Invoke(link, WebUtilities.GetFileNameFromUrl(link), state);
      }

      public string GeneratePurchasePage(IStoreItem item)
      {
         return item.BookUrl;
      }

      public string GenerateLoginScript()
      {
         return Store.LoginScript;
      }

      /// <summary>
      /// Covers are kept in the store's cache folder under a name made from their address;
      /// an icon that is not on the web is reported as it is.
      /// </summary>
      public async void BegingGettingCachedItemImage(IStoreItem item)
      {
         string url = item.IconPath;
         if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
         {
            ItemImageCached?.Invoke(item, url);
            return;
         }
         string fileName = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))) + Path.GetExtension(new Uri(url).AbsolutePath);
         if (await GetFileFromCache(fileName) != null)
            OnDownloadCompleted(CacheFolder + FOLDER_SEPARATOR + fileName, item, ResponseType.BookImageDownload);
         else
            DownloadFile(url, CacheFolder, fileName, item, ResponseType.BookImageDownload);
      }

      #endregion

      #region accounts

      public virtual void SendAuthorizationRequest()
      {
         OnAuthorizationResponseReceived(false, null);
      }

      protected void OnAuthorizationResponseReceived(bool success, string message)
      {
         AuthorizationResponseReceived?.Invoke(success, message);
      }

      public void SendSignUpRequest()
      {
         SignupResponseReceived?.Invoke(false, Store.SignUpLink);
      }

      public void SendPasswordResetRequest()
      {
         PasswordRecovered?.Invoke(false, Store.ForgotPasswordLink);
      }

      #endregion

      #region StoreProcessorBase

      protected override void HandleError(string message, Exception ex)
      {
         StoreErrorReceived?.Invoke(message, ex);
      }

      protected override void OnResponseReceived(ResponseType type, Stream responseStream, object state)
      {
         if (type == ResponseType.OpenSearchDescription)
         {
            XElement url = XDocument.Load(responseStream).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Url" && ((string)e.Attribute("type") ?? "").Contains("atom"));
            if (url != null)
            {
               searchTemplate = (string)url.Attribute("template");
               OnSearchFunctionalityAcquired();
            }
         }
      }

      protected override void OnDownloadCompleted(string resultFilePath, object state, ResponseType type)
      {
         ItemImageCached?.Invoke((IStoreItem)state, "ms-appdata:///local/" + resultFilePath.Replace(FOLDER_SEPARATOR, "/"));
      }

      #endregion
   }
}
