/*
 * Holds, as constants, the variable and feature names shared by the Kubernetes steps. They are
 * nested, so callers write names such as SpecialVariables.Action.Kubernetes.ClusterUrl. Because
 * they are const strings, each value is compiled into its callers. Changing one needs those
 * callers rebuilt, and any stored text that holds the old name no longer matches.
 */
namespace Octopus.Kubernetes
{
    /// <summary>
    /// The variables that a Kubernetes endpoint contributes to a deployment, and the feature names
    /// of the container steps.
    /// </summary>
    public static class SpecialVariables
    {
        public static class Action
        {
            public static class Kubernetes
            {
                /// <summary>
                /// Unlike its siblings, this value lacks the Octopus.Action.Kubernetes prefix.
                /// </summary>
                public const string Discovery = "Octopus.KubernetesDiscovery";

                public const string ClusterUrl = "Octopus.Action.Kubernetes.ClusterUrl";
                /// <summary>
                /// The constant is named ClusterCertificate but its value says
                /// CertificateAuthority; callers refer to it by the constant name.
                /// </summary>
                public const string ClusterCertificate = "Octopus.Action.Kubernetes.CertificateAuthority";
                public const string ClusterCertificatePath = "Octopus.Action.Kubernetes.CertificateAuthorityPath";
                public const string ClientCertificate = "Octopus.Action.Kubernetes.ClientCertificate";
                public const string Namespace = "Octopus.Action.Kubernetes.Namespace";
                public const string SkipTlsVerification = "Octopus.Action.Kubernetes.SkipTlsVerification";
                public const string ProxyId = "Octopus.Action.Kubernetes.ProxyId";
                public const string ContainerOptions = "Octopus.Action.Kubernetes.ContainerOptions";
                public const string PodServiceAccountTokenPath = "Octopus.Action.Kubernetes.PodServiceAccountTokenPath";
                public const string EksClusterName = "Octopus.Action.Kubernetes.EksClusterName";
                public const string AksClusterName = "Octopus.Action.Kubernetes.AksClusterName";
                public const string AksClusterResourceGroup = "Octopus.Action.Kubernetes.AksClusterResourceGroup";
                public const string AksAdminLogin = "Octopus.Action.Kubernetes.AksAdminLogin";
                public const string GkeClusterName = "Octopus.Action.Kubernetes.GkeClusterName";
                public const string GkeUseClusterInternalIp = "Octopus.Action.Kubernetes.GkeUseClusterInternalIp";
            }
        }

        public static class Features
        {
            public const string KubernetesConfigMap = "Octopus.Features.KubernetesConfigMap";
            public const string KubernetesSecret = "Octopus.Features.KubernetesSecret";
            /// <summary>
            /// The constant name drops the word Kubernetes, but the value keeps it.
            /// </summary>
            public const string ContainerResourceManagement = "Octopus.Features.KubernetesContainerResourceManagement";
        }
    }
}
