/*
 * Response holding the update result as a string tiny type and, optionally, the resource that was
 * updated.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class UpdateDesiredResourceResponse
{
    protected UpdateDesiredResourceResponse()
    {
    }

    /// <summary>
    /// Converts the enum to its string form, and any enum value the conversion does not list throws
    /// here. UpdatedResource stays null unless assigned.
    /// </summary>
    public UpdateDesiredResourceResponse(UpdateDesiredResourceResponseResultEnum result)
    {
        Result = result.ToKubernetesManifestAppliedResponseResult();
    }

    [Required] public UpdateDesiredResourceResponseResult Result { get; set; }

    [Optional] public UpdatedResource? UpdatedResource { get; set; }
}
