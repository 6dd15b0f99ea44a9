/*
 * Carries one Kubernetes event as a message contract. The constructor copies each of its ten
 * arguments into a property with a private setter, so code outside the class can only read the
 * values.
 */
using System.ComponentModel.DataAnnotations;
using NodaTime;

namespace Octopus.Observability.MessageContracts.Features.Events;

/// <summary>A Kubernetes event about a resource, as the cluster reported it, with the event's manifest.</summary>
public class KubernetesEventResource
{
    /// <summary>
    /// Arguments map one to one onto the properties below, in the same order, and none is checked
    /// here.
    /// </summary>
    public KubernetesEventResource(Instant firstObservedTime, Instant lastObservedTime, int count, string action, string reason, string note,
        string reportingController, string reportingInstance, string type, string manifest)
    {
        FirstObservedTime = firstObservedTime;
        LastObservedTime = lastObservedTime;
        Count = count;
        Action = action;
        Reason = reason;
        Note = note;
        ReportingController = reportingController;
        ReportingInstance = reportingInstance;
        Type = type;
        Manifest = manifest;
    }

    /// <summary>
    /// Instant is a struct, so Required on the two times and on Count is always met. It matters
    /// only for the string properties.
    /// </summary>
    [Required] public Instant FirstObservedTime { get; private set; }
    [Required] public Instant LastObservedTime { get; private set; }
    [Required] public int Count { get; private set; }
    /// <summary>
    /// Under data-annotation validation, Required rejects a null string here and, by default, an
    /// empty one too.
    /// </summary>
    [Required] public string Action { get; private set; }
    [Required] public string Reason { get; private set; }
    [Required] public string Note { get; private set; }
    [Required] public string ReportingController { get; private set; }
    [Required] public string ReportingInstance { get; private set; }
    [Required] public string Type { get; private set; }
    [Required] public string Manifest { get; private set; }
}
