/*
 * Defines client-certificate Kubernetes authentication in two shapes, a model and a resource, each
 * holding a certificate reference and reporting the same authentication type name.
 */
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Extensibility.Actions.Domain.Accounts;

namespace Octopus.Kubernetes;

[GenerateIDeepCloneable]
[GenerateIEquatable]
public partial class KubernetesCertificateAuthentication : IKubernetesAuthentication
{
    public string ClientCertificate { get; set; }

    /// <summary>
    /// nameof yields the fixed text KubernetesCertificate when the code is built, whatever the enum
    /// member's value.
    /// </summary>
    public string AuthenticationType => nameof(MultipleAccountType.KubernetesCertificate);
}

public class KubernetesCertificateAuthenticationResource : IEndpointWithMultipleAuthenticationResource
{
    public string ClientCertificate { get; set; }

    public string AuthenticationType => nameof(MultipleAccountType.KubernetesCertificate);
}
