/*
 * Holds the preferred and the required pod anti-affinity term lists, shaped exactly like
 * PodAffinity. Each list is read through NullCollectionWithNoValues. HasValues is true when either
 * getter yields a non-null list, so a parent can omit the block when both are null.
 */
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodAntiAffinity : IHasValue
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
