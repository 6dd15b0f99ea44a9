/*
 * Describes pod DNS settings: nameserver and search lists plus option objects, each read through a
 * collection helper.
 */
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodDNSConfig : IHasValue
    {
        IEnumerable<string>? nameservers;

        public IEnumerable<string>? Nameservers
        {
            get => nameservers.NullTrimmedCollectionWithWhitespace();
            set => nameservers = value;
        }

        IEnumerable<string>? searches;

        public IEnumerable<string>? Searches
        {
            get => searches.NullTrimmedCollectionWithWhitespace();
            set => searches = value;
        }

        IEnumerable<PodDNSConfigOption>? options;

        public IEnumerable<PodDNSConfigOption>? Options
        {
            get => options.NullCollectionWithNoValues();
            set => options = value;
        }

        /// <summary>
        /// Counts each list rather than only testing it for null, so a list that comes back
        /// non-null but with no elements still leaves the config empty; Count() enumerates each
        /// sequence.
        /// </summary>
        public bool HasValues()
        {
            return (Nameservers?.Count() ?? 0) != 0 ||
                   (Searches?.Count() ?? 0) != 0 ||
                   (Options?.Count() ?? 0) != 0;
        }
    }
}
