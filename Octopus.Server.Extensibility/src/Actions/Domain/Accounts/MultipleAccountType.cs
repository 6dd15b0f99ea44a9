/*
 * Gives a fixed set of named sign-in kinds as static instances, each holding its name as text for
 * display or lookup; the private constructor keeps other code from making new ones.
 */
namespace Octopus.Extensibility.Actions.Domain.Accounts;

/// <summary>The ways a target with several sign-in kinds can sign in; each is known by its name.</summary>
public class MultipleAccountType
{
    /// <summary>
    /// nameof ties each Name to its field name, so KubernetesStandard.Name is "KubernetesStandard".
    /// </summary>
    public static readonly MultipleAccountType KubernetesStandard = new(nameof(KubernetesStandard));
    public static readonly MultipleAccountType KubernetesAws = new(nameof(KubernetesAws));
    public static readonly MultipleAccountType KubernetesAzure = new(nameof(KubernetesAzure));
    public static readonly MultipleAccountType KubernetesCertificate = new(nameof(KubernetesCertificate));
    public static readonly MultipleAccountType KubernetesPodService = new(nameof(KubernetesPodService));
    public static readonly MultipleAccountType KubernetesGoogleCloud = new(nameof(KubernetesGoogleCloud));

    MultipleAccountType(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
}
