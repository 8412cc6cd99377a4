/*
 * Runs one synchronization pass between local book, bookmark and category data and the remote
 * service through ApiClient, and records the outcome in the sync log. The constructor bundles the
 * DAO objects and factory callbacks into a SyncStorage, which the client reaches through an
 * ApiSynchronizationContext. Synchronize makes sure the client is authorized, loads the local
 * cache, runs the client sync under a time limit, and appends a SyncLog entry.
 * AddToSynchronizationList flags a book, saves it, and then triggers a full sync. Exceptions from
 * authorization, cache loading and the client sync are turned into a false return plus a log
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Client;
using Nornelin.Api.Client.Synchorinization;
using Synchronization.DAO;
using Synchronization.Objects;

namespace Synchronization.Managers
{
	public class SyncManager
    {
        private readonly SyncStorage _storage;

        private readonly IBookInfoManager _bookInfoManager;

        private readonly AuthorizationRequestHandler _sendAuthorizationRequest;
        private readonly ApiClient _client;

        private readonly CancellationTokenSource _token;
        private readonly ISyncLogDAO _logDao;

        public SyncManager(ISyncBookDAO dao,
            IBookInfoManager bookInfoManager,
            CreateBookmarkManagerInstanceHandler createBookmarkManagerInstanceHandler,
            CreateBookmarkInstanceHandler createBookmarkInstanceHandler,
            UpdateCurrentIndexInSettingsHandler updateIndexInSettingsHandler,
            FileOpeningHandler fileOpeningHandler,
            AuthorizationRequestHandler sendAuthorizationRequest, ApiClient client,
            ISyncLogDAO logDao, CreateCategorySubsetInstanceHandler createCategorySubsetInstanceHandler,
            ICategoryManager categoryDaoManager,
            SyncCategoryManager.CategoryInstanceHandler newCategoryInstanceHandler,
            LoadLastSyncTimeHandler loadLastSyncHadler, SaveLastSyncTimeHandler saveLastSyncHandler)
        {
            _client = client;
            _sendAuthorizationRequest = sendAuthorizationRequest;
            _bookInfoManager = bookInfoManager;
            _storage = new SyncStorage(dao, bookInfoManager,
                createBookmarkManagerInstanceHandler, createBookmarkInstanceHandler,
                updateIndexInSettingsHandler, fileOpeningHandler, createCategorySubsetInstanceHandler,
                categoryDaoManager, newCategoryInstanceHandler, loadLastSyncHadler, saveLastSyncHandler);
            // A single token source lives for the whole manager. Each sync links to it and cancels
            // 180000 ms (3 minutes) after that sync starts.
            _token = new CancellationTokenSource();
            _logDao = logDao;
        }

        /// <summary>
        /// The flag is saved before Synchronize runs. Synchronize's bool result is discarded, so
        /// callers can't tell whether the sync succeeded.
        /// </summary>
        public async Task AddToSynchronizationList(IBookInfo book)
        {
            book.SynchronizationEnabled = true;
            await _bookInfoManager.Update(book);
            await Synchronize();
        }

        /// <summary>
        /// Returns true only when the client reports success. The outer try covers authorization,
        /// cache loading and context setup. The inner try covers the client call and the
        /// success-path log write.
        /// </summary>
        public async Task<bool> Synchronize()
        {
            // Default failure entry used by both catch paths; the exception text is appended to
            // its message, giving "Connection error or API error. <message>".
            SyncLog log = new SyncLog()
            {
                Success = false,
                SynchronizationAttemptedAt = DateTime.Now,
                ErrorsInfo = "Connection error or API error.",
                ErrorType = SyncLog.LogType.Sync
            };

            try
            {
                //auth
                if (!_client.IsAuthorized)
                {
                    // Authorization is requested only when the client isn't already authorized. A
                    // refusal returns false without writing any log entry.
                    var auth = await _sendAuthorizationRequest();
                    if (!auth)
                        return false;
                }

                //sync
                await _storage.LoadLocalCache();
                // The context exposes the local storage to the client. The upload handler marks
                // every book it receives as confirmed and returns true without any other check.
                var context = new ApiSynchronizationContext(_storage, new BackgroundUploadManager())
                {
                    UploadConfirmHandler = (books, ct) =>
                    {
                        foreach (var book in books)
                        {
                            book.UploadConfirmed = true;
                        }
                        return Task.FromResult(true);
                    }
                };
                SynchronizationResult r;
                try
                {
                    // The linked source lets cancelling the shared _token also cancel this sync,
                    // on top of the per-call timeout. Disposing it after the call releases its
                    // timer.
                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_token.Token))
                    {
                        cts.CancelAfter(180000);
                        r = await _client.SynchronizeAsync(context, cts.Token);
                    }

                    //log
                    try
                    {
                        // This write has its own empty catch, so a logging failure can't change
                        // the result returned below. A new LogManager is created for each write.
                        await new LogManager(_logDao).AppendLog(new SyncLog()
                        {
                            Success = r.Success,
                            SynchronizationAttemptedAt = DateTime.Now,
                            ErrorsInfo = GetErrorsData(r.Errors),
                            ErrorType = SyncLog.LogType.Sync
                        });
                    }
                    catch (Exception)
                    { }

                    return r.Success;
                }
                catch (Exception ex)
                {
                    // Reached when the client sync throws; the failure is logged below and false
                    // is returned.
                    log.ErrorsInfo += " " + ex.Message;
                }

                // An exception from this write is caught by the outer catch, which appends its
                // message and tries to log again.
                await new LogManager(_logDao).AppendLog(log);

                return false;
            }
            catch (Exception ex)
            {
                // Catches failures from authorization, LoadLocalCache and context creation, and
                // from the failure-log write inside the outer try.
                log.ErrorsInfo += " " + ex.Message;
            }

            // This write is outside any try, so an exception from it reaches the caller.
            await new LogManager(_logDao).AppendLog(log);

            return false;
        }
        /// <summary>
        /// Null errors yield "No errors", even when Success is false. Otherwise the text is a
        /// header line plus one "Message:" line per error; an empty list gives only the header. For
        /// example, errors "A" and "B" give "Errors list:", "Message: A" and "Message: B" on
        /// separate lines.
        /// </summary>
        private string GetErrorsData(IEnumerable<SynchronizationError> errors)
        {
            if (errors == null)
                return "No errors";
            var sb = new StringBuilder();
            sb.AppendLine("Errors list:");
            foreach (var e in errors)
            {
                sb.AppendLine("Message: " + e.ErrorMessage);
            }
            return sb.ToString();
        }
    }
}
