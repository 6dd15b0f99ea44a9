/*
 * Holds the capability names to add to and drop from a container. Both getters pass the stored
 * list through NullCollectionWithWhitespace. HasValues is true only when either result has at
 * least one item.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Deployment
{
    class Capabilities : IHasValue
    {
        IEnumerable<string>? add;
        IEnumerable<string>? drop;

        public IEnumerable<string>? Add
        {
            get => add.NullCollectionWithWhitespace();
            set => add = value;
        }

        public IEnumerable<string>? Drop
        {
            get => drop.NullCollectionWithWhitespace();
            set => drop = value;
        }

        public bool HasValues() => Add?.Count() > 0 || Drop?.Count() > 0;
    }
}
