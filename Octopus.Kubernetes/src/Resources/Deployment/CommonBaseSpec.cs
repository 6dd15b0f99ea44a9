/*
 * Holds the selector, pod template and revision history limit shared by workload specs.
 */
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal abstract class CommonBaseSpec : ICommonBaseSpec
    {
        private string revisionHistoryLimit;

        public LabelSelector Selector { get; set; }
        public PodTemplateSpec Template { get; set; }

        /// <summary>
        /// A plain scalar style writes the limit unquoted in YAML; the validity flag is left out of
        /// YAML.
        /// </summary>
        [YamlMember(ScalarStyle = YamlDotNet.Core.ScalarStyle.Plain)]
        public string RevisionHistoryLimit
        {
            get => revisionHistoryLimit.GetTrimmedOrNullField();
            set => revisionHistoryLimit = value;
        }

        [YamlIgnore] public bool RevisionHistoryLimitValid => RevisionHistoryLimit.IsEmptyVariableOrNumber();
    }
}
