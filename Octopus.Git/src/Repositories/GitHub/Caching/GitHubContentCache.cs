/*
 * Keeps a size-bounded in-memory cache of GitHub commits, directory listings and blobs, keyed by
 * lowercased records. Each Get method builds a typed key and passes GetObject a fetch delegate
 * that calls the Octokit client only on a miss. The fetched object's Size becomes the entry cost,
 * with a four-hour sliding expiry. CreateCommit writes through, storing the new commit under its
 * SHA so a later GetCommit needs no request.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Internal;
using Octokit;
using Octopus.Git.Telemetry;

namespace Octopus.Git.Repositories.GitHub.Caching;

public class GitHubContentCache : IDisposable
{
    // GitHub expires cache items after a week. Be more aggressive in removing items from the cache
    // Do not use absolute expiry, because cache items are used the most in the first few hours of a release creation. Stale items are less likely to be used after e.g. 3 / 4 hours 
    static readonly TimeSpan staleExpiry = TimeSpan.FromHours(4);

    /// <summary>
    /// One cache holds all key types; record equality includes the runtime type, so a blob key and
    /// a commit key with the same SHA stay separate entries.
    /// </summary>
    readonly MemoryCache objectCache;

    public MemoryCacheStatistics Statistics => objectCache.GetCurrentStatistics() ?? new MemoryCacheStatistics();

    public GitHubContentCache(ISystemClock? systemClock = null)
    {
        systemClock ??= new SystemClock();

        // With SizeLimit set, every entry must declare a size; the limit of 104,857,600 units is
        // spent in the estimated byte counts the cached objects report.
        var options = new MemoryCacheOptions
        {
            Clock = systemClock,
            TrackStatistics = true,
            // Size limit per https://learn.microsoft.com/en-us/aspnet/core/performance/caching/memory#use-size-to-limit-cache-size
            SizeLimit = 100 * 1024 * 1024
        };
        objectCache = new MemoryCache(options);
    }

    // This is on the cache and not the client facade because the cache will use the commit sha to cache the new commit
    // if we do it on the client facad, the client might try to fetch the sha and this will incur extra calls
    internal async Task<CachedGitHubCommit> CreateCommit(IGitDatabaseClient client, string organisationName, string repositoryName, NewCommit commit, CancellationToken cancellationToken)
    {
        using var activity = this.StartGitActivity();

        var newCommit = await client.Commit.Create(organisationName, repositoryName, commit);
        return CacheCommit(organisationName, repositoryName, newCommit);
    }

    internal CachedGitHubCommit CacheCommit(string organisationName, string repositoryName, Commit commit)
    {
        // Example: organisation "Octo", repository "Web" and SHA "ABC1" give a key whose ToString
        // is "octo/web/abc1".
        var key = new CachedGitHubCommitKey(organisationName, repositoryName, commit.Sha.ToLowerInvariant());
        var cached = new CachedGitHubCommit(commit);

        // Set overwrites any entry already under this key and returns the object it stored.
        return objectCache.Set(key, cached, new MemoryCacheEntryOptions
        {
            Size = cached.Size,
            SlidingExpiration = staleExpiry
        });
    }

    internal async Task<CachedGitHubCommit> GetCommit(IGitDatabaseClient client, string organisationName, string repositoryName, string sha, CancellationToken cancellationToken)
    {
        using var activity = this.StartGitActivity();

        var key = new CachedGitHubCommitKey(organisationName, repositoryName, sha.ToLowerInvariant());
        return await GetObject(key, async (k, ct) => new CachedGitHubCommit(await client.Commit.Get(k.OrganisationName, k.RepositoryName, k.Sha)), cancellationToken);
    }

    internal async Task<CachedGitHubDirectory> GetDirectory(
        IRepositoryContentsClient client, 
        string organisationName,
        string repositoryName,
        string commitSha, 
        string path, 
        CancellationToken cancellationToken)
    {
        // Null, empty and blank paths all become "/" so they share one cache key.
        path = string.IsNullOrWhiteSpace(path) ? "/" : path;
        using var activity = this.StartGitActivity();
        
        var key = new CachedGitHubDirectoryKey(organisationName, repositoryName, commitSha.ToLowerInvariant(), path);
        return await GetObject(key, async (k, ct) =>
        {
            try
            {
                var contents = await client.GetAllContentsByRef(k.OrganisationName, k.RepositoryName, k.Path, k.CommitSha);
                // When GitHub returns nothing or a single file, FromContents gives an Invalid
                // directory, and that result is cached too.
                return CachedGitHubDirectory.FromContents(contents);
            }
            catch (NotFoundException)
            {
                // A missing path is cached as a NotFound directory, so repeated lookups for it
                // skip GitHub until the entry expires.
                return CachedGitHubDirectory.NotFound();
            }
        }, cancellationToken);
    }

    internal async Task<CachedGitHubBlob> GetBlob(IGitDatabaseClient client, string organisationName, string repositoryName, string sha, CancellationToken cancellationToken)
    {
        using var activity = this.StartGitActivity();
        
        var key = new CachedGitHubBlobKey(organisationName, repositoryName, sha.ToLowerInvariant());
        return await GetObject(key, async (k, ct) => new CachedGitHubBlob(await client.Blob.Get(k.OrganisationName, k.RepositoryName, k.Sha)), cancellationToken);
    }

    async Task<T> GetObject<T, TKey>(TKey key, Func<TKey, CancellationToken, Task<T>> fetch, CancellationToken cancellationToken)
        where T : ICachedGitHubObject
        where TKey : CachedGitHubObjectKey
    {
        var obj = await objectCache.GetOrCreateAsync<T>(key, async entry =>
        {
            var keyFromEntry = (TKey)entry.Key;
            T fetched;
            // The factory runs only on a miss, so this activity and its cache-key tag appear only
            // when GitHub is actually called.
            using (var fetchActivity = this.StartGitActivity("GetObject.Fetch"))
            {
                fetchActivity?.SetTag("octopus.git.cachekey", keyFromEntry.ToString());

                fetched = await fetch(keyFromEntry, cancellationToken);
            }
            // Size and expiry are set after the fetch because the size is known only from the
            // fetched object; a directory never reports 0.
            entry.SetSize(fetched.Size);
            entry.SetSlidingExpiration(staleExpiry);
            return fetched;
        });

        // A null result is reported as a type mismatch; the entry is removed first so the next
        // call fetches afresh instead of failing again.
        if (obj == null)
        {
            var cached = objectCache.Get(key);
            objectCache.Remove(key);
            throw new InvalidOperationException($"Cached object {cached?.GetType()} does not match requested type {typeof(T)} (SHA '{key}')");
        }

        return obj;
    }

    public void Dispose()
    {
        objectCache.Dispose();
    }
}
