/*
 * Imports tag sets, rewriting the ID of each contained tag through the identity map. It also
 * supplies the destination identities of the tags, pairing each source tag ID with an ID formed
 * under the destination tag set.
 */
using System.Collections.Generic;
using Octopus.Core.Model;
using Octopus.Core.Model.TagSets;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters;

public class TagSetImporter : ConventionBasedImporter<TagSet>
{
    public TagSetImporter(IDocumentValidator<TagSet> validator, ISystemLog systemLog) : base(systemLog, validator)
    {
    }

    protected override TagSet Convert(ImportedDocument source, ImportContext context, string destinationId, TagSet existing)
    {
        var destination = base.Convert(source, context, destinationId, existing);
        RemapTags(destination, source.SourceSpaceId, context);
        return destination;
    }
    
    public override IEnumerable<Identity> GetSubDocumentDestinationIdentities(Identity tagSetIdentity, ImportedDocument tagSetSourceDocument)
    {
        var tagSet = tagSetSourceDocument.Import<TagSet>();
        
        foreach (var tag in tagSet.Tags)
        {
            var sourceDatabaseId = tag.Id;
            // Keeps the tag's own name from the source ID and swaps in the tag set's destination
            // ID, so a tag keeps its name but moves under the new tag set.
            var newCanonicalTagName = CanonicalTagName.FromParts(tagSetIdentity.DestinationId, CanonicalTagName.FromFormattedName(sourceDatabaseId).TagName);
            var destinationDatabaseId = newCanonicalTagName.FormattedName;
            // The tag's display name goes along with the mapping, which has Tag as its type.
            yield return Identity.FromKnownMapping(tagSetSourceDocument.SourceSpaceId, sourceDatabaseId, destinationDatabaseId, typeof(Tag), tag.Name);
        }
    }
    
    static void RemapTags(TagSet destination, SpaceId sourceSpaceId, ImportContext context)
    {
        foreach (var tag in destination.Tags)
            tag.WithId(context.IdentityMap.Remap(sourceSpaceId, tag.Id));
    }
}
