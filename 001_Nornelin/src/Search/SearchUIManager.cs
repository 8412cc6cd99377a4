/*
 * Forwards search queries from one shared instance to the page shown in the window's root Frame,
 * if that page implements ISearchCompatible. The two methods differ only in calling HandleSearch
 * or HandleSearchByTyping.
 */
using System;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Search
{
    public class SearchUIManager
    {
        #region Singleton

        private SearchUIManager() { }

        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance.
        /// </summary>
        private static SearchUIManager current = new SearchUIManager();
        public static SearchUIManager Current
        {
            get { return SearchUIManager.current; }
        }

        #endregion Singleton


        #region Data Activity (Now only this)

        public void PerformQueryTask(String query)
        {
            // Any exception is swallowed; if the window content isn't a Frame, reading Content
            // from the null result throws and the query is silently dropped.
            try
            {
                Frame rootFrame = Windows.UI.Xaml.Window.Current.Content as Frame;

                ISearchCompatible root = rootFrame.Content as ISearchCompatible;
                if (root != null)
                {
                    root.HandleSearch(query);
                }
            }
            catch (Exception)
            {
            }
        }

        public void PerformQueryTaskByTyping(String query)
        {
            try
            {
                Frame rootFrame = Windows.UI.Xaml.Window.Current.Content as Frame;

                ISearchCompatible root = rootFrame.Content as ISearchCompatible;
                if (root != null)
                {
                    root.HandleSearchByTyping(query);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Data Activity (Now only this)
    }
}
