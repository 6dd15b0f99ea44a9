using System.Collections.Generic;
using System.Linq;

namespace Octopus.Kubernetes.Resources
{
    /// <summary>
    /// Empty selectors report no values, so they can be omitted by their owners.
    /// </summary>
    class LabelSelector : IHasValue
    {
        private Dictionary<string, string>? matchLabels;
        private IEnumerable<LabelSelectorRequirement>? matchExpressions;

        public Dictionary<string, string>? MatchLabels
        {
            // Entries with empty keys are dropped and the remaining keys trimmed. Two keys that
            // trim to the same text make ToDictionary throw. An empty result yields null.
            get
            {
                var labels = matchLabels?.Where(l => !string.IsNullOrWhiteSpace(l.Key)).ToDictionary(l => l.Key.Trim(), l => l.Value);
                return labels?.Count > 0 ? labels : null;
            }
            set => matchLabels = value;
        }

        public IEnumerable<LabelSelectorRequirement>? MatchExpressions
        {
            get => matchExpressions.NullCollectionWithNoValues();
            set => matchExpressions = value;
        }

        public bool HasValues()
        {
            return MatchLabels != null || MatchExpressions != null;
        }
    }
}
