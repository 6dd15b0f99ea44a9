/*
 * Turns a deployment id, a runbook run key or an already loaded execution into a provider-specific
 * ITSM context. The id-based overloads read the record from a read-only document store and pass it
 * to the protected abstract Create overloads, which derived builders implement. The IExecution
 * overload skips the store and picks the overload from the execution's runtime type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public abstract class ItsmContextBuilderBase<TContext> : IItsmContextBuilder<TContext>
    where TContext : ItsmExecutionContext
{
    private readonly IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore;
    private readonly IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore;

    protected abstract Task<TContext> Create(Deployment deployment, CancellationToken cancellationToken);
    protected abstract Task<TContext> Create(RunbookRun runbookRun, CancellationToken cancellationToken);

    public ItsmContextBuilderBase(
        IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
        IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore)
    {
        this.deploymentDocumentStore = deploymentDocumentStore;
        this.runbookRunDocumentStore = runbookRunDocumentStore;
    }

    /// <summary>
    /// Loads the deployment through the deployment store, then lets the derived Create(Deployment)
    /// build the context from it.
    /// </summary>
    public async Task<TContext> Create(DeploymentId deploymentId, CancellationToken cancellationToken)
    {
        var d = await deploymentDocumentStore.GetAsync(deploymentId, cancellationToken);
        return await Create(d, cancellationToken);
    }

    /// <summary>
    /// The key is looked up in the runbook run store, so it must identify a RunbookRun.
    /// </summary>
    public async Task<TContext> Create(string runbookId, CancellationToken cancellationToken)
    {
        var r = await runbookRunDocumentStore.GetAsync(runbookId, cancellationToken);
        return await Create(r, cancellationToken);
    }

    public async Task<TContext> Create(IExecution execution, CancellationToken cancellationToken)
    {
        // Any execution that is neither a Deployment nor a RunbookRun throws
        // ArgumentOutOfRangeException. A null execution matches no type pattern and throws the
        // same way.
        return execution switch
        {
            Deployment deployment => await Create(deployment, cancellationToken),
            RunbookRun runbookRun => await Create(runbookRun, cancellationToken),
            _ => throw new ArgumentOutOfRangeException(nameof(execution))
        };
    }
}
