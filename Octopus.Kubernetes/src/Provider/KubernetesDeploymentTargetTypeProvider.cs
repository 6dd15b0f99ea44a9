/*
 * Describes the Kubernetes deployment target type to the host. It bundles the handlers, validator,
 * API resource type, endpoint mapper and service-message handler for that type. The health-check
 * handler, discovery handler, validator, mapper and create-target handler are each built once when
 * the provider is constructed, and the same instances are returned on every access. It also
 * reports which account types a Kubernetes target accepts, and contributes a usage metric that
 * counts Kubernetes endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Octopus.Extensibility.Actions.Sashimi;
using Octopus.Kubernetes.ActionHandler;
using Octopus.Server.Extensibility.Sashimi.Aws.Accounts;
using Octopus.Server.Extensibility.Sashimi.Azure.Accounts;
using Octopus.Server.Extensibility.Sashimi.GoogleCloud.Accounts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;
using FluentValidation;

namespace Octopus.Kubernetes.Provider
{
    public class KubernetesDeploymentTargetTypeProvider : IDeploymentTargetTypeProvider
    {
        public DeploymentTargetType DeploymentTargetType => KubernetesConstants.KubernetesDeploymentTargetType;

        /// <summary>
        /// Created once per provider instance, so every health check for this target type reuses
        /// this handler object.
        /// </summary>
        public IActionHandler HealthCheckActionHandlerForTargetType { get; } =
            new KubernetesHealthCheckActionHandler();

        public IActionHandler DiscoveryActionHandlerForTargetType { get; } =
            new KubernetesDiscoveryActionHandler();
        public IValidator Validator { get; } = new KubernetesEndpointValidator();
        
        public Type ApiType => typeof(KubernetesEndpointResource);
        
        /// <summary>
        /// Yields seven account types in a fixed order: two AWS, two Azure, Google Cloud,
        /// username/password and token. The Google Cloud type is built from its string name rather
        /// than taken from a shared constant.
        /// </summary>
        public IEnumerable<AccountType> SupportedAccountTypes
        {
            get
            {
                yield return Server.Extensibility.Sashimi.Aws.Accounts.AccountTypes.AmazonWebServicesAccountType;
                yield return Server.Extensibility.Sashimi.Aws.Accounts.AccountTypes.AmazonWebServicesOidcAccountType;
                yield return Octopus.Server.Extensibility.Sashimi.Azure.Accounts.AccountTypes.AzureServicePrincipalAccountType;
                yield return Server.Extensibility.Sashimi.Azure.Accounts.AccountTypes.AzureOidcAccountType;
                yield return new AccountType("GoogleCloudAccount");
                yield return Octopus.Extensibility.Actions.Sashimi.AccountTypes.UsernamePasswordAccountType;
                yield return Octopus.Extensibility.Actions.Sashimi.AccountTypes.TokenAccountType;
            }
        }

        /// <summary>
        /// Reports a single metric, "kubernetesclusters", whose value is the number of
        /// KubernetesEndpoint instances the context returns.
        /// </summary>
        public IEnumerable<(string, object)> GetFeatureUsage(IEndpointMetricContext context)
        {
            yield return ("kubernetesclusters", context.GetEndpoints<KubernetesEndpoint>().Count());
        }

        /// <summary>
        /// The lifetime scope is ignored, so every caller gets the one mapper instance held in the
        /// field below.
        /// </summary>
        public IMapEndpoint GetMapper(ILifetimeScope lifetimeScope)
        {
            return mapper;
        }

        readonly KubernetesEndpointMapper mapper = new KubernetesEndpointMapper();
        /// <summary>
        /// Handler for service messages that create Kubernetes targets, built once with the
        /// provider like the other handlers.
        /// </summary>
        public ICreateTargetServiceMessageHandler CreateTargetServiceMessageHandler { get; } = new KubernetesCreateTargetMessageHandler();
    }
}
