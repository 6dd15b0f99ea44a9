/*
 * Remembers which credential and repository URL pairs were recently confirmed to work, using a
 * size-limited in-memory cache. UpdateAsValid stores a marker under a key built from the
 * credential and the absolute URL, and IsStillValid reports whether that marker is still present.
 * Each marker expires once it has gone unread for the sliding window, which is 10 minutes unless
 * an environment variable sets another whole number.
 */
using System;
using System.Security;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Internal;
using Microsoft.Extensions.Options;

namespace Octopus.Git.Credentials
{
    public class GitCredentialValidationCache : IGitCredentialValidationCache, IDisposable
    {
        static readonly int CacheSizeLimit = 3_000_000;
        static readonly int CacheStaleMinutes;
        public static readonly TimeSpan CacheStaleTimeSpan;
        readonly MemoryCache memoryCache;

        static GitCredentialValidationCache()
        {
            // A missing or non-integer value falls back to 10; "5" gives a five-minute window.
            CacheStaleMinutes = int.TryParse(Environment.GetEnvironmentVariable("OCTOPUS__GitCredentialValidation__CacheStaleMinutes"), out var r) ? r : 10;
            CacheStaleTimeSpan = TimeSpan.FromMinutes(CacheStaleMinutes);
        }

        public GitCredentialValidationCache(ISystemClock? systemClock = null)
        {
            // Expiry is measured against the supplied clock when one is given.
            systemClock ??= new SystemClock();
            var opts = new MemoryCacheOptions
            {
                Clock = systemClock, 
                SizeLimit = CacheSizeLimit
            };

            memoryCache = new MemoryCache(new OptionsWrapper<MemoryCacheOptions>(opts));
        }

        string GetKey(RepositoryUsernameAndPassword gitCredential, string repositoryUrl)
        {
            if (gitCredential == null)
            {
                // A null credential keys on the URL alone, so every anonymous check of one URL
                // shares a single entry.
                return repositoryUrl;
            }

            return $"{gitCredential.Username}___{gitCredential.Password}___{repositoryUrl}";
        }

        public void UpdateAsValid(RepositoryUsernameAndPassword gitCredential, Uri repositoryUrl)
        {
            var key = GetKey(gitCredential, repositoryUrl.AbsoluteUri);
            // An existing entry is kept rather than replaced, but reading it restarts its sliding
            // window.
            memoryCache.GetOrCreate(key, entry =>
            {
                entry.SlidingExpiration = CacheStaleTimeSpan;
                // Size is the key's character count, so the 3,000,000 limit is a budget of total
                // key characters.
                entry.Size = key.Length;
                return true;
            });
        }

        public bool IsStillValid(RepositoryUsernameAndPassword gitCredential, Uri repositoryUrl)
        {
            var key = GetKey(gitCredential, repositoryUrl.AbsoluteUri);
            // A hit here also restarts the sliding window, so frequent checks keep an entry alive.
            return memoryCache.Get(key) != null;
        }

        public void Dispose()
        {
            memoryCache.Dispose();
        }
    }
}
