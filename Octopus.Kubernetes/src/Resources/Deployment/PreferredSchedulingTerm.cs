/*
 * Describes a weighted node preference whose weight is validated with the bounds 1 and 100.
 */
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PreferredSchedulingTerm : IHasValue
    {
        string? weight;

        public string? Weight
        {
            get => weight.GetTrimmedOrNullField();
            set => weight = value;
        }

        [YamlIgnore]
        public bool WeightValid => Weight.IsVariableOrNumber(1, 100);

        NodeSelectorTerm? preference;

        public NodeSelectorTerm? Preference
        {
            get => preference?.HasValues() ?? false ? preference : null;
            set => preference = value;
        }

        /// <summary>
        /// Weight alone does not count; only a preference term that reports values makes this term
        /// non-empty.
        /// </summary>
        public bool HasValues() => Preference is not null;
    }
}
