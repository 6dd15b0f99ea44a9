using Octopus.Kubernetes.Models.Deployment;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Deployment;
using Octopus.Kubernetes.Resources.Metadata.Serialization;

// ReSharper disable StringLiteralTypo
// ReSharper disable ArrangeObjectCreationWhenTypeEvident
// ReSharper disable InconsistentNaming

namespace Octopus.Kubernetes.Validation;

partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
{
}
