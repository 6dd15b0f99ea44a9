using System.ComponentModel.DataAnnotations;

namespace Octopus.Observability.MessageContracts.Features.Monitor;

/// <summary>An error that a Kubernetes monitor, or the server on its behalf, reports to the user; Code is a MonitorErrorCode name.</summary>
public class MonitorErrorResource
{
    public MonitorErrorResource(string message, string code)
    {
        Message = message;
        Code = code;
    }

    [Required] public string Message { get; private set; }

    [Required] public string Code { get; private set; }
}
