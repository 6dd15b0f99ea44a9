using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

/// <summary>
/// The approval service bound to this provider, so the precondition and contributor get this
/// provider's service rather than another ITSM provider's.
/// </summary>
public interface IServiceNowApprovalService : IApprovalService
{
}
