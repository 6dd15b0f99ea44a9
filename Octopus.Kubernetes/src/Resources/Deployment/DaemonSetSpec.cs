/*
 * Adds DaemonSet fields to the shared spec. MinReadySeconds is read through GetTrimmedOrNullField
 * and written as a plain YAML scalar, and UpdateStrategy reads as null unless the stored strategy
 * reports values.
 */
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class DaemonSetSpec : CommonBaseSpec
    {
        private string minReadySeconds;

        private DaemonSetUpdateStrategy updateStrategy;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string MinReadySeconds
        {
            get => minReadySeconds.GetTrimmedOrNullField();
            set => minReadySeconds = value;
        }

        public DaemonSetUpdateStrategy UpdateStrategy
        {
            get => updateStrategy?.HasValues() != true ? null : updateStrategy;
            set => updateStrategy = value;
        }

        /// <summary>
        /// Accepts no strategy or one of the two named types; the comparison is case-sensitive.
        /// </summary>
        [YamlIgnore]
        public bool UpdateStrategyValid => UpdateStrategy == null || UpdateStrategy.Type == "OnDelete" || UpdateStrategy.Type == "RollingUpdate";
    }
}
