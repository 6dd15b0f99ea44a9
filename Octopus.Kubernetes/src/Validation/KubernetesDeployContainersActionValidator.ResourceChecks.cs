/*
 * Static predicates that check a parsed Kubernetes deployment or service definition. They cover
 * pod-level settings (host network, host aliases, DNS options, pod security context),
 * per-container resource requests and security context, and service ports and annotations. Each
 * predicate walks the object graph with null-conditional access and returns true when any level is
 * missing, so an absent section never fails a check. The actual rules live in the `*Valid`
 * properties and `IsValid` methods of the resource types. ServiceFeatureEnabled and
 * HasServiceDefinition report whether the service feature flag is on and whether a service can be
 * built from the action properties.
 */
using System;
using System.Linq;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Kubernetes.Resources.Service;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

namespace Octopus.Kubernetes.Validation;

partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
{
    static bool ValidateHostNetwork(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.HostNetworkValid ?? true;
    }

    static bool ValidateHostAliases(ICommonBase<ICommonBaseSpec> deployment)
    {
        // A null alias list passes, and so does an empty one, because `All` over no elements is
        // true.
        return deployment?.Spec?.Template?.Spec?.HostAliases?.All(h => h.IsValid()) ?? true;
    }

    static bool ValidateDnsConfig(ICommonBase<ICommonBaseSpec> deployment)
    {
        // Only the option names are checked; if `DnsConfig` or its `Options` list is absent, the
        // result is true.
        return deployment?.Spec?.Template?.Spec?.DnsConfig?.Options?.All(c => c.NameValid) ?? true;
    }

    static bool ValidateRequestedCpu(ICommonBase<ICommonBaseSpec> deployment)
    {
        // Missing `Resources` or `Requests` on a container counts as valid for that container. A
        // spec with zero containers also passes.
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Requests?.CpuValid ?? true) ?? true;
    }

    static bool ValidateRequestedMemory(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Requests?.MemoryValid ?? true) ?? true;
    }

    static bool ValidateRequestedEphemeralStorage(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Requests?.EphemeralStorageValid ?? true) ?? true;
    }

    static bool ValidateSecurityContextAllowPrivilegeEscalation(ICommonBase<ICommonBaseSpec> deployment)
    {
        // Container security-context checks follow one pattern: a container with no
        // `SecurityContext` passes. Each check then reads a single flag on that context.
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.SecurityContext?.AllowPrivilegeEscalationValid ?? true) ?? true;
    }

    static bool ValidateSecurityContextPrivileged(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.SecurityContext?.PrivilegedValid ?? true) ?? true;
    }

    static bool ValidateSecurityContextRunAsNonRoot(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.SecurityContext?.RunAsNonRootValid ?? true) ?? true;
    }

    static bool ValidateSecurityContextRunAsGroup(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.SecurityContext?.RunAsGroupValid ?? true) ?? true;
    }

    static bool ValidateSecurityContextRunAsUser(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.SecurityContext?.RunAsUserValid ?? true) ?? true;
    }

    static bool ValidateSecurityContextReadOnlyRootFilesystem(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c?.SecurityContext?.ReadOnlyRootFilesystemValid ?? true) ?? true;
    }

    static bool ValidateTerminationMessagePolicy(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.Containers?.All(c => c.TerminationMessagePolicyValid) ?? true;
    }

    static bool ValidatePodSecurityContextFsGroup(ICommonBase<ICommonBaseSpec> deployment)
    {
        // Pod-level security-context checks read one property of the pod's `SecurityContext`. If
        // that context is missing, the check returns true.
        return deployment?.Spec?.Template?.Spec?.SecurityContext?.FsGroupValid ?? true;
    }

    static bool ValidatePodSecurityContextRunAsGroup(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.SecurityContext?.RunAsGroupValid ?? true;
    }

    static bool ValidatePodSecurityContextRunAsUser(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.SecurityContext?.RunAsUserValid ?? true;
    }

    static bool ValidatePodSecurityContextRunAsNonRoot(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.SecurityContext?.RunAsNonRootValid ?? true;
    }

    static bool ValidatePodSecurityContextSupplementalGroups(ICommonBase<ICommonBaseSpec> deployment)
    {
        return deployment?.Spec?.Template?.Spec?.SecurityContext?.SupplementalGroupsValid ?? true;
    }

    static bool ValidateServiceAnnotations(Service service)
    {
        // Only the annotations are checked here. A null service, or metadata without annotations,
        // passes.
        return service?.Metadata?.AnnotationsValid ?? true;
    }

    static bool ServiceFeatureEnabled(DeploymentActionValidationContext ctx)
    {
        // The same flag name is checked again inside HasServiceDefinition.
        return FeatureEnabled(ctx, "Octopus.Features.KubernetesService");
    }

    static bool HasServiceDefinition(DeploymentActionValidationContext ctx)
    {
        // If there is no service in the k8s yaml then the validation is not required
        return KubernetesDeploymentActionValidator.BuildService(ctx.Properties) != null && FeatureEnabled(ctx, "Octopus.Features.KubernetesService");
    }

    static bool ValidateServicePortsAreDefined(Service service)
    {
        // This is the one check where a missing piece fails. A null service, spec or ports list
        // becomes a count of 0 and returns false. For example, a service with one port gives a
        // count of 1 and returns true.
        return (service?.Spec?.Ports?.Count() ?? 0) != 0;
    }

    static bool ValidateServicePortsAreValid(Service service)
    {
        // A null ports list passes here, so an absent list is reported only by
        // ValidateServicePortsAreDefined.
        return service?.Spec?.Ports?.All(p => p.PortValid) ?? true;
    }

    static bool ValidateServicePortNamesAreValid(Service service)
    {
        return service?.Spec?.Ports?.All(p => p.NameValid) ?? true;
    }

    static bool ValidateServicePortNodePortsAreValid(Service service)
    {
        // Each port's `NodePortValid` must hold; a missing list passes, as in the other port
        // checks.
        return service?.Spec?.Ports?.All(p => p.NodePortValid) ?? true;
    }
}
