using System.Collections.Concurrent;
using Octopus.Server.Extensibility.Authentication.HostServices;

namespace Octopus.Server.Authentication;

/// <summary>
/// Failed sign-ins in a row, by user name and host, kept in memory: after one, each try is
/// slowed; after <see cref="MaxFailures"/>, tries are refused for <see cref="BanDuration"/> from
/// the last failure. A successful sign-in clears the count.
/// </summary>
class InvalidLoginTracker : IInvalidLoginTracker
{
    public const int MaxFailures = 5;
    static readonly TimeSpan BanDuration = TimeSpan.FromMinutes(5);
    readonly ConcurrentDictionary<string, (int Count, DateTimeOffset Last)> failures = new();

    public InvalidLoginAction BeforeAttempt(string username, string host)
    {
        if (!failures.TryGetValue(Key(username, host), out var f))
            return InvalidLoginAction.Continue;
        if (f.Count >= MaxFailures && DateTimeOffset.UtcNow - f.Last < BanDuration)
            return InvalidLoginAction.Ban;
        return InvalidLoginAction.Slow;
    }

    public void RecordFailure(string username, string host) =>
        failures.AddOrUpdate(Key(username, host), _ => (1, DateTimeOffset.UtcNow), (_, f) => (f.Count + 1, DateTimeOffset.UtcNow));

    public void RecordSuccess(string username, string host) => failures.TryRemove(Key(username, host), out _);

    static string Key(string username, string host) => $"{username.ToLowerInvariant()}|{host}";
}
