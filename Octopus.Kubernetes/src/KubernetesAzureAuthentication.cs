/*
 * Holds Azure authentication data for a Kubernetes endpoint by adding cluster name, resource group
 * and an admin-login value to the standard account authentication. The partial class is marked for
 * generated deep cloning and equality.
 */
using Octopus.Extensibility.Actions.Domain.Accounts;
using System;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;

namespace Octopus.Kubernetes
{
    /// <summary>
    /// KubernetesAzure authentication data
    /// </summary>
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public partial class KubernetesAzureAuthentication
        : KubernetesStandardAccountAuthentication,
            IDeepCloneable<KubernetesAzureAuthentication>,
            IEquatable<KubernetesAzureAuthentication>
    {
        public string ClusterName { get; set; }
        public string ClusterResourceGroup { get; set; }
        public string AdminLogin { get; set; }

        public override string AuthenticationType =>
            $"{MultipleAccountType.KubernetesAzure}";

        public KubernetesAzureAuthentication() { }

        /// <summary>
        /// Lets the base copy its own fields first, then copies the three Azure strings, which are
        /// immutable and can be shared.
        /// </summary>
        protected KubernetesAzureAuthentication(KubernetesAzureAuthentication source)
            : base(source)
        {
            ClusterName = source.ClusterName;
            ClusterResourceGroup = source.ClusterResourceGroup;
            AdminLogin = source.AdminLogin;
        }

        /// <summary>
        /// Overrides the base DeepClone so that it returns this derived type.
        /// </summary>
        public override KubernetesAzureAuthentication DeepClone() => new KubernetesAzureAuthentication(this);
    }
}
