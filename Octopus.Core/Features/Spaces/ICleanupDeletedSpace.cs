/*
 * Declares the step that removes a deleted space's data and reports progress to a task log.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence.Database;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Core.Features.Spaces;

/// <summary>Removes the data of a deleted space.</summary>
public interface ICleanupDeletedSpace
{
    /// <summary>
    /// CleanupDeletedSpace implements this by removing the space's in-memory documents, logging the
    /// count, then publishing SpaceDeletedDomainEvent.
    /// </summary>
    Task CleanupSpaceData(OctopusDbContext db, DeletedSpace deletedSpace, ITaskLog taskLog, CancellationToken cancellationToken);
}
