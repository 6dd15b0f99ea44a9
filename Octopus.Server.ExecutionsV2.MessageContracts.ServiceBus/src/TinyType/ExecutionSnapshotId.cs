/*
 * A typed string id with no generated default. ToExecutionSnapshotId wraps a string into it, and
 * it can be converted to either a ReleaseId or a RunbookSnapshotId.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ExecutionSnapshotId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ExecutionSnapshotId(string value) : base(value)
        {
        }
    }
    
    public static class ExecutionSnapshotIdExtensionMethods
    {
        public static ExecutionSnapshotId ToExecutionSnapshotId(this string value)
        {
            return new ExecutionSnapshotId(value);
        }
        
        /// <summary>
        /// This conversion and ToRunbookRunSnapshotId both pass the same underlying string on, to
        /// ToReleaseId and ToRunbookSnapshotId respectively. One value can therefore become either
        /// type, and the caller decides which applies.
        /// </summary>
        public static ReleaseId ToDeploymentSnapshotId(this ExecutionSnapshotId value)
        {
            return value.Value.ToReleaseId();
        }
        
        public static RunbookSnapshotId ToRunbookRunSnapshotId(this ExecutionSnapshotId value)
        {
            return value.Value.ToRunbookSnapshotId();
        }
    }
}
