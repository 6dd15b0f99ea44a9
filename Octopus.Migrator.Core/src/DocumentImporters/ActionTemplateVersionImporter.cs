/*
 * Imports action template versions and matches source documents to destination documents by an
 * upper-cased "name_version" key, which is built the same way for both sides. After the base
 * conversion, Convert remaps the community template id (null stays null), the latest template id
 * and the logo into the destination space.
 */
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using KeyAndOwner = Octopus.Migrator.Core.ImportProcess.KeyAndOwner;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ActionTemplateVersionImporter : ConventionBasedImporter<ActionTemplateVersion>
    {
        public ActionTemplateVersionImporter(IDocumentValidator<ActionTemplateVersion> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        protected override ActionTemplateVersion Convert(ImportedDocument source, ImportContext context, string destinationId, ActionTemplateVersion existing)
        {
            var result = base.Convert(source, context, destinationId, existing);

            // A null id stays null; any other id goes through RemapOptional.
            result.WithPropertyValue(a => a.CommunityActionTemplateId, result.CommunityActionTemplateId == null
                ? null
                : context.IdentityMap.RemapOptional(source.SourceSpaceId, result.CommunityActionTemplateId));
            
            // Uses Remap, unlike the optional remap above, so this id is always expected to have a
            // mapping.
            result.WithPropertyValue(a => a.LatestActionTemplateId, context.IdentityMap.Remap(source.SourceSpaceId, result.LatestActionTemplateId));

            result.RemapLogo(context, source.SourceSpaceId, source.SourceId);
            
            return result;
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var actionTemplateVersion = source.Import<ActionTemplateVersion>();
            var key = MakeKey(actionTemplateVersion);
            // The key is scoped to the source space and has no owner.
            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, key),
                OwnerId = null
            };
        }
        
        public override string GetKeyForDestination(ActionTemplateVersion destination)
        {
            return MakeKey(destination);
        }
        
        /// <summary>
        /// Name "Deploy IIS" with Version 3 gives "DEPLOY IIS_3". Upper-casing makes the match
        /// ignore case, and both key methods share this so the two sides agree.
        /// </summary>
        private string MakeKey(ActionTemplateVersion version)
        {
            return $"{version.Name}_{version.Version}".ToUpperInvariant();
        }
    }
}
