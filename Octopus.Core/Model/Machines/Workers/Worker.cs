/*
 * A space-scoped worker that names its machine policy and the worker pools it belongs to; both can
 * change only through the Change methods.
 */
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.Core.Model.Machines.Workers;

/// <summary>A machine that runs steps on behalf of targets, in one or more worker pools.</summary>
public class Worker(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    /// <summary>
    /// Null until ChangeMachinePolicy sets it, and that method accepts null, so it can be cleared
    /// again.
    /// </summary>
    public string? MachinePolicyId { get; private set; }
    public ReferenceCollection<WorkerPoolId> WorkerPoolIds { get; private set; } = new();

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public void ChangeMachinePolicy(string? machinePolicyId) => MachinePolicyId = machinePolicyId;
    /// <summary>
    /// Replaces the whole pool list with a new collection built from the sequence given; an empty
    /// sequence leaves the worker in no pool.
    /// </summary>
    public void ChangeWorkerPoolIds(IEnumerable<WorkerPoolId> workerPoolIds) => WorkerPoolIds = new ReferenceCollection<WorkerPoolId>(workerPoolIds);
}
