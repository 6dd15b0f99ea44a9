/*
 * Kubernetes authentication settings made of a single TokenPath string, with an AuthenticationType
 * fixed to the KubernetesPodService enum name. DeepClone copies through the protected copy
 * constructor, and Equals and GetHashCode consider TokenPath alone, so two instances with the same
 * path behave as one key in sets and dictionaries.
 */
using System;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes
{
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public class KubernetesPodServiceAuthentication : IDeepCloneable<KubernetesPodServiceAuthentication>, IEquatable<KubernetesPodServiceAuthentication>, IKubernetesAuthentication
    {
        public string TokenPath { get; set; }

        /// <summary>
        /// Has no setter and is left out of Equals, since every instance reports the same value.
        /// </summary>
        public string AuthenticationType { get => MultipleAccountType.KubernetesPodService.ToString(); }

        public KubernetesPodServiceAuthentication() {}

        protected KubernetesPodServiceAuthentication(KubernetesPodServiceAuthentication source)
        {
            TokenPath = source.TokenPath;
        }

        public virtual KubernetesPodServiceAuthentication DeepClone()
        {
            return new KubernetesPodServiceAuthentication(this);
        }

        /// <summary>
        /// Forwards to the public virtual DeepClone, so an override in a derived type also applies
        /// through IKubernetesAuthentication.
        /// </summary>
        IKubernetesAuthentication IDeepCloneable<IKubernetesAuthentication>.DeepClone()
        {
            return DeepClone();
        }

        public virtual bool Equals(KubernetesPodServiceAuthentication other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return TokenPath == other.TokenPath;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as KubernetesPodServiceAuthentication);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            // A null TokenPath adds nothing, so all instances with a null path share one hash,
            // matching Equals where null == null holds.
            if (TokenPath != null) hashCode.Add(TokenPath);
            return hashCode.ToHashCode();
        }

        bool IEquatable<IKubernetesAuthentication>.Equals(IKubernetesAuthentication other)
        {
            return Equals((object)other);
        }
    }
}
