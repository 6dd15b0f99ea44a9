/*
 * Names a desired resource with its expected type and, when set, its actual type. ActualType is
 * neither in the constructor nor required, so it may stay null.
 */
using System.ComponentModel.DataAnnotations;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class UnexpectedAppliedResource
{
    public UnexpectedAppliedResource(DesiredResourceId desiredResourceId, string expectedType)
    {
        DesiredResourceId = desiredResourceId;
        ExpectedType = expectedType;
    }

    [Required] public DesiredResourceId DesiredResourceId { get; set; }

    [Required] public string ExpectedType { get; set; }

    public string? ActualType { get; set; }
}
