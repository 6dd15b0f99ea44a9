/*
 * Holds the Job-only spec settings as raw strings, trimming them on read and returning null when
 * empty. Each setting is written as a plain scalar so counts and seconds appear as YAML numbers.
 * Each setting has a YamlIgnore validity flag that reports acceptability but does not stop
 * serialization, so callers must check the flags themselves.
 */
using Octopus.Kubernetes.Resources.Deployment;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Job
{
    class JobSpec : CommonBaseSpec
    {
        private string? completions;
        private string? parallelism;
        private string? backoffLimit;
        private string? activeDeadlineSeconds;
        private string? ttlSecondsAfterFinished;

        /// <summary>
        /// Plain style writes an input such as "5" unquoted, so YAML reads it as a number.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? Completions
        {
            get => completions.GetTrimmedOrNullField();
            set => completions = value;
        }

        /// <summary>
        /// Used for validation only and kept out of the manifest.
        /// </summary>
        [YamlIgnore]
        public bool CompletionsValid => Completions.IsEmptyVariableOrNumber();

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? Parallelism
        {
            get => parallelism.GetTrimmedOrNullField();
            set => parallelism = value;
        }

        [YamlIgnore]
        public bool ParallelismValid => Parallelism.IsEmptyVariableOrNumber();

        /// <summary>
        /// Plain style keeps the retry count unquoted.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? BackoffLimit
        {
            get => backoffLimit.GetTrimmedOrNullField();
            set => backoffLimit = value;
        }

        [YamlIgnore]
        public bool BackoffLimitValid => BackoffLimit.IsEmptyVariableOrNumber();

        /// <summary>
        /// Plain style keeps the deadline unquoted.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? ActiveDeadlineSeconds
        {
            get => activeDeadlineSeconds.GetTrimmedOrNullField();
            set => activeDeadlineSeconds = value;
        }

        [YamlIgnore]
        public bool ActiveDeadlineSecondsValid => ActiveDeadlineSeconds.IsEmptyVariableOrNumber();

        /// <summary>
        /// Plain style keeps the time-to-live unquoted; a null or blank input reads as null.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? TtlSecondsAfterFinished
        {
            get => ttlSecondsAfterFinished.GetTrimmedOrNullField();
            set => ttlSecondsAfterFinished = value;
        }

        [YamlIgnore]
        public bool TtlSecondsAfterFinishedValid => TtlSecondsAfterFinished.IsEmptyVariableOrNumber();
    }
}
