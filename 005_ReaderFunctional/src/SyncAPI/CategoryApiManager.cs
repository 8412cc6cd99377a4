using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nornelin.Api.Client;
using Nornelin.Api.Data.Models;
using Reader.Functional.Processors;

namespace Reader.Functional.SyncAPI
{
    public class CategoryApiManager : ApiManagerBase
    {
        /// <summary>
        /// Returns null when offline, with no matching account, when authorization fails, or when
        /// the server reports failure.
        /// </summary>
        public async Task<IEnumerable<ApiCategory>> DownloadCategories()
        {
            if (Shared.Utilities.WebUtilities.IsInternetAvailable())
            {
                Account = await GetAccount();
                if (Account != null)
                {
                    Processor = (NornelinProcessor) Processors.StoreProcessorFactory.GetProcessor(Account);
                    Client = Processor.Client;
                    var authSucceeded = await AuthorizationRequest();
                    if (authSucceeded)
                    {
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        // The category query is cancelled after 30 seconds.
                        cancellationTokenSource.CancelAfter(30000);
                        var response = await Client.QueryCategoryAsync(new QueryCategoryRequest {SkipDeleted = true}, cancellationTokenSource.Token);
                        return response.Success ? response.Categories : null;
                    }
                }
            }

            return null;
        }
    }
}
