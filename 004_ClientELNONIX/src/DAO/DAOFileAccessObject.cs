/*
 * Coordinates access to one file through tokens. A caller takes a read or write token with
 * GenerateToken, a writer awaits GetWritePermission until its own token carries the writing flag,
 * and each caller returns its token with RedeemToken. LastTokenRedeemed fires once the list is
 * empty. A separate feed slot, filled by SetFeed, is read by GetFeedAsync with a bounded wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Client.ELNONIX.DAO
{
    public class DAOFileAccessObject
    {
        /// <summary>
        /// Tokens in the order they were generated; this order decides which waiting writer gets
        /// the flag next.
        /// </summary>
        private List<DAOFileAccessToken> operationTokens = new List<DAOFileAccessToken>();
        private IList feed;
        public string FilePath { get; set; }
        /// <summary>
        /// Raised by RedeemToken whenever the list is empty after a removal attempt, even when the
        /// token was not found.
        /// </summary>
        public event EventHandler LastTokenRedeemed;
        private void OnLastTokenRedeemed()
        {
            if (LastTokenRedeemed != null)
            {
                LastTokenRedeemed(this,EventArgs.Empty);
            }
        }
        public String GenerateToken(DAOFileAccessToken.Permission permission)
        {
            // The "N" format gives 32 hex digits without hyphens, and every lookup compares tokens
            // ignoring case.
            string token = Guid.NewGuid().ToString("N");
            var operationToken = new DAOFileAccessToken()
            {
                AccessPermission = permission,
                Token = token
            };

            operationTokens.Add(operationToken);

         

            if( permission == DAOFileAccessToken.Permission.Write )
            {
                var jobInProgressCount =
                operationTokens.Where(active => active.WritingInProgress).Count();

               
                // A writer gets the flag at once only if no token holds it; otherwise it must wait
                // in GetWritePermission.
                if( jobInProgressCount == 0 )
                {
                    operationToken.WritingInProgress = true;
                }
            }

            return token;
        }

        public void RedeemToken(string token)
        {
            for (int i = 0; i < operationTokens.Count; i++ )
                 {
                     if( operationTokens[i].Token.Equals(token,StringComparison.OrdinalIgnoreCase) )
                     {
                         // Only the first match is removed; an unknown token removes nothing.
                         operationTokens.RemoveAt(i);
                         break;
                     }
                 }

            if( operationTokens.Count() == 0 )
            {
                OnLastTokenRedeemed();
            }
           
        }  

        
        public async Task<IList> GetFeedAsync()
        {
            int delayInterval = 500;
            int delayCounter = 0;
            int delayLimit = 3000;
            // Polls every 500 ms for at most 3000 ms, six waits in all, and then returns the feed
            // even if it is still null.
            while (feed == null && delayCounter<delayLimit)
            {
                await Task.Delay(delayInterval);
                delayCounter += delayInterval;

            }

            return feed;


        }

        public void SetFeed(IList feed)
        {
            this.feed = feed;
        }


        public async Task GetWritePermission(string token)
        {

            while (true)
            {


                var runningJobs =
                operationTokens.Where(
                        rToken => rToken.Token.Equals(token, StringComparison.OrdinalIgnoreCase) &&
                                  rToken.WritingInProgress);


                var hasRunningJobsOnFile = runningJobs.Count() > 0;
                if (hasRunningJobsOnFile)
                {

                    break;
                }

                //Dictate a write-flag to  the first write-permission in queue if no jobs are currently running
                var writingJobs = operationTokens.Where(
                    opToken => opToken.AccessPermission == DAOFileAccessToken.Permission.Write &&
                       !opToken.Token.Equals(token, StringComparison.OrdinalIgnoreCase));

                // With no other writer, this token takes the flag and the wait ends; an unknown
                // token ends the wait without any flag.
                if (writingJobs.Count() == 0)
                {
                    var pendingAccessJobs = operationTokens.Where(
                          cToken => cToken.Token.Equals(token, StringComparison.OrdinalIgnoreCase));

                    if (pendingAccessJobs.Count() > 0)
                    {
                        pendingAccessJobs.First().WritingInProgress = true;

                    }




                    break;





                }


                // The flag goes to the first other writer in list order, and this token keeps
                // polling until the writers ahead of it are redeemed.
                if (writingJobs.Where(active => active.WritingInProgress).Count() == 0)
                {
                    (writingJobs.First()).WritingInProgress = true;
                }

                await Task.Delay(500);


            }




        }



    } //EOC
} //EOF
