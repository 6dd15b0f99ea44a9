/*
 * Models a weighted pod affinity term. The weight is kept as a trimmed string, and a separate
 * check tests it against the range 1 to 100.
 */
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class WeightedPodAffinityTerm : IHasValue
    {
        private string weight;

        public PodAffinityTerm PodAffinityTerm { get; set; }
        
        /// <summary>
        /// Weight associated with matching the corresponding
        /// podAffinityTerm, in the range 1-100.
        /// </summary>
        public string Weight
        {
            get => weight.GetTrimmedOrNullField();
            set => weight = value
                ;
        }

        /// <summary>
        /// Excluded from YAML serialization. The weight is tested with IsVariableOrNumber against
        /// bounds 1 and 100.
        /// </summary>
        [YamlIgnore]
        public bool WeightValid => Weight.IsVariableOrNumber(1, 100);
        
        /// <summary>
        /// Only the affinity term decides whether this object has values. A weight without a term
        /// does not count.
        /// </summary>
        public bool HasValues() => PodAffinityTerm?.HasValues() ?? false;
    }
}
