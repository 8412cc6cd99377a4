using System;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client;
using Nornelin.Api.Data.Models;

namespace Synchronization.Managers {
    public class RatingManager {
        private readonly ApiClient _client;
        private readonly CancellationTokenSource _token;

        public RatingManager(ApiClient client) {
            _client = client;
            _token = new CancellationTokenSource();
            // The deadline runs from construction and the token is shared, so every call made
            // through this instance is cancelled once thirty seconds have passed since the manager
            // was created, not thirty seconds per request.
            _token.CancelAfter(30000);
        }

        public async Task<GetRatingResponse> GetRating(string title, string author, Guid? bookId, bool authorized) {
            try {
                return await _client.GetRatingAsync(new GetRatingRequest {
                    Title = authorized && bookId != Guid.Empty ? null : title,
                    Author = authorized && bookId != Guid.Empty ? null : author,
                    BookId = authorized && bookId != Guid.Empty ? bookId : null,
                    IncludeAverage = true,
                    IncludeMy = authorized,
                    IncludeOthers = true
                }, _token.Token);
            } catch(Exception) {
                // Any failure, including cancellation, yields null, so callers must treat null as
                // "no rating available".
                return null;
            }
        }

        public async Task<PutRatingResponse> SubmitRating(string title, string author, double value, string text, Guid? bookId) {
            // The book identifier is sent only when title or author is missing; otherwise title
            // and author are used.
            var empty = (string.IsNullOrEmpty(author) || string.IsNullOrEmpty(title)) && bookId != Guid.Empty;
            // Unlike GetRating, failures here propagate to the caller.
            return await _client.PutRatingAsync(new PutRatingRequest {
                Author = empty ? null : author,
                Title = empty ? null : title,
                BookId = empty ? bookId : null,
                Value = value,
                Text = text
            }, _token.Token);
        }
    }
}
