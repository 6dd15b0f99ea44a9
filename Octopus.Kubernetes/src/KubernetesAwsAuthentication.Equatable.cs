/*
 * Gives AWS Kubernetes authentication value equality. Two instances match when the base part
 * compares equal and every AWS field matches: cluster name, instance-role and assume-role flags,
 * role ARN, session name, duration and external id. The hash combines the base hash with the same
 * fields, so equal instances hash alike.
 */
using System;
using Octopus.Data.Model.Cloning;

namespace Octopus.Kubernetes
{
    // The equality half of KubernetesAwsAuthentication, written by hand where a generator would emit it for
    // [GenerateIEquatable]: the account of the base and the fields of this class.
    public partial class KubernetesAwsAuthentication
    {
        public virtual bool Equals(KubernetesAwsAuthentication other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Strings are compared by ordinal value with ==, so names differing only in case are
            // unequal, and null differs from empty.
            return base.Equals(other) &&
                   ClusterName == other.ClusterName &&
                   UseInstanceRole == other.UseInstanceRole &&
                   AssumeRole == other.AssumeRole &&
                   AssumedRoleArn == other.AssumedRoleArn &&
                   AssumedRoleSession == other.AssumedRoleSession &&
                   AssumeRoleSessionDurationSeconds == other.AssumeRoleSessionDurationSeconds &&
                   AssumeRoleExternalId == other.AssumeRoleExternalId;
        }

        /// <summary>
        /// A base-typed argument of any other authentication subtype becomes null through the as
        /// cast and so compares unequal.
        /// </summary>
        public override bool Equals(KubernetesStandardAccountAuthentication other) => Equals(other as KubernetesAwsAuthentication);

        public override bool Equals(object obj) => Equals(obj as KubernetesAwsAuthentication);

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(ClusterName);
            hashCode.Add(UseInstanceRole);
            hashCode.Add(AssumeRole);
            hashCode.Add(AssumedRoleArn);
            hashCode.Add(AssumedRoleSession);
            hashCode.Add(AssumeRoleSessionDurationSeconds);
            hashCode.Add(AssumeRoleExternalId);
            return hashCode.ToHashCode();
        }
    }
}
