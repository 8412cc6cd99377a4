/*
 * Holds one store's configuration and the user's credentials for it. Most values are plain
 * auto-properties, while Name, Description, UserName and Password use backing fields and raise
 * PropertyChanged when assigned, so data-bound views can refresh. UserName and Password start as
 * empty strings rather than null, and both URL parameter arrays start as empty arrays.
 * SearchUrlParameters falls back to UrlParameters whenever its own array is empty.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Client.ELNONIX.Objects
{
    public class Store : IStore, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is copied to a local before the null check, so a handler removed by another
        /// thread between the check and the call cannot cause a call on null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Auto-properties like this one raise no PropertyChanged, so bound views are not told when
        /// they change.
        /// </summary>
        public int Id { get; set; }

        string name;
        public string Name
        {
            get { return name; }
            set
            {
                // The notification is raised on every assignment, even when the new value equals
                // the old one.
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool UserNameIsEmail { get; set; }

        string description;
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }
        public string ProcessorType { get; set; }
        public string IconPath { get; set; }
        public string BigIconPath { get; set; }
        
        /// <summary>
        /// Starts as an empty string, so reading UserName before any assignment returns an empty
        /// string rather than null.
        /// </summary>
        string userName = "";
        /// <summary>
        /// Tells XmlSerializer to write this property as an element of type string.
        /// </summary>
        [XmlElementAttribute(typeof(string))]
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        string password = "";
         [XmlElementAttribute(typeof(string))]
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }
       
        
        public bool AllowsSignUp { get; set; }
        public string ServiceURL { get; set; }
        public object CustomData { get; set; }

        public bool AllowsEditing { get; set; }

        string[] urlParameters = new string[] { };
        public string[] UrlParameters
        {
            get { return urlParameters; }
            set { urlParameters = value; }
        }

        string[] searchUrlParameters = new string[] { };
        public string[] SearchUrlParameters
        {
            get
            {
                // With the search array empty and UrlParameters set to {"a","b"}, the getter
                // returns {"a","b"}. Assigning an empty array turns the fallback back on.
                if (searchUrlParameters.Length > 0)
                    return searchUrlParameters;
                else
                    return UrlParameters;
            }
            set { searchUrlParameters = value; }
        }

        public bool DownloadsInBrowser { get; set; }
        
        public bool PurchasesInBrowser { get; set; }

        public bool PurchasesInExtBrowser { get; set; }

        public bool BookShelfInBrowser { get; set; }

        public string BookShelfUrl { get; set; }
        public string SearchUrl { get; set; }
        public string LoginScript { get; set; }
        public string LoggedInPage { get; set; }
        public string LogOutLink { get; set; }
        public bool DontAskAboutBrowserSignIn { get; set; }
        public string PurchaseSuccessURL { get; set; }
        public string[] DownloadAllowingURLs { get; set; }

        public string MessageBeforePurchase { get; set; }

        public bool CantSignIn { get; set; }
        public bool CantSearch { get; set; }

        public string ForgotPasswordLink { get; set; }

        public string SignUpLink { get; set; }

        public bool HasPasswordResetFunctionality { get; set; }

        public DateTime LastOpened { get; set; }

        public bool MustSignIn { get; set; }

        public bool EmailIsNeededForSignup { get; set; }

        /// <summary>
        /// Kept apart from UserName, which UserNameIsEmail says may already hold an email.
        /// </summary>
        public string UserEmail { get; set; }
    }
}
