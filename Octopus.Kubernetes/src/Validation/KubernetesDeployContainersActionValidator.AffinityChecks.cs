/*
 * Checks the node-affinity and pod-affinity sections of a container deployment resource, with one
 * rule per method. Each method builds the list of YAML property names leading to the section it
 * inspects. It wraps that list, a rule key and the caller's name in an AffinityValidation and
 * passes it to Validate together with a predicate over the resource. Every predicate counts a
 * missing level anywhere along the path as a pass, and a list passes only when each of its items
 * passes, so an empty list also passes. The methods share no state and can be called in any order.
 */
using System.Linq;
using Octopus.Kubernetes.Deployment.Actions;
using Octopus.Kubernetes.Resources.Deployment;

namespace Octopus.Kubernetes.Validation
{
    internal partial class KubernetesDeployContainersActionValidator : KubernetesDeploymentActionValidator
    {
        /// <summary>
        /// Rule "required_node_affinity" passes when every match expression in every required node
        /// selector term reports KeyValid. Example: terms [[valid], [valid, invalid]] give true for
        /// the first term and false for the second, so the predicate returns false. A term whose
        /// MatchExpressions is null counts as true.
        /// </summary>
        public override void ValidateRequiredAffinitySelector(string name)
        {
            // The path names the same chain of properties that the predicate below walks, ending
            // at MatchExpressions, so the two must be changed together.
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "NodeAffinity",
                "RequiredDuringSchedulingIgnoredDuringExecution", "NodeSelectorTerms", "MatchExpressions");
            var requiredAffinityNodeSelectors = new AffinityValidation("required_node_affinity", name, yamlPropertyParts);
            // Each ?? true turns a null at that level into a pass rather than a failure, so a
            // resource with no affinity settings at all satisfies the rule.
            Validate(requiredAffinityNodeSelectors,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.RequiredDuringSchedulingIgnoredDuringExecution?.NodeSelectorTerms?
                    .All(nodeSelectorTerm => nodeSelectorTerm.MatchExpressions?.All(selector => selector.KeyValid) ?? true) ?? true);
        }

        /// <summary>
        /// This walks the same chain as the key check but tests each expression's OperatorValid
        /// flag, under the key "required_node_affinity_operator".
        /// </summary>
        public override void ValidateRequiredAffinityOperator(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "NodeAffinity",
                "RequiredDuringSchedulingIgnoredDuringExecution", "NodeSelectorTerms", "MatchExpressions");
            var requiredAffinityNodeSelectors = new AffinityValidation("required_node_affinity_operator", name, yamlPropertyParts);
            Validate(requiredAffinityNodeSelectors,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.RequiredDuringSchedulingIgnoredDuringExecution?.NodeSelectorTerms?
                    .All(nodeSelectorTerm => nodeSelectorTerm.MatchExpressions?.All(selector => selector.OperatorValid) ?? true) ?? true);
        }

        /// <summary>
        /// This walks the same chain again and tests ValuesValid on each match expression.
        /// </summary>
        public override void ValidateRequiredAffinityValues(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "NodeAffinity",
                "RequiredDuringSchedulingIgnoredDuringExecution", "NodeSelectorTerms", "MatchExpressions");
            var requiredAffinityNodeSelectors = new AffinityValidation("required_node_affinity_values", name, yamlPropertyParts);
            Validate(requiredAffinityNodeSelectors,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.NodeAffinity?.RequiredDuringSchedulingIgnoredDuringExecution?.NodeSelectorTerms?
                    .All(nodeSelectorTerm => nodeSelectorTerm.MatchExpressions?.All(selector => selector.ValuesValid) ?? true) ?? true);
        }

        /// <summary>
        /// Checks the preferred pod affinity entries themselves rather than their selectors. Each
        /// entry must report WeightValid, and a null list passes.
        /// </summary>
        public override void ValidatePreferredPodAffinityWeights(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "PodAffinity",
                "PreferredDuringSchedulingIgnoredDuringExecution");
            var preferredPodAffinities = new AffinityValidation("preferred_pod_affinity_weight", name, yamlPropertyParts);
            Validate(preferredPodAffinities,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.PodAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?
                    .All(r => r.WeightValid) ?? true);
        }

        public override void ValidatePreferredPodAffinitySelector(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "PodAffinity",
                "PreferredDuringSchedulingIgnoredDuringExecution");
            var preferredPodAffinities = new AffinityValidation("preferred_pod_affinity_selector", name, yamlPropertyParts);
            // In preferred entries the match expressions sit one level deeper, under
            // PodAffinityTerm and then LabelSelector. A null at either level makes that entry
            // pass.
            Validate(preferredPodAffinities,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.PodAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?
                    .All(r => r.PodAffinityTerm?.LabelSelector?.MatchExpressions?.All(selector => selector.KeyValid) ?? true) ?? true);
        }

        /// <summary>
        /// This uses the same walk as the preferred selector check, but tests ValuesValid on each
        /// expression.
        /// </summary>
        public override void ValidatePreferredPodAffinitySelectorValues(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "PodAffinity",
                "PreferredDuringSchedulingIgnoredDuringExecution");
            var preferredPodAffinities = new AffinityValidation("preferred_pod_affinity_selector_value", name, yamlPropertyParts);
            Validate(preferredPodAffinities,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.PodAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?
                    .All(r => r.PodAffinityTerm?.LabelSelector?.MatchExpressions?.All(selector => selector.ValuesValid) ?? true) ?? true);
        }

        /// <summary>
        /// This uses the same walk as the preferred selector check, but tests OperatorValid on each
        /// expression.
        /// </summary>
        public override void ValidatePreferredPodAffinitySelectorOperator(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "PodAffinity",
                "PreferredDuringSchedulingIgnoredDuringExecution");
            var preferredPodAffinities = new AffinityValidation("preferred_pod_affinity_selector_operator", name, yamlPropertyParts);
            Validate(preferredPodAffinities,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.PodAffinity?.PreferredDuringSchedulingIgnoredDuringExecution?
                    .All(r => r.PodAffinityTerm?.LabelSelector?.MatchExpressions?.All(selector => selector.OperatorValid) ?? true) ?? true);
        }

        /// <summary>
        /// Required pod affinity terms hold LabelSelector directly, without the PodAffinityTerm
        /// wrapper that preferred entries have, so this lambda walks one level less than the
        /// preferred checks do.
        /// </summary>
        public override void ValidateRequiredPodAffinitySelector(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "PodAffinity",
                "RequiredDuringSchedulingIgnoredDuringExecution");
            var preferredPodAffinities = new AffinityValidation("required_pod_affinity_selector", name, yamlPropertyParts);
            Validate(preferredPodAffinities,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.PodAffinity?.RequiredDuringSchedulingIgnoredDuringExecution?
                    .All(r => r.LabelSelector?.MatchExpressions?.All(selector => selector.KeyValid) ?? true) ?? true);
        }

        /// <summary>
        /// This uses the same walk as the required pod selector check, but tests ValuesValid under
        /// the key "required_pod_affinity_selector_value".
        /// </summary>
        public override void ValidateRequiredPodAffinitySelectorValues(string name)
        {
            var yamlPropertyParts = new ResourceYamlPropertyParameters("Spec", "Template", "Spec", "Affinity", "PodAffinity",
                "RequiredDuringSchedulingIgnoredDuringExecution");
            var preferredPodAffinities = new AffinityValidation("required_pod_affinity_selector_value", name, yamlPropertyParts);
            Validate(preferredPodAffinities,
                resource => resource?.Spec?.Template?.Spec?.Affinity?.PodAffinity?.RequiredDuringSchedulingIgnoredDuringExecution?
                    .All(r => r.LabelSelector?.MatchExpressions?.All(selector => selector.ValuesValid) ?? true) ?? true);
        }
    }
}
