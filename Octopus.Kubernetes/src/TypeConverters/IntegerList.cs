using System.Collections.Generic;
using System.Linq;

namespace Octopus.Kubernetes.TypeConverters
{
    /// <summary>
    /// Numbers, or variable expressions that evaluate to numbers, written unquoted by the
    /// IntegerListConverter.
    /// </summary>
    class IntegerList : List<string>
    {
        public IntegerList()
        {
        }

        public IntegerList(IEnumerable<string> collection) : base(collection ?? Enumerable.Empty<string>())
        {
        }
    }
}
