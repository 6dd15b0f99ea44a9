/*
 * Builds JSM change services by getting an HTTP client for a connection and pairing it with the
 * shared system log.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client
{
    /// <summary>
    /// Serves both the JSM factory keyed by Connection and the generic ITSM factory keyed by
    /// JsmContext, so both paths yield the same kind of service.
    /// </summary>
    internal class JsmChangeServiceFactory :
        IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>>,
        IChangeServiceFactory<JsmCreateChangeRequest, JsmContext>
    {
        private readonly IJsmHttpClientFactory clientFactory;
        private readonly ISystemLog systemLog;

        public JsmChangeServiceFactory(IJsmHttpClientFactory clientFactory, ISystemLog systemLog)
        {
            this.clientFactory = clientFactory;
            this.systemLog = systemLog;
        }

        public async Task<IItsmChangeService<JsmCreateChangeRequest>> Create(Connection connection, CancellationToken ctx)
        {
            // Every call produces a new client and a new service; the factory keeps no cache
            // between calls.
            var client = await clientFactory.Create(connection, ctx);
            return new JsmChangeService(client, systemLog);
        }

        public async Task<IItsmChangeService<JsmCreateChangeRequest>> Create(JsmContext context, CancellationToken cancellationToken)
        {
            // Unwraps the context's connection parameters and hands them to the Connection
            // overload.
            return await Create(context.ConnectionParameters, cancellationToken);
        }
    }
}
