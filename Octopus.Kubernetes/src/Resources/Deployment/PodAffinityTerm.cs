/*
 * Describes one pod affinity term: a label selector, a namespace list and a topology key.
 */
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodAffinityTerm : IHasValue
    {
        public LabelSelector? LabelSelector { get; set; }

        IEnumerable<string>? namespaces;

        public IEnumerable<string>? Namespaces
        {
            get => namespaces.NullTrimmedCollectionWithWhitespace();
            set => namespaces = value;
        }

        string? topologyKey;

        public string? TopologyKey
        {
            get => topologyKey.GetTrimmedOrNullField();
            set => topologyKey = value;
        }

        /// <summary>
        /// Only the label selector counts, so a term that holds just namespaces or a topology key
        /// reports no values.
        /// </summary>
        public bool HasValues() => LabelSelector?.HasValues() ?? false;
    }
}
