/*
 * Async callback that SyncManager awaits when the client is unauthorized; a false result stops the
 * sync.
 */
using System.Threading.Tasks;

namespace Synchronization.Managers
{
    public delegate Task<bool> AuthorizationRequestHandler();
}
