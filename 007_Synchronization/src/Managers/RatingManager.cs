/*
 * Fetches and submits book ratings through the API client, identifying each book either by id or
 * by title and author, with a thirty-second timeout on every call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client;
using Nornelin.Api.Data.Models;

namespace Synchronization.Managers {
    public class RatingManager {
        private readonly ApiClient _client;

        public RatingManager(ApiClient client) {
            _client = client;
        }

        /// <summary>
        /// Only an authorized call with a non-null, non-empty bookId sends the id alone; otherwise
        /// title and author are sent with no id.
        /// </summary>
        public async Task<GetRatingResponse> GetRating(string title, string author, Guid? bookId, bool authorized) {
            try {
                // Each request has its own deadline, thirty seconds from its start.
                using var cts = new CancellationTokenSource(30000);
                return await _client.GetRatingAsync(new GetRatingRequest {
                    Title = authorized && bookId.HasValue && bookId != Guid.Empty ? null : title,
                    Author = authorized && bookId.HasValue && bookId != Guid.Empty ? null : author,
                    BookId = authorized && bookId.HasValue && bookId != Guid.Empty ? bookId : null,
                    IncludeAverage = true,
                    IncludeMy = authorized,
                    IncludeOthers = true
                }, cts.Token);
            } catch(Exception) {
                // Any failure, timeout included, becomes null for the caller.
                return null;
            }
        }

        public async Task<PutRatingResponse> SubmitRating(string title, string author, double value, string text, Guid? bookId) {
            // A missing author with a set bookId sends only the id, while a full title and author
            // are sent even when bookId is set.
            var empty = (string.IsNullOrEmpty(author) || string.IsNullOrEmpty(title)) && bookId.HasValue && bookId != Guid.Empty;
            using var cts = new CancellationTokenSource(30000);
            // Unlike GetRating, failures here reach the caller.
            return await _client.PutRatingAsync(new PutRatingRequest {
                Author = empty ? null : author,
                Title = empty ? null : title,
                BookId = empty ? bookId : null,
                Value = value,
                Text = text
            }, cts.Token);
        }
    }
}
