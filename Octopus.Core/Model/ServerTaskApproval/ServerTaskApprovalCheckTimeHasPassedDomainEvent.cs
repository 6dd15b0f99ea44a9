using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTaskApproval
{
    /// <summary>
    /// Raised for an incomplete approval when it is time to check its change again.
    /// </summary>
    public class ServerTaskApprovalCheckTimeHasPassedDomainEvent : DomainEvent
    {
        public ServerTaskApprovalCheckTimeHasPassedDomainEvent(ServerTaskApproval serverTaskApproval)
        {
            ServerTaskApproval = serverTaskApproval;
        }

        public ServerTaskApproval ServerTaskApproval { get; }
    }
}
