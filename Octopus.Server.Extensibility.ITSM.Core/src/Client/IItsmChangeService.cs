/*
 * Defines the operations on change records in an ITSM system. Changes can be looked up by
 * identifier, by change number or by title, fetched in bulk, created, annotated with work notes,
 * and created or completed as pre-approved standard changes. The Get and GetByChangeNumber lookups
 * return null when nothing matches.
 */
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.ITSM.Core.Model;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public interface IItsmChangeService<in TChangeRequest> where TChangeRequest : CreateChangeRequest
{
    Task<Change?> Get(string changeIdentifier, CancellationToken ctx);
    Task<Change?> GetByChangeNumber(string changeNumber, CancellationToken ctx);
    Task<IEnumerable<Change>> GetMany(IEnumerable<string> changeNumbers, CancellationToken ctx);
    Task<Change> Create(TChangeRequest change, CancellationToken ctx);
    Task<IEnumerable<Change>> FindByTitle(string title, CancellationToken ctx);

    Task AddWorkNote(string changeIdentifier, string note, CancellationToken ctx);

    Task<Change?> CreateApprovedStandardChange(TChangeRequest change, CancellationToken ctx);

    /// <summary>
    /// With the default, transitionToClosed stays false; callers must pass true to also request the
    /// closed state.
    /// </summary>
    Task<bool> TryCompleteApprovedStandardChange(string changeIdentifier, CancellationToken ctx, bool transitionToClosed = false);
}
