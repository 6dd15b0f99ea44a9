using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Spaces;

/// <summary>
/// The space of the space-scoped command or request that the mediator is handling (the route's
/// space). The requests its handler sends on name no space: their handlers look within this one.
/// </summary>
public static class MessageSpace
{
    static readonly AsyncLocal<SpaceId?> current = new();

    /// <summary>Handles a message within its space, if it names one; the caller's space is kept after.</summary>
    public static async Task<TResponse> Within<TResponse>(object message, Func<Task<TResponse>> handle)
    {
        if (message is ISpaceScoped { SpaceId: { } spaceId })
            current.Value = spaceId;
        return await handle();
    }

    /// <summary>The store narrowed to the space of the message being handled, or as it is outside one.</summary>
    public static IReadOnlyDocumentStore<TDocument, TKey> InMessageSpace<TDocument, TKey>(this IReadOnlyDocumentStore<TDocument, TKey> store) where TDocument : class, IId<TKey>
        => current.Value is { } spaceId ? store.ForSpace(spaceId) : store;
}
