/*
 * Contract for Kubernetes authentication settings that can be deep cloned, compared for equality
 * and report their type.
 */
using System;
using Octopus.Data.Model.Cloning;

namespace Octopus.Kubernetes
{
    public interface IKubernetesAuthentication : IDeepCloneable<IKubernetesAuthentication>, IEquatable<IKubernetesAuthentication>
    {
        string AuthenticationType { get; }
    }
}
