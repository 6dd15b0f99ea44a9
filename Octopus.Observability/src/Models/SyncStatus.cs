/*
 * Holds a sync status code with its message; only the constructor sets them.
 */
namespace Octopus.Observability.Models
{
    public class SyncStatus
    {
        public SyncStatus(SyncStatusCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public SyncStatusCode Code { get; private set; }

        public string Message { get; private set; }
    }
}
