/*
 * Identity records how one document maps from the source to the destination: source id and space,
 * destination id, document type, display name, lookup key and source owner. Instances come only
 * from the static factories, because the constructor is private, and each factory fills a
 * different subset for its case. These cases are a document known only by key at the destination,
 * an already known id pair, an unmatched source document with a newly chosen id, and an
 * attachment. GetIdFor picks the destination id for a source document. It either keeps the source
 * id or asks the caller's allocator for a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Octopus.Core.Configuration;
using Octopus.Core.Diagnostics;
using Octopus.Core.Model;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Events.Archive;
using Octopus.Core.Model.Extensions;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Installation;
using Octopus.Core.Model.Smtp;
using Octopus.Core.Model.Subscriptions;
using Octopus.Core.Model.Users;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;
using Octopus.TinyTypes;

namespace Octopus.Migrator.Core.ImportProcess
{
    [DebuggerDisplay("{SourceId} {DestinationId}")]
    public class Identity
    {
        /// <summary>
        /// The comparer is case-insensitive, so "UserRoles-SystemManager" matches the lower-case
        /// entry. GetIdFor returns any listed id unchanged, so these built-in singletons, teams,
        /// roles, users and the default space keep the same id in the destination.
        /// </summary>
        public static readonly HashSet<string> WellKnownSpecialIds = new(StringComparer.OrdinalIgnoreCase)
        {
            PathConfigurationStore.SingletonId,
            CertificateConfiguration.GlobalId,
            Feed.BuiltIn.Value,
            Feed.BuiltInReleases.Value,
            License.CurrentId,
            SmtpConfiguration.SingletonId,
            Team.EveryoneTeamId,
            Team.OctopusAdministratorsTeamId,
            Team.OctopusManagersTeamId,
            Team.DefaultSpaceManagersTeamId,
            ScopedUserRole.OctopusAdministratorsSystem,
            ScopedUserRole.OctopusAdministratorsDefault,
            ScopedUserRole.OctopusManagersSystem,
            ScopedUserRole.OctopusManagersDefault,
            ScopedUserRole.OctopusSpaceManagersDefault,
            User.GuestUserId.Value,
            User.SystemUser.Id.Value,
            DefaultIdentifiers.DefaultSpaceId.Value,
            "userroles-systemadministrator",
            "userroles-systemmanager",
            "userroles-spacemanager",
            "userroles-projectviewer",
            "userroles-projectcontributor",
            "userroles-projectlead",
            "userroles-projectdeployer",
            "userroles-projectinitiator",
            "userroles-environmentviewer",
            "userroles-environmentmanager",
            "userroles-packagepublisher",
            "userroles-tenantmanager",
            "userroles-insightsreportmanager",
            EventRetentionConfigurationStore.SingletonId,
            ArchiveLimitConfigurationStore.SingletonId,
            RetentionPoliciesConfigurationStore.SingletonId
        };
        /// <summary>
        /// These defaults apply to every factory result. Factories that set no Key, such as
        /// FromKnownMapping and ForAttachment, still get a non-null IdentityKey with null parts,
        /// which ToString dereferences.
        /// </summary>
        Identity()
        {
            DependenciesSatisfied = true;
            DestinationExists = false;
            Key = new IdentityKey(null, null);
        }

        public string Name { get; private set; }
        public IdentityKey Key { get; private set; }
        public string SourceId { get; set; }
        public SpaceId SourceSpaceId { get; set; }
        public string DestinationId { get; set; }
        public bool DestinationExists { get; set; }
        public string SourceOwnerId { get; private set; }
        public Type DocumentType { get; private set; }
        public bool DependenciesSatisfied { get; set; }

        /// <summary>
        /// SourceId and SourceOwnerId are null and SourceSpaceId is left unset. The key is built
        /// from the source space and the given key, and IdentityKey upper-cases it.
        /// </summary>
        public static Identity FromDestination(SpaceId sourceSpaceId, string key, IRawReadQueryExecutor transaction, IdentityMap identityMap, string destinationId, Type type, string name)
        {
            return new()
            {
                SourceId = null,
                DestinationId = destinationId,
                DocumentType = type,
                Name = name,
                Key = new IdentityKey(sourceSpaceId, key),
                SourceOwnerId = null
            };
        }

        /// <summary>
        /// Key stays the empty default from the constructor, and SourceOwnerId stays null.
        /// </summary>
        public static Identity FromKnownMapping(SpaceId spaceId, string sourceId, string destinationId, Type type, string name)
        {
            return new()
            {
                SourceSpaceId = spaceId,
                SourceId = sourceId,
                DestinationId = destinationId,
                DocumentType = type,
                Name = name
            };
        }

        /// <summary>
        /// The id, space, type and name are copied from the source document, and the key and owner
        /// come from keyAndOwner.
        /// </summary>
        public static Identity ForUnmatchedSourceDocument(ImportedDocument source, KeyAndOwner keyAndOwner, string id)
        {
            return new()
            {
                SourceId = source.SourceId,
                SourceSpaceId = source.SourceSpaceId,
                DestinationId = id,
                DocumentType = source.DocumentType,
                Name = source.Name,
                Key = keyAndOwner.Key,
                SourceOwnerId = keyAndOwner.OwnerId,
            };
        }

        /// <summary>
        /// No space or key is set. The name is derived from the source id, so "a1" gives
        /// "Attachment a1".
        /// </summary>
        public static Identity ForAttachment(Type type, string sourceId, string destinationId)
        {
            return new()
            {
                SourceId = sourceId,
                DocumentType = type,
                DestinationId = destinationId,
                Name = $"Attachment {sourceId}",
            };
        }

        public override string ToString()
        {
            // Long parts are shortened with ellipses to keep log lines short, and missing source
            // or destination ids print as "?".
            return $"[{DocumentType.Name.LimitWithEllipses(24)}, K:{Key.Key?.LimitWithEllipses(40)}, N:'{Name.LimitWithEllipses(12)}', S:{SourceId ?? "?"}, D:{DestinationId ?? "?"}, O:{SourceOwnerId}]";
        }

        public static string GetIdFor(IdentityMap identityMap, ImportedDocument source, Func<string> allocator)
        {
            // The check is case-insensitive, but the source id is returned with its original
            // casing.
            if (WellKnownSpecialIds.Contains(source.SourceId))
            {
                return source.SourceId;
            }
            // The exact type must match, so a subclass of ApiKey, Feed or ExtensionConfiguration
            // falls through to the allocator.
            if (typeof(ApiKey) == source.DocumentType || typeof(Feed) == source.DocumentType || typeof(ExtensionConfiguration) == source.DocumentType) return source.SourceId;

            // The allocator is invoked only here, so no new id is consumed for documents that keep
            // their source id.
            return allocator();
        }
    }
}
