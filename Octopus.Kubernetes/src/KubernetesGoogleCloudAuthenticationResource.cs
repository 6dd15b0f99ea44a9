/*
 * The API shape of Google Cloud Kubernetes authentication. It holds a VM service account or
 * impersonation of the listed emails, the cluster name, project, region and zone, and whether to
 * use the cluster's internal IP.
 */
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    public class KubernetesGoogleCloudAuthenticationResource : KubernetesStandardAccountAuthenticationResource
    {
        public bool UseVmServiceAccount { get; set; }
        public bool ImpersonateServiceAccount { get; set; }
        public string ServiceAccountEmails { get; set; }
        public string ClusterName { get; set; }
        public string Project { get; set; }
        public string Region { get; set; }
        public string Zone { get; set; }
        public bool UseClusterInternalIp { get; set; }

        public override string AuthenticationType => $"{MultipleAccountType.KubernetesGoogleCloud}";
    }
}
