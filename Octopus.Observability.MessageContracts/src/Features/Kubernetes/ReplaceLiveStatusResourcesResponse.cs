/*
 * Empty response type paired with the replace live status command; it carries no data.
 */
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class ReplaceLiveStatusResourcesResponse
{
}
