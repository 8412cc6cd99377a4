/*
 * Defines the contract for a client that talks to an online book store, plus the delegates and
 * small enums it uses. Most operations are void Send methods whose results come back through the
 * matching events. Authentication reports a success flag and a message, and folders arrive as
 * IStoreItem arrays. Book requests take an object state argument, and the matching handler
 * delegates have the same parameter so a caller can tell replies apart. Navigation state lives on
 * the processor itself: CurrentFolder, History, CurrentUrl and the CanGoBack and CanScroll flags.
 */
namespace Client.ELNONIX.Objects {
    using Client.ELNONIX.DAO;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Reader.Shared.Objects;

    //*******************************************************************
    public interface IStoreProcessor {
        IStore Store { get; set; } // the store provider uses to access the store servers

        bool RequiresAuthentificationToViewBookDetails { get; }
        /// <summary>
        /// Authorization, signup and password reset return nothing. Their outcomes arrive through
        /// the StoreAuthenticationHandler events as a bool and a message.
        /// </summary>
        void SendAuthorizationRequest();
        void SendSignUpRequest();
        void SendPasswordResetRequest();

        event StoreAuthenticationHandler PasswordRecovered;
        event StoreAuthenticationHandler AuthorizationResponseReceived;
        event StoreAuthenticationHandler SignupResponseReceived;

        /// <summary>
        /// The folder event and both portion events share StoreFolderResponseHandler, so each of
        /// them delivers a plain array of items.
        /// </summary>
        event StoreFolderResponseHandler GetFolderResponseReceived;
        event StoreItemImageCachedHandler ItemImageCached;
        event StoreBookDetailsHandler BookDetailsResponseReceived; ///< To get the details and download links of the specific book

        event CurrentFolderUpdatedHandler CurrentFolderUpdated;

        event StoreBookPurchaseCheckHandler PurchaseCheckPerformed; ///< event is raised when store finished performing IsBookPurchased
        event StoreBookDownloadLinkResultHandler DownloadLinkReceived;  ///< result of call to StoreProcessor.GetLink
        event StoreFolderResponseHandler GetNextPortionOfItemsResponseReceived;
        event StoreFolderResponseHandler GetPreviousPortionOfItemsResponseReceived;
        event StoreErrorHandler StoreErrorReceived;
        /// <summary>
        /// This is the only event using the standard System.EventHandler rather than a
        /// store-specific delegate.
        /// </summary>
        event System.EventHandler SearchFunctionalityAcquired;
        void SendRootFolderRequest();
        void SendFolderRequest(IStoreItem item);
        void SendBookDetailsRequest(string UID, object state); ///< Requests the details about the book corresponding to entry UID 
        void SendIsBookPurchasedRequest(string UID, object state); ///Sends request to the store to check, whether the book is purchased
        /// <summary>
        /// The result of this call is announced by ItemImageCached, which passes the item together
        /// with a local file path.
        /// </summary>
        void BegingGettingCachedItemImage(IStoreItem item);
        void SendBookDownloadLinkRequest(string UID, object state); ///Sends requests for the location of the book

        void SendScrollDownRequest();
        /// <summary>
        /// The one awaitable request: it returns the items as the task result rather than as an
        /// event argument.
        /// </summary>
        Task<IStoreItem[]> SendScrollDownRequestAsync();
        void SendScrollUpRequest();
        void SendRefreshRequest();

        /// <summary>
        /// CanGoBack, CanScrollDown and CanScrollUp are the flags paired with GoBack and the scroll
        /// requests.
        /// </summary>
        bool CanGoBack { get; }
        void GoBack();
        IStoreItem CurrentFolder { get; set; }

        bool CanScrollDown { get; }
        bool CanScrollUp { get; }

        string GeneratePurchasePage(IStoreItem item);
        string GenerateLoginScript();

        /// <summary>
        /// HasBookShelf pairs with SendBookShelfRequest, and HasSearchSupport pairs with
        /// PerformSearch.
        /// </summary>
        bool HasBookShelf { get; }
        void SendBookShelfRequest();
        bool HasSearchSupport { get; }
        void PerformSearch(string searchCriteria);

        void CancelOperations();
        /// <summary>
        /// Paired with SetCurrentFeedFromString, which takes no parameter.
        /// </summary>
        string CurrentFeedString { get; set; }
        void SetCurrentFeedFromString();
        string CurrentUrl { get; set; }
        List<IStoreItem> History { get; set; }
    }

    //*******************************************************************
    public delegate void StoreAuthenticationHandler(bool success, string message);
    /// <summary>
    /// Carries both a readable message and the exception behind it.
    /// </summary>
    public delegate void StoreErrorHandler(string message, System.Exception ex);
    public delegate void StoreFolderResponseHandler(IStoreItem[] items);
    public delegate void StoreItemImageCachedHandler(IStoreItem item, string localFilePath);

    //*******************************************************************
    public delegate void StoreBookDetailsHandler(IStoreItem item, object state);
    /// <summary>
    /// The state parameter here and in the next delegate mirrors the state argument of
    /// SendIsBookPurchasedRequest and SendBookDownloadLinkRequest.
    /// </summary>
    public delegate void StoreBookPurchaseCheckHandler(bool isPurchased, object state);
    public delegate void StoreBookDownloadLinkResultHandler(string downloadLink, string fileName, object state);
};

namespace Client.ELNONIX.Objects {
    // *****************************************************************
    public enum CategoryKind
    {
        /// <summary>
        /// ToRead and Reading become 2 and 3 by following Read = 1. UserCreated jumps to 255
        /// (0xFF), and no member is named 0.
        /// </summary>
        Read = 1, ToRead,
        Reading, // books that are currently read
        UserCreated = 0xFF
    }
};

namespace Client.ELNONIX.Objects {
    using System;
    using System.Collections.Generic;
    using Reader.Shared.Objects;

    //*******************************************************************
    public delegate void CurrentFolderUpdatedHandler(IStoreItem folder);
};

namespace Client.ELNONIX.Objects
{
    using System;

    //*******************************************************************
    public enum BookMarkType { Chapter = 1, Bookmark, Highlight };
}
