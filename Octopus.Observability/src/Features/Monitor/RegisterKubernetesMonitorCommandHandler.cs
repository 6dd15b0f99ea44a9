/*
 * Registers a Kubernetes monitor for an existing deployment target and returns it with the gRPC
 * certificate thumbprint and, when one was issued, an authentication token. The steps run in
 * order: confirm the machine exists, remove all earlier monitors for that machine, allocate a new
 * id, create or rotate the gRPC client keyed by installation id, clear the cached client, then add
 * the new monitor. The gRPC client store runs as the system, and the machine lookup runs with full
 * permissions.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation.Results;
using Octopus.Core.Grpc.Authentication;
using Octopus.Core.Model.Grpc;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Grpc;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Machines.DeploymentTargets;
namespace Octopus.Observability.Features.Monitor;

public class RegisterKubernetesMonitorCommandHandler : IHandleCommand<RegisterKubernetesMonitorCommand, RegisterKubernetesMonitorResponse>
{
    readonly IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore;
    readonly IDocumentStore<GrpcClient, GrpcClientId> grpcClientDocumentStore;
    readonly IReadOnlyDocumentStore<DeploymentTarget, string> deploymentTargetDocumentStore;
    readonly IReadOnlyDocumentStore<GrpcCertificateConfiguration, string> grpcCertificateConfigurations;
    readonly IGrpcClientCache grpcClientCache;

    public RegisterKubernetesMonitorCommandHandler(IDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore,
        IDocumentStore<GrpcClient, GrpcClientId> grpcClientDocumentStore,
        IReadOnlyDocumentStore<DeploymentTarget, string> deploymentTargetDocumentStore,
        IReadOnlyDocumentStore<GrpcCertificateConfiguration, string> grpcCertificateConfigurations,
        IGrpcClientCache grpcClientCache)
    {
        this.kubernetesMonitorDocumentStore = kubernetesMonitorDocumentStore;
        this.grpcClientDocumentStore =
            grpcClientDocumentStore.AsSystemRunner("The GrpcClient is a system-level resource that's FK'd to space-level resources.");
        this.deploymentTargetDocumentStore = deploymentTargetDocumentStore;
        this.grpcCertificateConfigurations = grpcCertificateConfigurations;
        this.grpcClientCache = grpcClientCache;
    }

    public async Task<RegisterKubernetesMonitorResponse> Handle(RegisterKubernetesMonitorCommand command, CancellationToken cancellationToken)
    {
        var machine = await deploymentTargetDocumentStore.AsUserWithAllPermissions(
            "We need to validate that the machine exists, before attempting to create the agent.").GetOrNullAsync(command.MachineId.Value, cancellationToken);
        // A missing machine fails validation before anything is removed or created, so a bad id
        // leaves existing monitors and gRPC clients as they were.
        if (machine == null) throw new DomainValidationException(new ValidationResult([new ValidationFailure("MachineId", $"A machine with the ID '{command.MachineId.Value}' was not found.")]));
        
        var existingItems = await kubernetesMonitorDocumentStore
            .Query()
            .Where(x => x.MachineId == command.MachineId)
            .ToListAsync(cancellationToken);

        // Removing every prior monitor for the machine means a repeated registration replaces the
        // old monitor and does not add a duplicate.
        foreach (var existingItem in existingItems)
            await kubernetesMonitorDocumentStore.Remove(existingItem, cancellationToken, true);
        
        var monitorId = await kubernetesMonitorDocumentStore.AllocateId(cancellationToken);

        // A null PreserveAuthenticationToken counts as false, so an existing client's token is
        // rotated unless the caller explicitly asks to keep it.
        var token = await CreateOrUpdateGrpcClient(command, command.PreserveAuthenticationToken ?? false, cancellationToken);

        // A non-empty token means the client was just created or its token was replaced, so its
        // cache entry is dropped and the next lookup does not reuse the entry from before the
        // change.
        if (!string.IsNullOrEmpty(token))
        {
            grpcClientCache.Remove(command.InstallationId.ToGrpcClientId());
        }

        var document = new KubernetesMonitor(monitorId, command.SpaceId, command.InstallationId.ToGrpcClientId(), machine);
        await kubernetesMonitorDocumentStore.Add(document, cancellationToken);
        // The thumbprint comes from the single stored certificate configuration and is returned so
        // the agent can check the server's certificate.
        var grpcConfiguration = await grpcCertificateConfigurations.GetAsync(GrpcCertificateConfiguration.SingletonId, cancellationToken);
        // AuthenticationToken is null when an existing client kept its token, so the caller gets a
        // token only when it has changed.
        return new RegisterKubernetesMonitorResponse(
            new KubernetesMonitorResource(document.Id, document.SpaceId, document.InstallationId, document.MachineId), grpcConfiguration.Thumbprint)
        {
            AuthenticationToken = token
        };
    }

    

    /// <summary>
    /// Returns the token to hand back to the agent, or null when the existing token is kept. For
    /// example, an existing client with preserveAuthToken true gives null and no write, the same
    /// client with false gives a fresh token and an update, and a new installation always gets a
    /// token.
    /// </summary>
    async Task<string?> CreateOrUpdateGrpcClient(RegisterKubernetesMonitorCommand command, bool preserveAuthToken, CancellationToken cancellationToken)
    {
        // Query first because agents can be upgraded in place.
        var grpcClient = await grpcClientDocumentStore.Query()
            .Where(c => c.ClientId == command.InstallationId.ToGrpcClientId())
            .SingleOrDefaultAsync(cancellationToken);

        // SingleOrDefaultAsync expects at most one client for each installation id, so finding
        // none means this installation registers for the first time.
        if (grpcClient == null)
        {
            var token = GrpcClient.GenerateAuthenticationToken();
            grpcClient = new GrpcClient(command.InstallationId.ToGrpcClientId(), token, GrpcClientType.KubernetesMonitor);
            await grpcClientDocumentStore.Add(grpcClient, cancellationToken);
            return token;
        }

        // The existing client and its token are returned unchanged, with nothing written to the
        // store.
        if (preserveAuthToken) return null;
        var newToken = GrpcClient.GenerateAuthenticationToken();
        grpcClient.UpdateAuthenticationToken(newToken);

        await grpcClientDocumentStore.Update(grpcClient, cancellationToken);
        return newToken;
    }
}
