/*
 * Converts machine, Argo CD application and Argo CD gateway ids to and from ResourceSourceId by
 * passing the underlying string through unchanged.
 */
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public static class ResourceSourceIdExtensionMethods
{
    public static ResourceSourceId ToResourceSourceId(this MachineId value)
    {
        return new ResourceSourceId(value.Value);
    }
 
    public static ResourceSourceId ToResourceSourceId(this ArgoCDApplicationId value)
    {
        return new ResourceSourceId(value.Value);
    }

    public static ResourceSourceId ToResourceSourceId(this ArgoCDGatewayId value)
    {
        return new ResourceSourceId(value.Value);
    }

    /// <summary>
    /// The string is reused without checking which kind of id created it, so callers must know the
    /// source kind before converting back.
    /// </summary>
    public static MachineId ToMachineId(this ResourceSourceId value)
    {
        return value.Value.ToMachineId();
    }
    
    public static ArgoCDGatewayId ToArgoCDGatewayId(this ResourceSourceId value)
    {
        return value.Value.ToArgoCDGatewayId();
    }

    public static ArgoCDApplicationId ToArgoCDApplicationId(this ResourceSourceId value)
    {
        return value.Value.ToArgoCDApplicationId();
    }
}
