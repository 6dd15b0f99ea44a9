using System;
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    /// <summary>
    /// KubernetesAws authentication data
    /// </summary>
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public partial class KubernetesAwsAuthentication
        : KubernetesStandardAccountAuthentication,
            IDeepCloneable<KubernetesAwsAuthentication>,
            IEquatable<KubernetesAwsAuthentication>
    {
        /// <summary>
        /// The AWS EKS Cluster name
        /// </summary>
        public string ClusterName { get; set; }

        /// <summary>
        /// Use the EC2 Instance's IAM Role
        /// </summary>
        public bool UseInstanceRole { get; set; }

        /// <summary>
        /// Assume an IAM Role
        /// </summary>
        public bool AssumeRole { get; set; }

        /// <summary>
        /// The AWS IAM Role ARN to assume
        /// </summary>
        public string AssumedRoleArn { get; set; }

        /// <summary>
        /// The AWS STS Role Session, a unique indentifier for the session
        /// </summary>
        public string AssumedRoleSession { get; set; }

        /// <summary>
        /// The AWS STS Role Session duration
        /// </summary>
        public int? AssumeRoleSessionDurationSeconds { get; set; }

        /// <summary>
        /// The STS Role External Id
        /// </summary>
        public string AssumeRoleExternalId { get; set; }

        /// <summary>
        /// This value is the type field written with the settings. The resolver maps it back to
        /// this class when loading.
        /// </summary>
        public override string AuthenticationType =>
            $"{MultipleAccountType.KubernetesAws}";

        public KubernetesAwsAuthentication() { }

        /// <summary>
        /// Copy constructor behind DeepClone. base(source) copies the inherited fields first. Every
        /// property here is a string, bool or nullable int, so copying values gives an independent
        /// copy. Any new property must be copied here too, or clones lose it.
        /// </summary>
        protected KubernetesAwsAuthentication(KubernetesAwsAuthentication source)
            : base(source)
        {
            ClusterName = source.ClusterName;
            UseInstanceRole = source.UseInstanceRole;
            AssumeRole = source.AssumeRole;
            AssumedRoleArn = source.AssumedRoleArn;
            AssumedRoleSession = source.AssumedRoleSession;
            AssumeRoleSessionDurationSeconds = source.AssumeRoleSessionDurationSeconds;
            AssumeRoleExternalId = source.AssumeRoleExternalId;
        }

        /// <summary>
        /// The covariant return type lets callers get a KubernetesAwsAuthentication back without a
        /// cast.
        /// </summary>
        public override KubernetesAwsAuthentication DeepClone() => new KubernetesAwsAuthentication(this);
    }
}
