/*
 * Kubernetes authentication settings that refer to an account by its AccountId string, reporting
 * the KubernetesStandard enum name as AuthenticationType. DeepClone goes through the protected
 * copy constructor, and Equals and GetHashCode look only at AccountId, so two instances naming the
 * same account compare equal and hash alike.
 */
using System;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public class KubernetesStandardAccountAuthentication : IDeepCloneable<KubernetesStandardAccountAuthentication>, IEquatable<KubernetesStandardAccountAuthentication>, IKubernetesAuthentication
    {
        public string AccountId { get; set; }

        /// <summary>
        /// Virtual, so a derived type may report another type name; equality here still compares
        /// AccountId only.
        /// </summary>
        public virtual string AuthenticationType { get => MultipleAccountType.KubernetesStandard.ToString(); }

        public KubernetesStandardAccountAuthentication()
        {
        }

        protected KubernetesStandardAccountAuthentication(KubernetesStandardAccountAuthentication source)
        {
            AccountId = source.AccountId;
        }

        public virtual KubernetesStandardAccountAuthentication DeepClone()
        {
            return new KubernetesStandardAccountAuthentication(this);
        }

        /// <summary>
        /// Forwards to the public virtual DeepClone, so overrides in derived types are honoured
        /// through the interface too.
        /// </summary>
        IKubernetesAuthentication IDeepCloneable<IKubernetesAuthentication>.DeepClone()
        {
            return DeepClone();
        }

        public virtual bool Equals(KubernetesStandardAccountAuthentication other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return AccountId == other.AccountId;
        }

        public override bool Equals(object obj)
        {
            // An argument of another type becomes null through the as cast and so compares
            // unequal.
            return Equals(obj as KubernetesStandardAccountAuthentication);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            if (AccountId != null) hashCode.Add(AccountId);
            return hashCode.ToHashCode();
        }

        bool IEquatable<IKubernetesAuthentication>.Equals(IKubernetesAuthentication other)
        {
            return Equals((object)other);
        }
    }
}
