/*
 * Exposes the container's own DeepClone as a static cloner; a null input throws when DeepClone is
 * called.
 */
using Octopus.Data.Model.Cloning;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

public class DeploymentActionContainerDeepCloner : IDeepCloner<DeploymentActionContainer>
{
    public static DeploymentActionContainer DeepClone(DeploymentActionContainer input) => input.DeepClone();
}
