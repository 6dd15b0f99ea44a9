/*
 * Pairs a resource status code with a message; both are set only by the constructor, as the
 * setters are private.
 */
using System.ComponentModel.DataAnnotations;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class ResourceStatusResource
{
    public ResourceStatusResource(StatusCodeResource code, string message)
    {
        Code = code;
        Message = message;
    }

    [Required] public StatusCodeResource Code { get; private set; }

    [Required] public string Message { get; private set; }
}
