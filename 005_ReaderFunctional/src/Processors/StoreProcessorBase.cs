/*
 * Provides the network and file plumbing for store access, reporting all results through the
 * abstract callbacks rather than return values. Plain GETs and POSTs go through a new HttpClient
 * per call, and JSON bodies are sent to ApiServiceUri with HttpWebRequest. Subclasses receive
 * response streams in OnResponseReceived, saved file paths in OnDownloadCompleted and failures in
 * HandleError. HttpClients are tracked in a list while in flight so CancelAllRequests can cancel
 * them, and a cancelled call swallows its TaskCanceledException and yields a null response.
 * Downloads are written into the app's local folder, replacing any file of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Client.ELNONIX.Objects;
using System.Net;
using System.Runtime.Serialization.Json;
using Reader.Shared.Utilities;
using Windows.Storage;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Reader.Functional.Processors
{
   public abstract partial class StoreProcessorBase
   {
      #region private members
      /// <summary>
      /// Tags each request so the same response callback can tell what kind of reply it is
      /// handling.
      /// </summary>
      protected enum ResponseType
      {
         Authorization,
         Signup,
         Category,
         CategoryFileDownload,
         BookImageDownload,
         BookDetails,
         BookDownloadLink,
         PurchaseCheck,
         OpenSearchDescription,
         PasswordRecovery
      }
      /// <summary>
      /// Clients are added just before sending and removed once a response or cancellation comes
      /// back, so this holds only requests CancelAllRequests can still reach.
      /// </summary>
      private List<HttpClient> webClients = new List<HttpClient>();
      /// <summary>
      /// HttpWebRequests that CancelAllRequests aborts and removes.
      /// </summary>
      private List<HttpWebRequest> requests = new List<HttpWebRequest>();
      #endregion

      #region properties

      /// <summary>
      /// Sent as the user-agent header on both HttpClient paths.
      /// </summary>
      private string userAgent = "nornelin_wp";
      /// <summary>
      /// Endpoint that every SendJsonRequest posts to, supplied by the subclass.
      /// </summary>
      protected abstract string ApiServiceUri { get; }
      /// <summary>
      /// Joins folder and file names in DownloadFile's result path and in CacheFolder.
      /// </summary>
      protected string FOLDER_SEPARATOR = @"\";
      /// <summary>
      /// Set to the URL of the latest HttpClient request before it is sent, so it reflects the last
      /// request started rather than the last one finished.
      /// </summary>
      public string CurrentUrl { get; set; }
      /// <summary>
      /// Carries the serialized body, response type and caller state from SendJsonRequest through
      /// GotRequestStream to QueryResponseCallbak.
      /// </summary>
      private class RequestState
      {
         public HttpWebRequest Request { get; set; }
         public Stream Stream { get; set; }
         public byte[] Bytes { get; set; }
         public ResponseType ResponseType { get; set; }
         public string DownloadFolder { get; set; }
         public string DownloadedFileName { get; set; }
         public string Url { get; set; }
         public object State { get; set; }
      }

      #endregion

      #region abstract methods

      /// <summary>
      /// The exception may be null, as when SendWebClientRequest gets a null response.
      /// </summary>
      protected abstract void HandleError( string message, Exception ex );
      /// <summary>
      /// None of the shown callers dispose the stream after this call.
      /// </summary>
      protected abstract void OnResponseReceived( ResponseType type, Stream responseStream, object state );
      /// <summary>
      /// The path is relative to the app's local folder, built as folder, separator, file name.
      /// </summary>
      protected abstract void OnDownloadCompleted( string resultFilePath, object state, ResponseType type );

      #endregion

      public event EventHandler SearchFunctionalityAcquired;
      protected virtual void OnSearchFunctionalityAcquired()
      {
         if (SearchFunctionalityAcquired != null)
         {
            SearchFunctionalityAcquired(this, EventArgs.Empty);
         }
      }
      
      #region services

      [XmlIgnore]
      public IStore Store { get; set; }

      private void AddRequestToList(HttpWebRequest request)
      {
         requests.Add(request);
      }

      /// <summary>
      /// List.Remove returns false rather than throwing when the item is absent.
      /// </summary>
      private void RemoveRequestFromList(HttpWebRequest request)
      {
         try
         {
            requests.Remove(request);
         }
         catch { }
      }

      private void AddWebClientToList(HttpClient client)
      {
         webClients.Add(client);
      }

      private void RemoveWebClientFromList(HttpClient client)
      {
         try
         {
            webClients.Remove(client);
         }
         catch { }

      }

      /// <summary>
      /// Walks both lists from the end so removing the current element does not shift the unvisited
      /// ones.
      /// </summary>
      protected void CancelAllRequests()
      {
         for( int i = requests.Count - 1; i >= 0; --i )
         {
            try
            {
               requests[i].Abort();
            }
            catch { }

            // Runs even if Abort threw, so every request is dropped from the list.
            RemoveRequestFromList( requests[i] );
         }

         for( int i = webClients.Count - 1; i >= 0; --i )
         {
            try
            {
               // Removal sits inside the try, so a client whose cancellation throws stays in the
               // list.
               webClients[i].CancelPendingRequests();
               RemoveWebClientFromList( webClients[i] );
            }
            catch( Exception )
            {
               // Cancellation of web client request fails with exception in windows 8 but it is OK for our purposes
            }
         }
      }

      protected void SendWebClientRequest(string url, object state, ResponseType type)
      {
         SendWebClientRequest(url, state, type, null, null);
      }

      /// <summary>
      /// Returns the full culture name when its lowercased form contains "fr", "it", "es" or "ru",
      /// else an empty string, which suppresses the header. For example "fr-CA" gives "fr-CA" and
      /// "en-US" gives "".
      /// </summary>
      private string AcceptLanguage
      {
         get
         {
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("fr") ||
                System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("it") ||
                System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("es") ||
                System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("ru"))
            {
               return System.Globalization.CultureInfo.CurrentCulture.Name;
            }
            return "";
         }
      }

      /// <summary>
      /// Credentials are attached only when both user name and password are non-empty. A cancelled
      /// request returns null instead of throwing, so callers must check for null.
      /// </summary>
      protected async Task<HttpResponseMessage> SendWebClientRequestAsync(string url, string userName, string password)
      {
         CurrentUrl = url;
         
         var handler = new HttpClientHandler();
         
         HttpClient webClient = new HttpClient(handler);
         webClient.DefaultRequestHeaders.Add("user-agent", userAgent);
         if (!string.IsNullOrEmpty(AcceptLanguage))
         {
            webClient.DefaultRequestHeaders.Add("Accept-Language", AcceptLanguage);
         }
         if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
         {
            handler.Credentials = new NetworkCredential(userName, password);
         }

         AddWebClientToList(webClient);

         HttpResponseMessage response = null;

         try
         {
             response = await webClient.GetAsync(url);
         }
         catch(Exception ex)
         {
             // The type comparison is exact, so only TaskCanceledException itself is swallowed.
             if (!ex.GetType().Equals(typeof(TaskCanceledException)))
             {
                 throw ex;
             }
         }

         RemoveWebClientFromList(webClient);

         return response;
      }

      /// <summary>
      /// Fire-and-forget: failures reach the subclass through HandleError, never as exceptions to
      /// the caller. The body is read fully as a string and re-encoded to UTF-8 bytes before being
      /// handed over. A null response, including after cancellation, is reported with a null
      /// exception, and null Content reports nothing.
      /// </summary>
      protected async void SendWebClientRequest(string url, object state, ResponseType type, string userName, string password)
      {
         HttpResponseMessage response;
         try
         {
            response = await SendWebClientRequestAsync(url, userName, password);
         }
         catch (Exception ex)
         {
            HandleError("Store_Processor_Base_Connectivity_Error", ex);
            return;
         }
         if (response != null)
         {
            if (response.Content != null)
            {
               // Reading the whole body here means the subclass always gets a seekable
               // MemoryStream.
               string result = await response.Content.ReadAsStringAsync();
               OnResponseReceived(type, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(result)), state);
            }
         }
         else
         {
            HandleError("Store_Processor_Base_Response_Reading_Error", null);
         }
      }

      protected void SendJsonRequest( DataContractJsonSerializer serializer, object content, bool post, ResponseType type )
      {
         SendJsonRequest( serializer, content, post, type, null );
      }

      /// <summary>
      /// The content is serialized to bytes up front, then the request stream is opened
      /// asynchronously. Without post the request keeps HttpWebRequest's default method.
      /// </summary>
      protected void SendJsonRequest( DataContractJsonSerializer serializer, object content, bool post, ResponseType type, object state )
      {
         MemoryStream ms = new MemoryStream();
         serializer.WriteObject( ms, content );

         HttpWebRequest request = (HttpWebRequest)WebRequest.Create( ApiServiceUri );
         
         if( post )
            request.Method = "POST";
         // The callback chain continues in GotRequestStream and then QueryResponseCallbak.
         request.BeginGetRequestStream( new AsyncCallback( GotRequestStream ) , new RequestState()
            {
               Request = request, 
               Bytes = ms.ToArray(),
               ResponseType = type,
               State = state
            } );
      }
      
      protected void SendHttpRequest( string url, object state, bool post, ResponseType type )
      {
         SendHttpRequest( url, state, post, type, null, null );
      }

      /// <summary>
      /// Headers go on the request message rather than the client defaults. Unlike
      /// SendWebClientRequest, a null response after cancellation calls neither OnResponseReceived
      /// nor HandleError.
      /// </summary>
      protected async void SendHttpRequest( string url, object state, bool post, ResponseType type, string userName, string password )
      {
         CurrentUrl = url;
         HttpClientHandler handler = new HttpClientHandler();
         HttpClient webClient = new HttpClient(handler);
         // Create the request message
         HttpRequestMessage request = new HttpRequestMessage(post?HttpMethod.Post:HttpMethod.Get, url);

         request.Headers.UserAgent.ParseAdd(userAgent);
         if (!string.IsNullOrEmpty(AcceptLanguage))
         {
            request.Headers.AcceptLanguage.ParseAdd(AcceptLanguage);
         }

         if (!string.IsNullOrEmpty( userName ) && !string.IsNullOrEmpty( password ))
         {
            // Stops the handler from using default credentials in place of the supplied ones.
            handler.UseDefaultCredentials = false;
            handler.Credentials = new NetworkCredential(userName, password);
         }
        
         AddWebClientToList(webClient);

         HttpResponseMessage httpResponse = null;
         
         try
         {
             // The inner try swallows only cancellation; rethrown errors and stream-reading
             // failures fall to the outer catch.
             try
             {
                 httpResponse = await webClient.SendAsync(request);             
             }
             catch (Exception ex)
             {
                 if (!ex.GetType().Equals(typeof(TaskCanceledException)))
                 {
                     throw ex;
                 }
             }
         
             RemoveWebClientFromList(webClient);

             if (httpResponse != null)
             {
                 // The network stream is passed on directly, unbuffered, unlike the string path in
                 // SendWebClientRequest.
                 Stream stream = await httpResponse.Content.ReadAsStreamAsync();
                 OnResponseReceived(type, stream, state);
             }             
         }
         catch (Exception ex)
         {
             HandleError("Store_Processor_Base_Connectivity_Error", ex);
         }
      }

      private void GotRequestStream( IAsyncResult state )
      {
         try
         {
            RequestState requestState = state.AsyncState as RequestState;
            HttpWebRequest request = requestState.Request;
            // The request stream must be closed, here by using, before BeginGetResponse is called.
            using( Stream stream = request.EndGetRequestStream( state ) )
            {
               stream.Write( requestState.Bytes, 0, requestState.Bytes.Length );
            }
            request.BeginGetResponse( new AsyncCallback( QueryResponseCallbak ), requestState );
         }
         catch( Exception ex )
         {
            HandleError( "Store_Processor_Base_Connectivity_Error", ex );
         }
      }

      private void QueryResponseCallbak( IAsyncResult state )
      {
         try
         {
            RequestState requestState = state.AsyncState as RequestState;
            // EndGetResponse throws on HTTP error statuses as well as network faults, and both end
            // up in HandleError.
            WebResponse response = requestState.Request.EndGetResponse( state );
            OnResponseReceived( requestState.ResponseType, response.GetResponseStream(), requestState.State );
         }
         catch( Exception ex )
         {
            HandleError( "Store_Processor_Base_Connectivity_Error", ex );
         }
      }
      #endregion

      /// <summary>
      /// This HttpClient is never added to webClients, so CancelAllRequests cannot stop a download.
      /// For example, folder "Stores\A" and file "b.jpg" report "Stores\A\b.jpg".
      /// </summary>
      protected async void DownloadFile( string url, string folderName, string destinationFileName, object state, ResponseType type )
      {
         try
         {
          Stream stream = await new System.Net.Http.HttpClient().GetStreamAsync( url );

         if( stream != null )
         {
            // SaveFileLocally is awaited, so OnDownloadCompleted fires after the file is written.
            await SaveFileLocally( folderName, destinationFileName, stream );
            OnDownloadCompleted( folderName + FOLDER_SEPARATOR + destinationFileName, state, type );
         }
         }
         catch( Exception ex )
         {
            HandleError( "Store_Processor_Base_Connectivity_Error", ex );
         }
      }

      private async Task SaveFileLocally(string folder, string fileName, Stream fileStream)
      {
         StorageFolder storageFolder = await new PathUtilities().GetComplexFolder(folder, ApplicationData.Current.LocalFolder);
         StorageFile savedFile = null;
         try
         {
             // GetFileAsync throws when the file is absent, so FileNotFoundException just means
             // there is nothing to replace.
             savedFile = await storageFolder.GetFileAsync(fileName);
         }
         catch (FileNotFoundException) { }
         if (savedFile != null)
         {
             try
             {
                 await savedFile.DeleteAsync();
             }
             catch
             {
                 // If the old file cannot be deleted, nothing is written and the method still
                 // returns normally, so DownloadFile reports completion anyway.
                 return;
             }
         }
         // CreateFileAsync with no collision option fails if the name exists, which is why any old
         // file is deleted first.
         StorageFile file = await storageFolder.CreateFileAsync(fileName);
                    
         // Rewrite file            
         MemoryStream buffer = new MemoryStream();
         await fileStream.CopyToAsync(buffer);
         byte[] bytes = buffer.ToArray();
         // The whole content is buffered in memory before writing.
         using (var stream = await file.OpenStreamForWriteAsync())
         {
             stream.Write(bytes, 0, bytes.Length);
             stream.Dispose();

             // The source stream is disposed only when the write path is reached.
             fileStream.Dispose();
         }
      }

      /// <summary>
      /// Returns null when the file is not in the cache folder. Store must be set, since
      /// CacheFolder reads Store.Name.
      /// </summary>
      protected async Task<StorageFile> GetFileFromCache(string fileName)
      {
         StorageFolder storageFolder = await new PathUtilities().GetComplexFolder(CacheFolder, ApplicationData.Current.LocalFolder);
         StorageFile searchedFile = null;
         try
         {
            searchedFile = await storageFolder.GetFileAsync(fileName);
         }
         catch (FileNotFoundException) { }
         if (searchedFile != null)
         {
            return searchedFile;
         }

         return null;
      }

      protected string CacheFolder
      {
         get
         {
             // For a store named "Books" this gives "Stores\Books\Cache".
             return "Stores" + FOLDER_SEPARATOR + Store.Name + FOLDER_SEPARATOR + "Cache";
         }
      }
   }
}
