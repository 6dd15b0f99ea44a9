/*
 * Generic wrappers for ServiceNow responses whose payload sits under a Result property. One holds
 * a sequence and the other a single item.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public class ServiceNowResult<T>
    {
        [JsonConstructor]
        public ServiceNowResult()
        {
            // Starts with an empty sequence rather than null.
            Result = Enumerable.Empty<T>();
        }

        public ServiceNowResult(IEnumerable<T> results)
        {
            // ToArray takes a snapshot, so later changes to the source sequence do not show
            // through.
            Result = results.ToArray();
        }

        public ServiceNowResult(T result)
        {
            Result = new[] {result};
        }

        public IEnumerable<T> Result { get; private set; }
    }

    public class ServiceNowSingleResult<T>
    {
        [JsonConstructor]
        public ServiceNowSingleResult()
        {
        }

        public ServiceNowSingleResult(T result)
        {
            Result = result;
        }

        public T Result { get; set; }
    }
}
