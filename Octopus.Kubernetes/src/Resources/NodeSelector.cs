/*
 * Wraps the node selector terms for required node affinity. The terms list is filtered through the
 * shared collection helper, and the selector counts as set only when that helper returns a
 * non-null list.
 */
using Octopus.Kubernetes.Resources.Deployment;
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources
{
    class NodeSelector : IHasValue
    {
        private IEnumerable<NodeSelectorTerm>? nodeSelectorTerms;

        public IEnumerable<NodeSelectorTerm>? NodeSelectorTerms
        {
            get => nodeSelectorTerms.NullCollectionWithNoValues();
            set => nodeSelectorTerms = value;
        }

        public bool HasValues()
        {
            return NodeSelectorTerms != null;
        }
    }
}
