/*
 * Contract for asynchronously looking up a standard change template by its name, cancellable
 * through the token.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public interface IStandardChangeTemplateService
    {
        Task<StandardChangeTemplate> Get(string templateName, CancellationToken ctx);
    }
}
