namespace Client.ELNONIX.Objects {
    using Client.ELNONIX.DAO;
    using System;
    using Reader.Shared.Objects;
    using Synchronization;

    //*******************************************************************
    public interface IStore {
        int Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string ProcessorType { get; set; }
        string IconPath { get; set; }
        string BigIconPath { get; set; }
        string UserName { get; set; }
        bool UserNameIsEmail { get; set; }
        string Password { get; set; }
        bool AllowsSignUp { get; set; }
        bool AllowsEditing { get; set; }
        string ServiceURL { get; set; }
        /// <summary>
        /// Holds processor-specific user state such as a session ID, so a processor can restore it
        /// instead of initializing it again.
        /// </summary>
        object CustomData { get; set; } // usually, processors have private fields to store some user data, like session ID; to avoid re-initialization of these fields when they are necessary, these fields are used
        string[] UrlParameters { get; set; }   // how many parameters there is in Url
        /// <summary>
        /// When equal to UrlParameters, the search URL accepts the same URL parameters.
        /// </summary>
        string[] SearchUrlParameters { get; set; } // if the same as UrlParameters, indicates, that search URL accepts the same url parameters
        // if no electronic purchase in app available, should purchases be available in browser
        bool DownloadsInBrowser { get; set; }
        /// <summary>
        /// The browser flags apply when in-app electronic purchase is not available.
        /// </summary>
        bool PurchasesInBrowser { get; set; }
        bool PurchasesInExtBrowser { get; set; }
        bool BookShelfInBrowser { get; set; }
        string BookShelfUrl { get; set; }
        string SearchUrl { get; set; }
        string LoginScript { get; set; }
        string LoggedInPage { get; set; }
        string LogOutLink { get; set; }
        /// <summary>
        /// Asks whether to sign in through the browser so that logging out works there.
        /// </summary>
        bool DontAskAboutBrowserSignIn { get; set; } // ask if should sign in to log out (gutenberg)
        string PurchaseSuccessURL { get; set; }
        string[] DownloadAllowingURLs { get; set; }
        string MessageBeforePurchase { get; set; }

        bool CantSignIn { get; set; }
        bool CantSearch { get; set; }

        string ForgotPasswordLink { get; set; }
        string SignUpLink { get; set; }
        bool HasPasswordResetFunctionality { get; set; }
        /// <summary>
        /// Recorded per store, so stores can be ordered or checked by when they were last used.
        /// </summary>
        DateTime LastOpened { get; set; }

        bool MustSignIn { get; set; }

        string UserEmail { get; set; }
        bool EmailIsNeededForSignup { get; set; }
    }
}

namespace Client.ELNONIX.Objects
{
    //*******************************************************************
    public enum FormattingType
    {
        /// <summary>
        /// Only the first two members have fixed values; the rest number on from 1, so inserting or
        /// reordering members shifts every value after it and breaks any stored numbers.
        /// </summary>
        ForegroundColor = 0, FontWeight = 1, //Italics, Underline, Normal, Bold

        Image,

        Paragraph, ParagraphStarts,
        PageBreak,

        Title, TitleStarts,

        Emphasis, Epigraph, Annotation, EmptyLine, Poem,
        Subtitle, Cite,

        Note, EpubNote,

        TextAuthor,

        InternalLink, Section,

        Video, AnnotationBody
    }
    //*******************************************************************
    public enum ContentType
    {
        /// <summary>
        /// Values after Text count up from 0, so reordering changes stored values.
        /// </summary>
        Text = 0, Image, Paragraph, LineBreak,
        Footnote
    }
};
