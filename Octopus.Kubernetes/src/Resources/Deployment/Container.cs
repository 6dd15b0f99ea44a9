/*
 * Holds one container's settings as entered in a form and hands them to the YAML writer.
 * Properties marked YamlIgnore are input-only flags and lists: they decide init-container status,
 * the feed-secret opt-out and name checks, or feed the Env and EnvFrom getters. Those two getters
 * merge several separately entered lists into the single shape the manifest expects. The probe
 * getters use IsInitContainer, so the InitContainer text affects which probes are written.
 */
using Octopus.Kubernetes.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    /// <summary>
    /// Container as entered in the form. Getters return null for blank or empty parts so the YAML
    /// writer omits them.
    /// </summary>
    internal class Container
    {
        private string name;
        private string image;
        private string tty;
        private string stdin;
        private string stdinOnce;
        private string imagePullPolicy;
        private string terminationMessagePath;
        private string terminationMessagePolicy;
        private Probe livenessProbe;
        private Probe startupProbe;
        private Probe readinessProbe;
        private Lifecycle lifecycle;
        private ResourceRequirements resources;
        private SecurityContext securityContext;
        private IEnumerable<VolumeMount> volumeMount;
        private IEnumerable<string> command;
        private IEnumerable<string> args;
        private IEnumerable<ContainerPort> ports;

        public string Name
        {
            get => name.GetTrimmedOrNullField();
            set => name = value;
        }

        [YamlIgnore]
        public string InitContainer { get; set; }

        /// <summary>
        /// Only the text "True", in any letter case, makes this an init container; null, empty or
        /// any other value gives false.
        /// </summary>
        [YamlIgnore]
        public bool IsInitContainer => "True".Equals(InitContainer, StringComparison.OrdinalIgnoreCase);

        [YamlIgnore]
        public string CreateFeedSecrets { get; set; }

        /// <summary>
        /// A container opts in by default: a null or blank value gives true, as does "True" in any
        /// case. Any other text, such as "false", opts out of feed secrets.
        /// </summary>
        [YamlIgnore]
        public bool IsCreatingFeedSecrets => string.IsNullOrWhiteSpace(CreateFeedSecrets) || "True".Equals(CreateFeedSecrets, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Checks the trimmed name from the Name getter, so surrounding spaces don't fail the
        /// regex; a blank name gives null and is invalid.
        /// </summary>
        [YamlIgnore]
        public bool NameValid => Name != null && ResourceValidation.NameRegex.IsMatch(Name);

        /// <summary>
        /// The form stores the image under PackageId; the image is later replaced from package
        /// variables.
        /// </summary>
        [JsonProperty(PropertyName = "PackageId")]
        public string Image
        {
            get => image.GetTrimmedField();
            set => image = value;
        }

        public IEnumerable<ContainerPort> Ports
        {
            get => ports.NullCollectionWithNull();
            set => ports = value;
        }

        public IEnumerable<EnvVarBase> Env
        {
            // Sources are joined in the order secret, config map, field ref, then plain variables.
            // Union drops entries that compare equal under EnvVarBase's equality, keeping the
            // first one seen.
            get
            {
                // Merges the four env var sources, skipping entries without a name. Null if none
                // remain, so no env key is written.
                return (SecretEnvironmentVariables ?? Enumerable.Empty<EnvVarBase>())
                       .Union(ConfigMapEnvironmentVariables ?? Enumerable.Empty<EnvVarBase>())
                       .Union(FieldRefEnvironmentVariables ?? Enumerable.Empty<EnvVarBase>())
                       .Union(EnvironmentVariables ?? Enumerable.Empty<EnvVarBase>())
                       .Where(envVar => !string.IsNullOrWhiteSpace(envVar.Name))
                       .NullEmptyCollection();
            }
        }

        public IEnumerable<EnvFromSourceBase> EnvFrom
        {
            // Unlike Env, an empty result here stays an empty sequence rather than null. Sources
            // whose HasValues is false are dropped. The query is lazy and is rebuilt on each get.
            get
            {
                return (ConfigMapEnvFromSource ?? Enumerable.Empty<EnvFromSourceBase>())
                       .Union(SecretEnvFromSource ?? Enumerable.Empty<EnvFromSourceBase>())
                       .Where(envVar => envVar.HasValues());
            }
        }

        [YamlIgnore]
        public IEnumerable<ConfigMapEnvFromSource> ConfigMapEnvFromSource { get; set; }

        [YamlIgnore]
        public IEnumerable<SecretEnvFromSource> SecretEnvFromSource { get; set; }

        [YamlIgnore]
        public IEnumerable<EnvVar> EnvironmentVariables { get; set; }
        [YamlIgnore]
        public IEnumerable<EnvFromSourceSecret> SecretEnvironmentVariables { get; set; }

        [YamlIgnore]
        public IEnumerable<EnvFromSourceConfigMap> ConfigMapEnvironmentVariables { get; set; }

        [YamlIgnore]
        public IEnumerable<EnvVarFromSourceFieldRef> FieldRefEnvironmentVariables { get; set; }

        public IEnumerable<VolumeMount> VolumeMounts
        {
            get => volumeMount.NullCollectionWithNull();
            set => volumeMount = value;
        }

        public ResourceRequirements Resources
        {
            // Requirements with nothing set are returned as null, so no resources key is written.
            get => resources?.HasValues() != true ? null : resources;
            set => resources = value;
        }

        public Probe LivenessProbe
        {
            // A liveness probe always gets success threshold 1, because the orchestrator requires
            // 1 for liveness probes. The getter changes the stored probe.
            get => livenessProbe?.HasValues(true) != true ? null : livenessProbe.Tee(p =>
            {
                p.SuccessThreshold = "1";
            });
            set => livenessProbe = value;
        }
        
        public Probe StartupProbe
        {
            // Init containers never get startup or readiness probes; the orchestrator rejects them
            // there.
            get => IsInitContainer || startupProbe?.HasValues() != true ? null : startupProbe;
            set => startupProbe = value;
        }

        public Probe ReadinessProbe
        {
            // Follows the same rule as StartupProbe: an init container gets null even when a
            // readiness probe with values is stored.
            get => IsInitContainer || readinessProbe?.HasValues() != true ? null : readinessProbe;
            set => readinessProbe = value;
        }

        public IEnumerable<string> Args
        {
            // Blank arguments are removed; if none remain, the list is null.
            get => args?.Where(a => !string.IsNullOrWhiteSpace(a)).NullEmptyCollection();
            set => args = value;
        }

        public IEnumerable<string> Command
        {
            // Uses the same blank filter as Args. For example, the list ["sh", " ", "-c"] is
            // written as ["sh", "-c"]. The filter runs again on every get.
            get => command?.Where(a => !string.IsNullOrWhiteSpace(a)).NullEmptyCollection();
            set => command = value;
        }

        public string ImagePullPolicy
        {
            get => imagePullPolicy.GetTrimmedOrNullField();
            set => imagePullPolicy = value;
        }

        /// <summary>
        /// Unlike the other string fields, this value is written as stored, with no trimming or
        /// blank-to-null change.
        /// </summary>
        public string WorkingDir { get; set; }

        /// <summary>
        /// Plain style writes the value unquoted, so text such as true is read back as a YAML
        /// boolean rather than a quoted string.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string Tty
        {
            get => tty.GetTrimmedOrNullField();
            set => tty = value;
        }

        public string TerminationMessagePolicy
        {
            get => terminationMessagePolicy.GetTrimmedOrNullField();
            set => terminationMessagePolicy = value;
        }

        /// <summary>
        /// A null policy passes. Otherwise the value passes if it is empty, a variable expression,
        /// or "File" or "FallbackToLogsOnError" in any case; "file" passes and "Always" fails.
        /// </summary>
        [YamlIgnore]
        public bool TerminationMessagePolicyValid => TerminationMessagePolicy == null ||
                                                     TerminationMessagePolicy.IsEmptyOrVariableOrCaseInsensitiveFixedValue("File", "FallbackToLogsOnError");

        public string TerminationMessagePath
        {
            get => terminationMessagePath.GetTrimmedOrNullField();
            set => terminationMessagePath = value;
        }

        /// <summary>
        /// Written unquoted for the same reason as Tty, so a boolean value keeps its type in the
        /// manifest.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string Stdin
        {
            get => stdin.GetTrimmedOrNullField();
            set => stdin = value;
        }

        /// <summary>
        /// Also written unquoted, and trimmed or nulled like Stdin, so a blank value is left out of
        /// the manifest.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string StdinOnce
        {
            get => stdinOnce.GetTrimmedOrNullField();
            set => stdinOnce = value;
        }

        public SecurityContext SecurityContext
        {
            // A security context with no values set is returned as null so the key is left out.
            get => securityContext?.HasValues() != true ? null : securityContext;
            set => securityContext = value;
        }

        public Lifecycle Lifecycle
        {
            // A lifecycle whose HasValues is false is written as null, which leaves out empty hook
            // sections.
            get => lifecycle?.HasValues() != true ? null : lifecycle;
            set => lifecycle = value;
        }
    }
}
