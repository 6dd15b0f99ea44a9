/*
 * Node affinity with a list of preferred scheduling terms and one required node selector. Each
 * getter hides an empty part, and the affinity counts as set when either part has content.
 */
using Octopus.Kubernetes.Resources.Deployment;
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources
{
    class NodeAffinity : IHasValue
    {
        private IEnumerable<PreferredSchedulingTerm>? preferredDuringSchedulingIgnoredDuringExecution;
        private NodeSelector? requiredDuringSchedulingIgnoredDuringExecution;

        public IEnumerable<PreferredSchedulingTerm>? PreferredDuringSchedulingIgnoredDuringExecution
        {
            // Empty input is reported as null through the shared collection helper.
            get => preferredDuringSchedulingIgnoredDuringExecution.NullCollectionWithNoValues();
            set => preferredDuringSchedulingIgnoredDuringExecution = value;
        }

        public NodeSelector? RequiredDuringSchedulingIgnoredDuringExecution
        {
            // A required selector with no terms reads as null.
            get => requiredDuringSchedulingIgnoredDuringExecution?.HasValues() == true ? requiredDuringSchedulingIgnoredDuringExecution : null;
            set => requiredDuringSchedulingIgnoredDuringExecution = value;
        }

        public bool HasValues()
        {
            // The extra HasValues call repeats the test the getter has already made. A non-null
            // result from the getter is therefore enough on its own.
            return PreferredDuringSchedulingIgnoredDuringExecution != null || RequiredDuringSchedulingIgnoredDuringExecution?.HasValues() == true;
        }
    }
}
