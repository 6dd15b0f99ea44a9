/*
 * Extends the standard account authentication, so it carries the resolved account id. It adds the
 * Google Cloud cluster location and service account options, and reports the type name
 * KubernetesGoogleCloud.
 */
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public partial class KubernetesGoogleCloudAuthentication : KubernetesStandardAccountAuthentication
    {
        public string ClusterName { get; set; }
        public bool UseVmServiceAccount { get; set; }
        public bool ImpersonateServiceAccount { get; set; }

        public string ServiceAccountEmails { get; set; }
        public string Project { get; set; }
        public string Region { get; set; }
        public string Zone { get; set; }

        public override string AuthenticationType => nameof(MultipleAccountType.KubernetesGoogleCloud);
        
        /// <summary>
        /// The create-target message handler does not set this, so targets built there keep the
        /// default false.
        /// </summary>
        public bool UseClusterInternalIp { get; set; }
    }
}
