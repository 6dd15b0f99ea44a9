using Octopus.TinyTypes;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

/// <summary>The salt a Kubernetes monitor hashes sensitive values of manifests with.</summary>
public class HashSalt : CaseSensitiveStringTinyType
{
    public HashSalt(string value) : base(value)
    {
    }
}
