/*
 * Deletes one Kubernetes monitor by id, and also deletes its gRPC client when no other monitor in
 * any space still uses that client. The handler loads the monitor, derives the client id from the
 * monitor's installation id, then queries across all spaces for other monitors with that client
 * id. The monitor is removed in both branches; the result of that query decides only whether the
 * client record is also deleted and evicted from the in-memory cache.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Grpc.Authentication;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Grpc;
using Serilog;

namespace Octopus.Observability.Features.Monitor;

public class DeleteKubernetesMonitorByIdCommandHandler : IHandleCommand<DeleteKubernetesMonitorByIdCommand, DeleteKubernetesMonitorByIdResponse>
{
    /// <summary>
    /// This store is used space-scoped for the fetch and removals, and through AsSystemRunner and
    /// ForAllSpacePartitions for the cross-space sharing check.
    /// </summary>
    private readonly IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore;
    private readonly IDocumentStore<Core.Model.Grpc.GrpcClient, GrpcClientId> grpcClientDocumentStore;
    private readonly IGrpcClientCache grpcClientCache;
    private readonly ILogger logger;

    public DeleteKubernetesMonitorByIdCommandHandler(
        IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore,
        IDocumentStore<Core.Model.Grpc.GrpcClient, GrpcClientId> grpcClientDocumentStore,
        IGrpcClientCache grpcClientCache,
        ILogger logger)
    {
        this.kubernetesMonitorDocumentStore = kubernetesMonitorDocumentStore;
        // Wrapping the store as a system runner lets the client lookup and removal reach the
        // system-level client record from a space-level monitor.
        this.grpcClientDocumentStore = grpcClientDocumentStore.AsSystemRunner("The GrpcClient is a system-level resource that's FK'd to space-level resources.");
        this.grpcClientCache = grpcClientCache;
        this.logger = logger;
    }

    public async Task<DeleteKubernetesMonitorByIdResponse> Handle(DeleteKubernetesMonitorByIdCommand command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command, nameof(command));

        // We need to fetch the model because we don't have the space id on the request.
        var monitor = await kubernetesMonitorDocumentStore.GetAsync(command.Id, cancellationToken);

        logger.Verbose("Deleting Kubernetes Monitor {KubernetesMonitorId}", command.Id);

        // This derived id is the value compared against each monitor's GrpcClientId in the sharing
        // check below.
        var clientId = monitor.InstallationId.ToGrpcClientId();

        // Check if there are other monitors using the same GrpcClient (for agent monitors)
        // If this is the last one, we should delete the GrpcClient too
        var otherMonitorsUsingClient = await kubernetesMonitorDocumentStore
            .AsSystemRunner("Need to check for monitors across all spaces using this GrpcClient")
            .ForAllSpacePartitions("Need to check for monitors across all spaces using this GrpcClient")
            .Query()
            .AsNoTracking()
            .Where(km => km.GrpcClientId == clientId && km.Id != monitor.Id)
            .AnyAsync(cancellationToken);

        // The query excludes the monitor's own id, so only other monitors count. For example, with
        // two monitors on one client, deleting the first keeps the client and deleting the second
        // removes it.
        if (!otherMonitorsUsingClient)
        {
            logger.Verbose("No other monitors using GrpcClient {ClientId}, safe to delete", clientId);

            // Look up and remove the GrpcClient from the database
            var grpcClient = await grpcClientDocumentStore.Query()
                .Where(c => c.ClientId == clientId)
                .SingleOrDefaultAsync(cancellationToken);

            await kubernetesMonitorDocumentStore.Remove(monitor, cancellationToken);
            // The cache entry is evicted even when no client record is found in the database.
            grpcClientCache.Remove(clientId); // inmem cache so no need to remove in transaction

            // A missing client record does not fail the command; it is only logged.
            if (grpcClient is not null)
            {
                await grpcClientDocumentStore.Remove(grpcClient, cancellationToken);
                logger.Verbose("GrpcClient {ClientId} deleted successfully", clientId);
            }
            else
            {
                logger.Verbose("GrpcClient {ClientId} was not found in database, may have been already deleted", clientId);
            }
        }
        else
        {
            logger.Verbose("Other monitors still using GrpcClient {ClientId}, keeping it and maintaining cache", clientId);
            await kubernetesMonitorDocumentStore.Remove(monitor, cancellationToken);
        }

        // The response carries no data.
        return new DeleteKubernetesMonitorByIdResponse();
    }
}
