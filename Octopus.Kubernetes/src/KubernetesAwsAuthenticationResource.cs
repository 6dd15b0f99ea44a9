/*
 * The API shape of AWS-based Kubernetes authentication, carrying the cluster name and the
 * instance-role or assume-role settings.
 */
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    public class KubernetesAwsAuthenticationResource : KubernetesStandardAccountAuthenticationResource
    {
        public string ClusterName { get; set; }
        public bool UseInstanceRole { get; set; }
        public bool AssumeRole { get; set; }
        public string AssumedRoleArn { get; set; }
        public string AssumedRoleSession { get; set; }
        public int? AssumeRoleSessionDurationSeconds { get; set; }
        public string AssumeRoleExternalId { get; set; }

        /// <summary>
        /// Interpolation yields the text of MultipleAccountType.KubernetesAws as this resource's
        /// authentication type.
        /// </summary>
        public override string AuthenticationType => $"{MultipleAccountType.KubernetesAws}";
    }
}
