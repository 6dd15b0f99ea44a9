/*
 * Imports tenant variable documents and rewrites their references into destination ids. Each one
 * is matched to a destination document by a composite key. Source and destination keys come from
 * the same MakeKey format, built from the tenant id, the environment ids and the variable template
 * id. A source variable whose remapped tenant and environments equal those of an existing
 * destination variable therefore finds that variable. Convert then remaps the owner, the tenant
 * and the scope environments. It stops with a ControlledFailureException when the owner or the
 * tenant is missing in the source or has no destination id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.Core.Model;
using Octopus.Core.Model.Variables;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Core.Validation;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class TenantVariableImporter : ConventionBasedImporter<TenantVariable>
    {
        public TenantVariableImporter(IDocumentValidator<TenantVariable> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var tenantVariable = source.Import<TenantVariable>();
            // The tenant is remapped with the variable's own SpaceId, while the environments use
            // the document's source space. Environments that cannot be remapped are dropped, so
            // the key lists only destination environments. The template id is used as stored.
            var variableID = MakeKey(context.IdentityMap.Remap<TenantId>(tenantVariable.SpaceId, tenantVariable.TenantId),
                                     tenantVariable.VariableScopes
                                                   .Select(vs => context.IdentityMap.Remap(source.SourceSpaceId, vs.EnvironmentId))
                                                   .Where(e => e != null)
                                                   .Select(e => e!)
                                                   .ToReferenceCollection(),
                                     tenantVariable.VariableTemplateId);
            // The key pairs the source space with the composed string. No owner is attached.
            return new()
            {
                Key = new(source.SourceSpaceId, variableID),
                OwnerId = null
            };
        }

        public override string GetKeyForDestination(TenantVariable destination)
        {
            // These ids are already in destination form, so no remapping is needed. The format
            // must match GetKeyForSource, or existing variables are never found.
            return MakeKey(destination.TenantId,
                           destination.VariableScopes.Select(vs => vs.EnvironmentId).ToReferenceCollection(),
                           destination.VariableTemplateId);
        }

        string MakeKey(TenantId tenantId,
                       ReferenceCollection<Octopus.Server.MessageContracts.Features.DeploymentEnvironments.DeploymentEnvironmentId> environmentIds,
                       string variableTemplateId)
        {
            // For tenant t, environments e1 and e2 and template v, the key is
            // "tenantvariable-t_e1, e2_v". With no environments it becomes "tenantvariable-t__v".
            // Environment order changes the key.
            var environmentIdsString = string.Join(", ", environmentIds.Select(x => x.ToString()));
            return $"tenantvariable-{tenantId}_{environmentIdsString}_{variableTemplateId}";
        }

        protected override TenantVariable Convert(ImportedDocument source, ImportContext context, string destinationId,
            TenantVariable? existing)
        {
            var tenantVariable = base.Convert(source, context, destinationId, existing);

            // We need to remap the owner so they can find their new id from the DESTINATION
            if (tenantVariable.OwnerId == null!)
                throw new ControlledFailureException("Missing SOURCE owner for " + source.SourceId);
            
            // A null remap means no destination owner exists. The conversion stops here instead of
            // keeping a source id.
            var remappedOwner = context.IdentityMap.Remap(source.SourceSpaceId, tenantVariable.OwnerId) ?? throw new ControlledFailureException($"Missing DESTINATION owner for {source.SourceId}");
            tenantVariable.WithPropertyValue(t => t.OwnerId, remappedOwner!);
            
            if (tenantVariable.TenantId == null!)
                throw new ControlledFailureException("Missing SOURCE tenant for " + source.SourceId);

            var remappedTenantId = context.IdentityMap.Remap<TenantId>(source.SourceSpaceId, tenantVariable.TenantId) ?? throw new ControlledFailureException($"Missing DESTINATION tenant for {source.SourceId}");
            tenantVariable.WithPropertyValue(t => t.TenantId, remappedTenantId);

            // This runs after the owner and tenant are remapped, because each rebuilt scope takes
            // the tenant id and owner id from the variable.
            RemapVariableScopes(context, source.SourceSpaceId, tenantVariable);

            return tenantVariable;
        }

        private static void RemapVariableScopes(ImportContext context, SpaceId sourceSpaceId, TenantVariable destination)
        {
            // must reassign scopes to see changes
            var remappedScopes = new List<TenantVariableScope>();
            foreach (var scope in destination.VariableScopes)
            {
                var tenantVariableId = context.IdentityMap.Remap(sourceSpaceId, scope.TenantVariableId);
                var environmentId = context.IdentityMap.Remap(sourceSpaceId, scope.EnvironmentId);

                remappedScopes.Add(new TenantVariableScope(tenantVariableId, destination.TenantId, destination.OwnerId, destination.VariableTemplateId, environmentId));
            }

            // Only the environment ids of the rebuilt scopes are passed to ChangeVariableScopes.
            destination.ChangeVariableScopes(remappedScopes.Select(s => s.EnvironmentId));
        }

    }
}
