/*
 * Holds shared Kubernetes values: action handler categories, account type variable values, and the
 * two deployment target types together with a set grouping them.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

namespace Octopus.Kubernetes
{
    public class KubernetesConstants
    {
        public static readonly ActionHandlerCategory ArgoCDActionHandlerCategory = new("ArgoCD", "Argo CD", 900);
        public static readonly ActionHandlerCategory KubernetesActionHandlerCategory = new("Kubernetes", "Kubernetes", 1000);

        public static class VariableValues
        {
            public static class AccountType
            {
                /// <summary>
                /// Plain string values that match account type names. They are readonly fields
                /// rather than constants.
                /// </summary>
                public static readonly string AmazonWebServicesAccount = "AmazonWebServicesAccount";
                public static readonly string AzureServicePrincipal = "AzureServicePrincipal";
            }
        }

        public static readonly DeploymentTargetType KubernetesDeploymentTargetType = new DeploymentTargetType("Kubernetes", "Kubernetes");
        public static readonly DeploymentTargetType KubernetesTentacleDeploymentTargetType = new DeploymentTargetType("KubernetesTentacle", "Kubernetes Tentacle");
        /// <summary>
        /// Built from the two fields above, so it must stay after them. Static initializers run in
        /// text order, and moving this line earlier would add nulls to the set instead.
        /// </summary>
        public static readonly HashSet<DeploymentTargetType> ValidDeploymentTargetTypes = new HashSet<DeploymentTargetType> { KubernetesDeploymentTargetType, KubernetesTentacleDeploymentTargetType };
    }
}
