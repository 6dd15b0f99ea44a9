/*
 * Gives client-certificate Kubernetes authentication copying and value equality, both based only
 * on ClientCertificate.
 */
using System;
using Octopus.Data.Model.Cloning;

namespace Octopus.Kubernetes
{
    // The deep-clone and equality half of KubernetesCertificateAuthentication, written by hand where
    // a generator would emit it for [GenerateIDeepCloneable] and [GenerateIEquatable].
    public partial class KubernetesCertificateAuthentication : IDeepCloneable<KubernetesCertificateAuthentication>, IEquatable<KubernetesCertificateAuthentication>
    {
        /// <summary>
        /// The copy carries only ClientCertificate, the one value that Equals and GetHashCode here
        /// look at.
        /// </summary>
        public KubernetesCertificateAuthentication DeepClone() => new() { ClientCertificate = ClientCertificate };

        IKubernetesAuthentication IDeepCloneable<IKubernetesAuthentication>.DeepClone() => DeepClone();

        public bool Equals(KubernetesCertificateAuthentication other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return ClientCertificate == other.ClientCertificate;
        }

        /// <summary>
        /// The interface call is routed to the typed Equals; an argument of any other
        /// authentication kind becomes null and is unequal.
        /// </summary>
        bool IEquatable<IKubernetesAuthentication>.Equals(IKubernetesAuthentication other) => Equals(other as KubernetesCertificateAuthentication);

        public override bool Equals(object obj) => Equals(obj as KubernetesCertificateAuthentication);

        /// <summary>
        /// A null certificate hashes to 0. This agrees with Equals, under which two nulls are
        /// equal.
        /// </summary>
        public override int GetHashCode() => ClientCertificate?.GetHashCode() ?? 0;
    }
}
