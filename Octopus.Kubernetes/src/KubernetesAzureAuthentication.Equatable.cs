using System;
using Octopus.Data.Model.Cloning;

namespace Octopus.Kubernetes
{
    // The equality half of KubernetesAzureAuthentication, written by hand where a generator would emit it for
    // [GenerateIEquatable]: the account of the base and the fields of this class.
    public partial class KubernetesAzureAuthentication
    {
        public virtual bool Equals(KubernetesAzureAuthentication other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   ClusterName == other.ClusterName &&
                   ClusterResourceGroup == other.ClusterResourceGroup &&
                   AdminLogin == other.AdminLogin;
        }

        public override bool Equals(KubernetesStandardAccountAuthentication other) => Equals(other as KubernetesAzureAuthentication);

        public override bool Equals(object obj) => Equals(obj as KubernetesAzureAuthentication);

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(ClusterName);
            hashCode.Add(ClusterResourceGroup);
            hashCode.Add(AdminLogin);
            return hashCode.ToHashCode();
        }
    }
}
