/*
 * Gives Google Cloud Kubernetes authentication copying and value equality. DeepClone goes through
 * a protected copy constructor. That constructor lets the base copy its own state first, then
 * assigns each of the eight Google Cloud fields. Equals and GetHashCode cover those same eight
 * fields plus the base's result, so instances that compare equal also hash alike.
 */
using System;
using Octopus.Data.Model.Cloning;

namespace Octopus.Kubernetes
{
    // The deep-clone and equality half of KubernetesGoogleCloudAuthentication, written by hand where a
    // generator would emit it for [GenerateIDeepCloneable] and [GenerateIEquatable].
    public partial class KubernetesGoogleCloudAuthentication : IDeepCloneable<KubernetesGoogleCloudAuthentication>, IEquatable<KubernetesGoogleCloudAuthentication>
    {
        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless one, so it is written
        /// out to keep plain construction available.
        /// </summary>
        public KubernetesGoogleCloudAuthentication()
        {
        }

        /// <summary>
        /// Calling base(source) first means the inherited state is copied before the fields of this
        /// class are set.
        /// </summary>
        protected KubernetesGoogleCloudAuthentication(KubernetesGoogleCloudAuthentication source)
            : base(source)
        {
            ClusterName = source.ClusterName;
            UseVmServiceAccount = source.UseVmServiceAccount;
            ImpersonateServiceAccount = source.ImpersonateServiceAccount;
            ServiceAccountEmails = source.ServiceAccountEmails;
            Project = source.Project;
            Region = source.Region;
            Zone = source.Zone;
            UseClusterInternalIp = source.UseClusterInternalIp;
        }

        /// <summary>
        /// Overrides the base DeepClone, so a caller holding the base type still gets a copy of
        /// this subclass with all its fields.
        /// </summary>
        public override KubernetesGoogleCloudAuthentication DeepClone() => new KubernetesGoogleCloudAuthentication(this);

        public virtual bool Equals(KubernetesGoogleCloudAuthentication other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   ClusterName == other.ClusterName &&
                   UseVmServiceAccount == other.UseVmServiceAccount &&
                   ImpersonateServiceAccount == other.ImpersonateServiceAccount &&
                   ServiceAccountEmails == other.ServiceAccountEmails &&
                   Project == other.Project &&
                   Region == other.Region &&
                   Zone == other.Zone &&
                   UseClusterInternalIp == other.UseClusterInternalIp;
        }

        /// <summary>
        /// A base-typed argument of another authentication subtype becomes null through the as cast
        /// and compares unequal.
        /// </summary>
        public override bool Equals(KubernetesStandardAccountAuthentication other) => Equals(other as KubernetesGoogleCloudAuthentication);

        public override bool Equals(object obj) => Equals(obj as KubernetesGoogleCloudAuthentication);

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(ClusterName);
            hashCode.Add(UseVmServiceAccount);
            hashCode.Add(ImpersonateServiceAccount);
            hashCode.Add(ServiceAccountEmails);
            hashCode.Add(Project);
            hashCode.Add(Region);
            hashCode.Add(Zone);
            hashCode.Add(UseClusterInternalIp);
            return hashCode.ToHashCode();
        }
    }
}
