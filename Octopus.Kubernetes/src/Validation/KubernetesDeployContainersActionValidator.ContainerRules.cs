/*
 * Validates a Kubernetes deploy-containers action by checking the workload's pod template, reached
 * through Spec.Template.Spec. The constructor registers rules for startup probes, container names,
 * ports, volume mounts, resource limits and DNS settings. Most rules only read the model's own
 * ...Valid flags. The overrides tell the base validator to check additional resources, limit
 * resource validation to lists holding a Deployment or StatefulSet, and not continue when the
 * document namespace is invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Kubernetes.Discovery;
using Octopus.Kubernetes.ResourceStatus;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

namespace Octopus.Kubernetes.Validation
{
    partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        public KubernetesDeployContainersActionValidator()
        {
            // Each "?.All(...) != false" check passes when any step is null, because null != false
            // is true, so only an explicitly false flag fails. For example, a container with no
            // StartupProbe yields null and passes.
            RuleFor(a => a.StartupProbe)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.StartupProbe?.HttpGet?.SchemeValid != false) != false);

            RuleFor(a => a.StartupProbe)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.StartupProbe?.HttpGet?.PathValid != false) != false);

            RuleFor(a => a.StartupProbe)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.StartupProbe?.TcpSocket?.PortValid != false) != false);

            // This is the only rule that fails on a missing Containers list, since the
            // null-tolerant checks below let it pass. An empty list is non-null and passes here.
            RuleFor(a => a.Containers)
                .Must(a => a?.Spec?.Template?.Spec?.Containers != null)
                .WithMessage(deployment =>
                    $"The deployment must define one or more containers (in addition to any init containers).");

            RuleFor(a => a.Containers)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c.NameValid) != false);

            // The nested All requires every port of every container to be valid. A container whose
            // Ports is null passes.
            RuleFor(a => a.Containers)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.Ports?.All(v => v.ContainerPortValueValid) != false) != false);

            RuleFor(a => a.Containers)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.VolumeMounts?.All(v => v.NameValid) != false) != false);

            RuleFor(a => a.Containers)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.VolumeMounts?.All(v => v.MountPathValid) != false) != false);

            RuleFor(a => a.Containers)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.VolumeMounts?.All(v => v.ReadOnlyValid) != false) != false);

            #region Resource Limits
            // Each limit is checked only when present, so a container without Resources or Limits
            // passes all five rules.
            RuleFor(a => a.Resources)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Limits?.CpuValid != false) != false);

            RuleFor(a => a.Resources)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Limits?.NvidiaGpuValid != false) != false);

            RuleFor(a => a.Resources)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Limits?.AmdGpuValid != false) != false);

            RuleFor(a => a.Resources)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Limits?.MemoryValid != false) != false);

            RuleFor(a => a.Resources)
                .Must(a => a?.Spec?.Template?.Spec?.Containers?.All(c => c?.Resources?.Limits?.EphemeralStorageValid != false) != false);
            #endregion

            #region DNS Config
            // A null DnsConfig or Nameservers counts as 0 and passes. Four nameservers fail.
            RuleFor(a => a.DnsConfig)
                .Must(a => (a?.Spec?.Template?.Spec?.DnsConfig?.Nameservers?.Count() ?? 0) <= 3);

            // Six search domains pass and seven fail.
            RuleFor(a => a.DnsConfig)
                .Must(a => (a?.Spec?.Template?.Spec?.DnsConfig?.Searches?.Count() ?? 0) <= 6);

            // The policy is compared case-insensitively through ToLower. "None" with zero or null
            // nameservers fails, while any other policy, including a null one, passes whatever the
            // nameservers are.
            RuleFor(a => a.DnsConfig)
                .Must(a => a?.Spec?.Template?.Spec?.DnsPolicy?.ToLower() != "none" ||
                           (a?.Spec?.Template?.Spec?.DnsConfig?.Nameservers?.Count() ?? 0) != 0);
            #endregion
        }

        protected override bool ShouldValidateAdditionalResources => true;

        /// <summary>
        /// Returns true when at least one resource is a Deployment or StatefulSet. An empty list
        /// gives false.
        /// </summary>
        protected override bool ShouldValidateResources(List<KubernetesResource> resources)
        {
            return resources.Any(x => x.ApiResourceType == ApiResourceType.Deployment || x.ApiResourceType == ApiResourceType.StatefulSet);
        }

        protected override bool ContinueIfInvalidDocumentNamespace => false;
    }
}
