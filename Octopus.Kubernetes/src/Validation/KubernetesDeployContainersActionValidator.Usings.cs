using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Deployment;

// ReSharper disable StringLiteralTypo
// ReSharper disable ArrangeObjectCreationWhenTypeEvident
// ReSharper disable InconsistentNaming

namespace Octopus.Kubernetes.Validation;

partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
{
}
