/*
 * Holds the Deployment-specific spec settings as raw strings, trimming them on read and returning
 * null when empty. Numeric and flag fields use plain YAML scalars so they are written unquoted.
 * The validity flags are excluded from YAML and only report whether a value looks acceptable; they
 * do not stop serialization.
 */
using Octopus.Kubernetes.TypeConverters;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class DeploymentSpec : CommonBaseSpec
    {
        private string? paused;
        private string? minReadySeconds;
        private string? replicas;
        private string? progressDeadlineSeconds;
        private DeploymentStrategy? strategy;

        /// <summary>
        /// Plain style writes an input such as "3" unquoted, so YAML reads it as a number and not
        /// as a quoted string.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? Replicas
        {
            get => replicas.GetTrimmedOrNullField();
            set => replicas = value;
        }

        /// <summary>
        /// Used only for validation; YamlIgnore keeps this flag out of the generated manifest.
        /// </summary>
        [YamlIgnore]
        public bool ReplicasValid => Replicas.IsEmptyVariableOrNumber();

        public DeploymentStrategy? Strategy
        {
            // A strategy object whose type and rolling settings are all empty reads back as null,
            // so consumers never see a blank strategy.
            get => (strategy?.HasValues() ?? false) ? strategy : null;
            set => strategy = value;
        }

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? Paused
        {
            get => paused.GetTrimmedOrNullField();
            set => paused = value;
        }

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? MinReadySeconds
        {
            get => minReadySeconds.GetTrimmedOrNullField();
            set => minReadySeconds = value;
        }

        /// <summary>
        /// Plain style keeps the deadline unquoted, so "600" is emitted as a number.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? ProgressDeadlineSeconds
        {
            get => progressDeadlineSeconds.GetTrimmedOrNullField();
            set => progressDeadlineSeconds = value;
        }

        [YamlIgnore]
        public bool ProgressDeadlineSecondsValid => ProgressDeadlineSeconds.IsEmptyVariableOrNumber();
    }
}
