using Nornelin.Api.Data.Models;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using Reader.Shared.Utilities;
using Synchronization.Managers;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Reader.Functional.SyncAPI
{
    /// <summary>
    /// Gets and submits book ratings for the signed-in account. Each call checks connectivity and
    /// account before any request and rebuilds Processor and Client from the current account.
    /// </summary>
    public class RatingApiManager : ApiManagerBase
    {
        /// <summary>
        /// Method for getting the rating from the RatingManager
        /// </summary>
        /// <param name="title">The title of the book we want the rating from</param>
        /// <param name="author">The author of the book we want the rating from</param>
        /// <param name="bookId">The id of the book, can be null</param>
        /// <returns></returns>
        public async Task<GetRatingResponse> GetRating(string title, string author, Guid? bookId)
        {
            //creating local variable to be returned at the end
            GetRatingResponse getRatingResponse;
            //if the server can't find the title or the author or the name or the author are empty don't bother make the call to the RatingApi Manager and return null
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(author))
                return getRatingResponse = null;

            //if the internet is not available return null 
            if (WebUtilities.IsInternetAvailable() == false)
                return null;

            //if the account doesn't get set for the first time exit the method and return null
            this.Account = await this.GetAccount();
            // A missing account ends the call before the processor cast, which needs an account to
            // pick a store processor.
            if (this.Account == null)
                return null;

            //creating instance of BookSet Processor and casting the base processor to it
            this.Processor = (NornelinProcessor)StoreProcessorFactory.GetProcessor(this.Account);
            // Client has to come from the processor that was just built so the rating request goes
            // to the store of the current account.
            this.Client = this.Processor.Client;

            //bool to get the Authorization request
            var isAuthenticated = await this.AuthorizationRequest();
            //creatin instace of ratingmanager which takes as input the client that i've instatiated previously
            var ratingManager = new RatingManager(this.Client);
            //asigning getRatingResponse to the response from the  rating manager
            getRatingResponse = await ratingManager.GetRating(title, author, bookId, isAuthenticated);

            //returning the getRatingResponse
            return getRatingResponse;
        }

        /// <summary>
        /// method for submiting the rating 
        /// </summary>
        /// <param name="title">The title of the book we want to submit the ratin for</param>
        /// <param name="author">the author of the book we want to submit the rating for</param>
        /// <param name="value">Then new value of the rating</param>
        /// <param name="text">The new text of the rating</param>
        /// <param name="uid">Is used for identifying the book</param>
        /// <returns></returns>
        public async Task<PutRatingApiResponse> SubmitRating(
            string title,
            string author,
            double value,
            string text,
            string uid)
        {
            //check if the internet is avilable if it is not available return Client.InternalResult.InternetUnavailable
            if (WebUtilities.IsInternetAvailable() == false)
                return new PutRatingApiResponse { InternalResult = PutRatingApiResponse.ClientInternalResult.InternetUnavailable };


            /*check if the account isn't set ot set it*/

            this.Account = await this.GetAccount();
            //if this.Account is still null return Client.InternalResult.AccountMissing
            if (this.Account == null)
                return new PutRatingApiResponse { InternalResult = PutRatingApiResponse.ClientInternalResult.AccountMissing };

            //set the Processor
            this.Processor = (NornelinProcessor)StoreProcessorFactory.GetProcessor(this.Account);
            // Unlike GetRating, a failed authorization here stops the call and reports
            // AuthorizationFailed before any request is made.
            this.Client = this.Processor.Client;

            //declared Guid set to empty
            Guid bookId = Guid.Empty;

            //check if the title or the author are empty then parse the uid to the Guid
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(author))
                Guid.TryParse(uid, out bookId);

            //check if we are authenticated return Client.InternalResult.AuthorizationFailed
            if (await this.AuthorizationRequest() == false)
                return new PutRatingApiResponse { InternalResult = PutRatingApiResponse.ClientInternalResult.AuthorizationFailed };
            //create instance of the RatingManager
            var ratingManager = new RatingManager(this.Client);
            //setting the putRatingApiResponse to an instance of it to have a place to store the response from the ApiRespons

            PutRatingApiResponse putRatingApiResponse = new PutRatingApiResponse();
            // Ok only records that the local checks passed. The outcome of the server call is
            // carried separately in ApiInitialResponse.
            putRatingApiResponse.InternalResult = PutRatingApiResponse.ClientInternalResult.Ok;


            //put the responseFromRatingsubmit to an instance of the response from the rating manager
            var responseFromRatingSubmit = await ratingManager.SubmitRating(title, author, value, text, bookId);

            //return the putRatingApiResponse
            putRatingApiResponse.ApiInitialResponse = responseFromRatingSubmit;
            // With both title and author present, bookId stays Guid.Empty even when uid is set. An
            // unparsable uid also leaves it Guid.Empty.
            return putRatingApiResponse;
        }

    }
}
