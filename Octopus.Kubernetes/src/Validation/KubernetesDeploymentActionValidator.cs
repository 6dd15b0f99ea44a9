/*
 * Provides the shared base for Kubernetes deployment-action validators. Subclasses register their
 * FluentValidation rules through the abstract method and can call the static helpers to turn an
 * action's string properties into resource models through the resource classes' own builders. Each
 * helper reads properties with GetValueOrDefault, so a missing key becomes null instead of
 * throwing, and the called builder decides how nulls are handled.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using Octopus.Variables;
using Newtonsoft.Json;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.CustomResource;
using Octopus.Kubernetes.Resources.Ingress;
using Octopus.Kubernetes.Resources.Service;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Kubernetes.Validation
{
    abstract class KubernetesDeploymentActionValidator : IDeploymentActionValidator
    {
        public abstract void AddDeploymentValidationRule(AbstractValidator<DeploymentActionValidationContext> validator);

        /// <summary>
        /// Only the YAML text comes from the properties; the builder's other two arguments are
        /// always passed as null here.
        /// </summary>
        protected static IEnumerable<IDictionary<object, object>> BuildCustomResource(IReadOnlyDictionary<string, string> dict)
        {
            return Resources.CustomResource.CustomResource.BuildCustomResource(
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.CustomResourceYaml), null, null);
        }

        /// <summary>
        /// Deployment labels and selector labels are stored as JSON text. Each goes through
        /// GetJsonObject and is then deserialized by Json.NET into a string dictionary before being
        /// handed to the builder with the other raw service strings.
        /// </summary>
        protected static Service BuildService(IReadOnlyDictionary<string, string> dict)
        {
            return Service.BuildService(
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.ServiceName),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.LoadBalancerAnnotations),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.ServicePorts),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.ServiceType),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.ServiceClusterIp),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.ServiceLoadBalancerIp),
                JsonConvert.DeserializeObject<StringDictionary>(
                    dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.DeploymentLabels).GetJsonObject()),
                JsonConvert.DeserializeObject<Dictionary<string, string>>(
                    dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.SelectorLabels).GetJsonObject()));
        }

        /// <summary>
        /// The project, environment and tenant id strings are converted to typed ids behind the
        /// null-conditional operator, so a missing id passes null instead of being converted.
        /// Deployment labels are deserialized from JSON the same way as in BuildService.
        /// </summary>
        protected static Ingress BuildIngress(IReadOnlyDictionary<string, string> dict)
        {
            return Ingress.BuildIngress(
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.IngressName),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.IngressClassName),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.IngressAnnotations),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.IngressRules),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.IngressTlsCertificates),
                dict.GetValueOrDefault(Variables.KnownVariables.Project.Id)?.ToProjectId(),
                dict.GetValueOrDefault(Variables.KnownVariables.Environment.Id)?.ToDeploymentEnvironmentId(),
                dict.GetValueOrDefault(Variables.KnownVariables.Deployment.Tenant.Id)?.ToTenantId(),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.DefaultRulePort),
                dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.DefaultRuleServiceName),
                JsonConvert.DeserializeObject<StringDictionary>(dict.GetValueOrDefault(KnownVariables.Action.KubernetesContainers.DeploymentLabels).GetJsonObject()));
        }
    }
}
