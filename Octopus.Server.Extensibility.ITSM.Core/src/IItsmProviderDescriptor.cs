/*
 * Identifies an ITSM provider by its short name, full name and approval provider id.
 */
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.ITSM.Core;

public interface IItsmProviderDescriptor
{
    string ShortName { get; }
    string FullName { get; }
    ApprovalProviderId ProviderId { get; }
}
