/*
 * A dictionary of strings that can be built empty or copied from another dictionary. A null source
 * gives an empty instance.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Infrastructure;

namespace Octopus.Kubernetes.TypeConverters
{
    class StringDictionary: Dictionary<string, string>
    {
        public StringDictionary()
        {
        }
        
        public StringDictionary(IDictionary<string, string> source)
        {
            if (source == null) return;
            source.ForEach(s =>
            {
                this.Add(s.Key, s.Value);
            });
        }
    }
}
