/*
 * Lets the shared approval-update logic fetch the current ServiceNow change for a stored task
 * approval. The base class calls GetChange. This class maps the approval's connection id to a
 * configured ServiceNow connection, builds a change service for it through the factory, and
 * fetches the change by the approval's ApprovalId. The connection list is read from the
 * configuration store on each call instead of being held here.
 */
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Time;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

internal class ServiceNowApprovalUpdater : ApprovalUpdaterBase
{
    private readonly IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>> changeServiceFactory;
    private readonly IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore;

    public ServiceNowApprovalUpdater(
        IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>> changeServiceFactory,
        IDocumentStore<Core.Model.ServerTasks.ServerTask, string> serverTaskStore,
        IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore,
        IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore, Diagnostics.ISystemLog logger,
        IApprovalExpiryCalculator expiryCalculator, IClock clock, ServiceNowProviderDescriptor providerDescriptor)
        : base(serverTaskStore, serverTaskApprovalStore, logger, expiryCalculator, clock, providerDescriptor)
    {
        this.changeServiceFactory = changeServiceFactory;
        this.serviceNowIntegrationConfigurationStore = serviceNowIntegrationConfigurationStore;
    }

    protected override async Task<Change> GetChange(ServerTaskApproval serverTaskApproval,
        CancellationToken cancellationToken)
    {
        var connectionParameters = GetConnection(serverTaskApproval.ConnectionId);
        // An id that matches no configured connection stops the fetch with an exception naming
        // that id.
        if (connectionParameters == null)
        {
            throw new Exception($"Cannot find ServiceNow Service Management connection {serverTaskApproval.ConnectionId}");
        }

        // A change service is built for each call from the resolved connection.
        var changeService = await changeServiceFactory.Create(connectionParameters, cancellationToken);
        return await changeService.Get(serverTaskApproval.ApprovalId, cancellationToken);
    }

    ServiceNowIntegrationConnection? GetConnection(string? connectionId)
    {
        var connections = serviceNowIntegrationConfigurationStore.GetConnections();
        // Returns the first connection with a matching id, or null when none matches; a null
        // connectionId only matches a connection whose Id is also null.
        return connections.FirstOrDefault(conn => conn.Id == connectionId);
    }
}
