/*
 * Holds the string names under which deployment variables and action properties are looked up.
 * They are kept as constants grouped by the object they belong to, plus a few builders for names
 * that embed a variable name, a package reference or a script syntax. Nested class paths mirror
 * the dotted names, so KnownVariables.Action.Script.ScriptSource is
 * Octopus.Action.Script.ScriptSource. Nothing here holds state.
 */
namespace Octopus.Variables
{
    /// <summary>
    /// The names of the variables that a deployment sets for its steps, and of the action
    /// properties that step handlers and validators read.
    /// </summary>
    public static class KnownVariables
    {
        /// <summary>
        /// Unlike the rest, this name has no dotted Octopus. prefix, so it sits outside the nested
        /// groups.
        /// </summary>
        public const string UseRawScript = "OctopusUseRawScript";

        public static class Project
        {
            public const string Id = "Octopus.Project.Id";
        }

        public static class Environment
        {
            public const string Id = "Octopus.Environment.Id";
        }

        public static class Step
        {
            public const string Id = "Octopus.Step.Id";
        }

        public static class RunbookRun
        {
            public const string Id = "Octopus.RunbookRun.Id";
        }

        public static class Deployment
        {
            public const string Id = "Octopus.Deployment.Id";

            /// <summary>
            /// Nested under Deployment, which gives Octopus.Deployment.Tenant.Id rather than a name
            /// starting Octopus.Tenant.
            /// </summary>
            public static class Tenant
            {
                public const string Id = "Octopus.Deployment.Tenant.Id";
            }
        }

        /// <summary>
        /// Builds the names of a certificate variable's parts by suffixing the variable's own name.
        /// For a variable MyCert, CertificatePem gives MyCert.CertificatePem and ChainPem gives
        /// MyCert.ChainPem.
        /// </summary>
        public static class Certificate
        {
            public static string Name(string variableName) => $"{variableName}.Name";
            public static string CertificatePem(string variableName) => $"{variableName}.CertificatePem";
            public static string PrivateKeyPem(string variableName) => $"{variableName}.PrivateKeyPem";
            public static string ChainPem(string variableName) => $"{variableName}.ChainPem";
        }

        public static class Action
        {
            public const string Id = "Octopus.Action.Id";
            public const string EnabledFeatures = "Octopus.Action.EnabledFeatures";

            public static class Script
            {
                public const string ScriptSource = "Octopus.Action.Script.ScriptSource";

                /// <summary>
                /// The syntax's string form goes inside the brackets, so each syntax has its own
                /// body property. A syntax that prints as Bash gives
                /// Octopus.Action.Script.ScriptBody[Bash].
                /// </summary>
                public static string ScriptBodyBySyntax(ScriptSyntax syntax) => $"Octopus.Action.Script.ScriptBody[{syntax}]";
            }

            public static class SubstituteInFiles
            {
                public const string Targets = "Octopus.Action.SubstituteInFiles.TargetFiles";
            }

            public static class GitRepository
            {
                public const string Source = "Octopus.Action.GitRepository.Source";
            }

            public static class Packages
            {
                /// <summary>
                /// The reference name goes between brackets, so web gives
                /// Octopus.Action.Package[web].Image. A null name gives empty brackets:
                /// Octopus.Action.Package[].Image.
                /// </summary>
                public static string ImageForPackage(string? packageReferenceName) => $"Octopus.Action.Package[{packageReferenceName}].Image";
                public static string FeedIdForPackage(string? packageReferenceName) => $"Octopus.Action.Package[{packageReferenceName}].FeedId";
                /// <summary>
                /// Unlike the other two, this name has a Feed. segment before the property.
                /// </summary>
                public static string FeedUserNameForPackage(string? packageReferenceName) => $"Octopus.Action.Package[{packageReferenceName}].Feed.Username";
            }

            public static class KubernetesContainers
            {
                /// <summary>
                /// Private and joined at compile time, so each constant below is a full name such
                /// as Octopus.Action.KubernetesContainers.ServiceType.
                /// </summary>
                const string Prefix = "Octopus.Action.KubernetesContainers.";

                public const string CustomResourceYaml = Prefix + "CustomResourceYaml";
                public const string CustomResourceYamlFileName = Prefix + "CustomResourceYamlFileName";
                public const string DefaultRulePort = Prefix + "DefaultRulePort";
                public const string DefaultRuleServiceName = Prefix + "DefaultRuleServiceName";
                public const string DeploymentLabels = Prefix + "DeploymentLabels";
                public const string IngressAnnotations = Prefix + "IngressAnnotations";
                public const string IngressClassName = Prefix + "IngressClassName";
                public const string IngressName = Prefix + "IngressName";
                public const string IngressRules = Prefix + "IngressRules";
                public const string IngressTlsCertificates = Prefix + "IngressTlsCertificates";
                public const string LoadBalancerAnnotations = Prefix + "LoadBalancerAnnotations";
                public const string SelectorLabels = Prefix + "SelectorLabels";
                public const string ServiceClusterIp = Prefix + "ServiceClusterIp";
                public const string ServiceLoadBalancerIp = Prefix + "ServiceLoadBalancerIp";
                public const string ServiceName = Prefix + "ServiceName";
                public const string ServicePorts = Prefix + "ServicePorts";
                public const string ServiceType = Prefix + "ServiceType";
            }
        }
    }
}
