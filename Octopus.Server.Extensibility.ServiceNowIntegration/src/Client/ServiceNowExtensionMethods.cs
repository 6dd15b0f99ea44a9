/*
 * Returns a new change query result that keeps only the entries whose IsMeta is false, which
 * removes ServiceNow __meta records. The filter is lazy.
 */
using System.Linq;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public static class ServiceNowExtensionMethods
    {
      
        public static ServiceNowResult<ServiceNowChangeResponsePayload> RemoveMetaEntries(
            this ServiceNowResult<ServiceNowChangeResponsePayload> result)
        {
            return new ServiceNowResult<ServiceNowChangeResponsePayload>(result.Result.Where(r => !r.IsMeta));
        }
    }
}
