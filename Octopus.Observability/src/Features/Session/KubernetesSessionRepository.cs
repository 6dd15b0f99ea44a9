/*
 * Stores Kubernetes sessions for a limited time, choosing the backing store on every call from the
 * gRPC high-availability feature toggle. When it is enabled, sessions are encrypted and serialized
 * into a shared distributed cache under a type-qualified key. When it is disabled, sessions live
 * in a size-limited in-process memory cache. Get, Store and Delete each check the toggle on their
 * own, so a session is only found in the store the toggle selects at the time of the call. Both
 * stores expire entries ten minutes after they are written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Octopus.Core.Features.Kubernetes;
using Octopus.FeatureToggles;
using Octopus.Observability.Caching;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.Session
{
    public class KubernetesSessionRepository<TSession, TSessionId> : IKubernetesSessionRepository<TSession, TSessionId>, IDisposable
        where TSession : IKubernetesSession<TSessionId>
        where TSessionId : GuidTinyType
    {
        /// <summary>
        /// Each entry costs one unit against the size limit, so the memory cache holds at most 50
        /// sessions at once.
        /// </summary>
        const long SessionSize = 1;
        const long MaximumSessions = 50;
        static readonly TimeSpan SessionExpiry = TimeSpan.FromMinutes(10);
        readonly MemoryCache sessions;
        readonly GrpcHighAvailabilityFeatureToggle featureToggle;
        readonly IDistributedCache temporarySessionStore;
        readonly EncryptedCacheSerializer cacheSerializer;

        public KubernetesSessionRepository(GrpcHighAvailabilityFeatureToggle featureToggle, IDistributedCache temporarySessionStore, EncryptedCacheSerializer cacheSerializer)
        {
            this.featureToggle = featureToggle;
            this.temporarySessionStore = temporarySessionStore;
            this.cacheSerializer = cacheSerializer;
            sessions = new MemoryCache(new MemoryCacheOptions
            {
                SizeLimit = MaximumSessions
            });
        }

        /// <summary>
        /// FullName can be null for some types, so the short name is used as a fallback in messages
        /// and keys.
        /// </summary>
        static string SessionTypeName => typeof(TSession).FullName ?? typeof(TSession).Name;

        public async Task<TSession> Get(TSessionId sessionId, CancellationToken cancellationToken)
        {
            if (await featureToggle.IsEnabled(cancellationToken))
            {
                var key = GetCacheKey(sessionId);
                var existingSessionBytes = await temporarySessionStore.GetAsync(key, cancellationToken);

                var existingSession = existingSessionBytes != null
                    ? cacheSerializer.Deserialize<TSession>(existingSessionBytes)
                    : throw new KubernetesSessionException<TSessionId>(sessionId, $"Failed to find {SessionTypeName} with ID {sessionId} in distributed cache");

                return existingSession;
            }
            else
            {
                // A missing ID and a stored null are both reported as not found, so callers never
                // receive a null session.
                if (!sessions.TryGetValue(sessionId, out TSession? existingSession) || existingSession == null)
                {
                    throw new KubernetesSessionException<TSessionId>(sessionId, $"Failed to find {SessionTypeName} with ID {sessionId}");
                }

                return existingSession;
            }
        }

        public async Task Store(TSession session, CancellationToken cancellationToken)
        {
            var sessionId = session.SessionId;

            if (await featureToggle.IsEnabled(cancellationToken))
            {
                var key = GetCacheKey(sessionId);
                var sessionBytes = cacheSerializer.Serialize(session);
                var options = new DistributedCacheEntryOptions
                {
                    AbsoluteExpirationRelativeToNow = SessionExpiry
                };
                await temporarySessionStore.SetAsync(key, sessionBytes, options, cancellationToken);
            }
            else
            {
                // With SizeLimit set, the memory cache can decline an entry that would exceed the
                // limit rather than evict another entry to make room.
                _ = sessions.Set(sessionId, session, new MemoryCacheEntryOptions
                {
                    Size = SessionSize,
                    AbsoluteExpirationRelativeToNow = SessionExpiry
                });

                // Reading the entry back is how a declined entry is detected; for example, with 50
                // sessions already held, the 51st is not kept and the message reports 50/50.
                if (!sessions.TryGetValue(sessionId, out TSession? existing) || existing == null)
                {
                    throw new KubernetesSessionException<TSessionId>(sessionId, $"Failed to store {SessionTypeName} due to too many existing sessions {sessions.Count}/{MaximumSessions}, please try again later");
                }
            }
        }

        public async Task Delete(TSessionId sessionId, CancellationToken cancellationToken)
        {
            if (await featureToggle.IsEnabled(cancellationToken))
            {
                var key = GetCacheKey(sessionId);
                await temporarySessionStore.RemoveAsync(key, cancellationToken);
            }
            else
            {
                sessions.Remove(sessionId);
            }
        }

        /// <summary>
        /// The type name prefix keeps session types with the same GUID apart in one distributed
        /// cache, giving keys like "Namespace.SessionType:" followed by the ID.
        /// </summary>
        static string GetCacheKey(TSessionId sessionId) => $"{SessionTypeName}:{sessionId}";

        /// <summary>
        /// Only the in-process cache is disposed; the distributed store is passed in and not
        /// released here.
        /// </summary>
        public void Dispose() => sessions.Dispose();
    }
}
