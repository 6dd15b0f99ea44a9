/*
 * Maps each listed UpdateDesiredResourceResponseResultEnum value to a result tiny type that holds
 * the member's name as text, for use in response messages.
 */
using JetBrains.Annotations;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public static class UpdateDesiredResourceResponseResultEnumExtensionMethods
{
    /// <summary>
    /// JetBrains Pure marks the method as having no side effects, so analyzers can flag calls whose
    /// result is ignored.
    /// </summary>
    [Pure]
    public static UpdateDesiredResourceResponseResult ToKubernetesManifestAppliedResponseResult(this UpdateDesiredResourceResponseResultEnum result)
    {
        // Each arm builds a new instance whose string equals the member name; for example,
        // ResourceUpdated gives "ResourceUpdated". A value with no arm, such as an integer cast to
        // the enum, throws ArgumentOutOfRangeException carrying that value. A new enum member
        // needs its own arm here.
        return result switch
        {
            UpdateDesiredResourceResponseResultEnum.Unknown => new UpdateDesiredResourceResponseResult("Unknown"),
            UpdateDesiredResourceResponseResultEnum.Disabled => new UpdateDesiredResourceResponseResult("Disabled"),
            UpdateDesiredResourceResponseResultEnum.InvalidManifest => new UpdateDesiredResourceResponseResult("InvalidManifest"),
            UpdateDesiredResourceResponseResultEnum.ResourceUpdated => new UpdateDesiredResourceResponseResult("ResourceUpdated"),
            UpdateDesiredResourceResponseResultEnum.ResourceUpdatedAndSentToKubernetesMonitor => new UpdateDesiredResourceResponseResult("ResourceUpdatedAndSentToKubernetesMonitor"),
            UpdateDesiredResourceResponseResultEnum.NoConnectionToKubernetesMonitor => new UpdateDesiredResourceResponseResult("NoConnectionToKubernetesMonitor"),
            UpdateDesiredResourceResponseResultEnum.RunbooksNotSupported => new UpdateDesiredResourceResponseResult("RunbooksNotSupported"),
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }
}
