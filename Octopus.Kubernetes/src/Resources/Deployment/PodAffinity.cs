/*
 * Holds the preferred and the required pod affinity term lists, each read through
 * NullCollectionWithNoValues. HasValues is true when either getter returns a non-null list. A
 * parent that drops empty children can therefore omit the whole affinity block when both lists
 * come back null.
 */
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodAffinity : IHasValue
    {
        IEnumerable<WeightedPodAffinityTerm>? preferredDuringSchedulingIgnoredDuringExecution;

        public IEnumerable<WeightedPodAffinityTerm>? PreferredDuringSchedulingIgnoredDuringExecution
        {
            get => preferredDuringSchedulingIgnoredDuringExecution.NullCollectionWithNoValues();
            set => preferredDuringSchedulingIgnoredDuringExecution = value;
        }

        IEnumerable<PodAffinityTerm>? requiredDuringSchedulingIgnoredDuringExecution;

        public IEnumerable<PodAffinityTerm>? RequiredDuringSchedulingIgnoredDuringExecution
        {
            get => requiredDuringSchedulingIgnoredDuringExecution.NullCollectionWithNoValues();
            set => requiredDuringSchedulingIgnoredDuringExecution = value;
        }

        public bool HasValues() => PreferredDuringSchedulingIgnoredDuringExecution is not null || RequiredDuringSchedulingIgnoredDuringExecution is not null;
    }
}
