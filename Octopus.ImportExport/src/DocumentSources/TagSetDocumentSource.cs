/*
 * Exports and imports tag sets along with the tags they hold. On export, the requested tag ids are
 * resolved to tag set ids and passed to the document processor. A tag set is picked either because
 * it contains the tag, or because the tag is free text and the part before its '/' names a
 * free-text tag set. On import, tag ids are split into enumeration and free-text groups. Every
 * referenced tag set is imported first, by matching an existing set by name or creating one, and
 * the tags are then mapped onto the results. Imported tags merge into a set by case-insensitive
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.TagSets;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities.Extensions;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.ImportExport.DocumentSources;

class TagSetDocumentSource : DocumentSourceBase<TagSet, string>
{
    public void ProcessDocumentsToExportByTagIds(ExportContext context, IEnumerable<string> tagIds)
    {
        var allTagSets = context.QueryExecutor.Query<TagSet>().ToArray();

        // Tag id matching here is case-sensitive.
        var tagSetsContainingTagIds = allTagSets
            .Where(ts => ts.Tags.Any(x => tagIds.Contains(x.Id)))
            .Select(x => x.Id)
            .ToHashSet();

        // Free-text tags need not appear in a set's Tags, so their set is found from the id prefix
        // instead. For example, "TagSets-1/Red" yields "TagSets-1", which is kept only if a tag
        // set with that id has type FreeText.
        var tagSetIdsForTagIds = tagIds
            .Select(tagId => tagId.Split('/').FirstOrDefault())
            .Where(tagSetId => tagSetId != null)
            .Where(tagSetId => allTagSets.Any(ts => ts.Id == tagSetId && ts.Type == TagSetTypes.FreeText))
            .ToHashSet();

        var tagSetIds = tagSetsContainingTagIds.Union(tagSetIdsForTagIds).ToArray();

        // The check runs before processing, so one unknown id stops the export before any tag set
        // is handed to the processor.
        AssertTagsExist(allTagSets, tagIds);
        ProcessDocumentsToExportByTagSetIds(context, tagSetIds);
    }

    /// <summary>
    /// Same resolution as the string overload, but it compares and splits on each
    /// TagCanonicalIdOrName's Value.
    /// </summary>
    public void ProcessDocumentsToExportByTagIds(ExportContext context, IEnumerable<TagCanonicalIdOrName> tagIds)
    {
        var allTagSets = context.QueryExecutor.Query<TagSet>().ToArray();

        var tagSetsContainingTagIds = allTagSets
            .Where(ts => ts.Tags.Any(t => tagIds.Any(ct => t.Id == ct.Value)))
            .Select(x => x.Id)
            .ToHashSet();

        var tagSetIdsForTagIds = tagIds
            .Select(tagId => tagId.Value.Split('/').FirstOrDefault())
            .Where(tagSetId => tagSetId != null)
            .Where(tagSetId => allTagSets.Any(ts => ts.Id == tagSetId && ts.Type == TagSetTypes.FreeText))
            .ToHashSet();

        var tagSetIds = tagSetsContainingTagIds.Union(tagSetIdsForTagIds).ToArray();

        AssertTagsExist(allTagSets, tagIds.Select(t => t.Value));
        ProcessDocumentsToExportByTagSetIds(context, tagSetIds);
    }

    /// <summary>
    /// Throws EntityNotFoundException naming only the first offending id. An id passes if it
    /// matches an existing tag id, ignoring case, or if its prefix before '/' is a free-text tag
    /// set id. For example, "TagSets-2/Anything" passes when TagSets-2 is free text, even with no
    /// such tag.
    /// </summary>
    void AssertTagsExist(TagSet[] tagSets, IEnumerable<string> tagIds)
    {
        var availableTags = tagSets.SelectMany(t => t.Tags).Select(t => t.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var freeTextTagSetIds = tagSets.Where(ts => ts.Type == TagSetTypes.FreeText).Select(ts => ts.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var missingTagIds = tagIds
            .Where(tagId => !availableTags.Contains(tagId))
            .Where(tagId =>
            {
                var tagSetId = tagId.Split('/').FirstOrDefault();
                return tagSetId == null || !freeTextTagSetIds.Contains(tagSetId);
            })
            .ToArray();

        if (missingTagIds.Any())
        {
            throw new EntityNotFoundException($"The resource '{missingTagIds.First()}' was not found.");
        }
    }

    void ProcessDocumentsToExportByTagSetIds(ExportContext context, string[] tagSetIds)
    {
        // Each tag set is logged by name as it is exported.
        context.DocumentProcessor.Process<TagSet>(
            tagSetIds, tagSet => context.WithinLogContext<TagSet>($"Exported '{tagSet.Name}'"));
    }

    public ImportProcessingResult<Tag, string> ImportDocumentsByTagIds(ImportContext context, IReadOnlyCollection<string> tagIds,
        ImportExportBreadcrumb importBreadcrumb)
    {
        // Keyed by the id the tag set had in the source. ToDictionary throws if two documents
        // share an OriginalId.
        var tagSetLookup = context.DocumentProvider
            .GetAll<TagSet, string>()
            .ToDictionary(ts => ts.OriginalId, ts => ts);

        // The raw id string is kept next to the parsed form because the returned mappings must be
        // keyed by it.
        var parsed = tagIds.Select(id => (TagId: id.ToTagCanonicalId(), OriginalId: id)).ToList();

        // Split by whether the target instance has the referenced tag set as FreeText or EnumerationText.
        // Enumeration tag sets should match by name and get mapped to existing targets or raise IdMappingNotFoundException;
        // FreeText tag sets should be created on demand during import (EnumerationText and FreeText are mutually exclusive).
        var enumerationOriginalIds = parsed
            .Where(t => !tagSetLookup.TryGetValue(t.TagId.TagSetId.Value, out var ts) || ts.Document.Type != TagSetTypes.FreeText)
            .Select(t => t.OriginalId)
            .ToList();
        // This is exactly the complement of the enumeration list, so every parsed tag lands in one
        // of the two.
        var freeTextTags = parsed
            .Where(t => tagSetLookup.TryGetValue(t.TagId.TagSetId.Value, out var ts) && ts.Document.Type == TagSetTypes.FreeText)
            .ToList();

        // Tag sets of both kinds are imported, each once, before any tag is mapped, because
        // free-text mappings below need their tag set's target id and name.
        var tagSetIds = parsed.Select(t => t.TagId.TagSetId.Value).Distinct().ToArray();
        var tagSetMappings = ImportByTagSetIds(context, tagSetIds, importBreadcrumb);

        // The callback passed here only throws, so any enumeration tag the processor hands to it
        // becomes IdMappingNotFoundException. With no enumeration ids, the processor is skipped
        // and an empty result is used.
        var enumResult = enumerationOriginalIds.Any()
            ? context.DocumentProcessor.Process<Tag, string>(enumerationOriginalIds,
                d => throw new IdMappingNotFoundException(d.OriginalId, typeof(Tag)))
            : new ImportProcessingResult<Tag, string>([], []);

        var freeTextMappings = freeTextTags
            .Select(ft =>
            {
                // The new tag id joins the mapped tag set's target id with the source tag part,
                // and the name is built the same way. For example, "TagSets-1/Blue" with its set
                // mapped to "TagSets-7" named "Colours" gives "TagSets-7/Blue" and "Colours/Blue".
                // "Unknown" stands in when the mapping has no name.
                var tagSetMapping = tagSetMappings.GetMapping(ft.TagId.TagSetId.Value);
                var mappedTag = new Tag($"{tagSetMapping.TargetId}/{ft.TagId.TagId.Value}".ToTagCanonicalId(),
                    $"{tagSetMapping.Name ?? "Unknown"}/{ft.TagId.TagId.Value}".ToTagCanonicalName());
                return new ImportedDocumentMapping<Tag, string>(ft.OriginalId, mappedTag);
            })
            .ToArray();

        // Re-expose FreeText mappings alongside EnumerationText mappings so LibraryVariableSetDocumentSource's merge lookup works
        var newlyProcessedIds = enumResult.NewlyProcessed.Select(m => m.OriginalId).ToHashSet();
        // Enumeration ids that were not newly processed are resolved through
        // enumResult.GetMapping. Free-text mappings are always reported as newly processed.
        return new ImportProcessingResult<Tag, string>(
            enumerationOriginalIds.Where(id => !newlyProcessedIds.Contains(id)).Select(enumResult.GetMapping).ToArray(),
            enumResult.NewlyProcessed.Concat(freeTextMappings).ToArray());
    }

    ImportProcessingResult<TagSet, string> ImportByTagSetIds(ImportContext context,
        IReadOnlyCollection<string> tagSetIds, ImportExportBreadcrumb importBreadcrumb)
    {
        // Each tag set import runs inside its own log block and a child breadcrumb built from that
        // document.
        return context.DocumentProcessor.Process<TagSet, string>(tagSetIds, importedTagSet =>
            context.WithinLogContext<TagSet, ImportedDocumentMapping<TagSet, string>>(taskLog =>
                importBreadcrumb.WithinChildBreadcrumb(importedTagSet.Document, breadcrumb =>
                    ImportTagSet(context, importedTagSet, taskLog, breadcrumb),
                    taskLog, LoggingBlockOwnership.HasOwnBlock)));
    }

    ImportedDocumentMapping<TagSet, string> ImportTagSet(ImportContext context,
        ImportDocument<TagSet, string> importedTagSet, ITaskLog taskLog, ImportExportBreadcrumb breadcrumb)
    {
        // An existing tag set in the target is matched by exact name, taking the first match.
        var exampleDeps = context.QueryExecutor.Query<TagSet>()
            .FirstOrDefault(de => de.Name == importedTagSet.Document.Name);
        if (exampleDeps != null)
        {
            // Imported tags are merged into the matched set, and it is written back only when at
            // least one tag was added.
            var addedNewTags = ProcessTags(context, exampleDeps, importedTagSet.Document.Tags.ToArray(), taskLog);

            if (addedNewTags)
            {
                Update(exampleDeps, context.QueryExecutor);
            }

            taskLog.Info($"Matched existing '{exampleDeps.Name}' ({exampleDeps.Id})");
            return new ImportedDocumentMapping<TagSet, string>(importedTagSet.OriginalId, exampleDeps);
        }

        // With no match, the imported document itself becomes the new tag set, moved to the target
        // space under a freshly allocated id.
        var newDep = importedTagSet.Document;
        newDep.ChangeSpaceId(context.SpaceId);
        newDep.WithId(context.IdAllocator.AllocateId<TagSet, string>());

        // create a clean copy of the tags that dont have ids, so that processing can
        // match on name and create new tags
        var tmp = newDep.Tags.ToArray();
        // Emptying Tags makes ProcessTags add every imported tag through AddTag with new ids.
        // Otherwise each tag would match itself by name and keep its source id.
        newDep.ChangeTags([]);

        ProcessTags(context, newDep, tmp, taskLog);

        Insert(newDep, context.QueryExecutor);
        taskLog.Info($"Created new '{newDep.Name}' ({newDep.Id})");

        return new ImportedDocumentMapping<TagSet, string>(importedTagSet.OriginalId, newDep);
    }

    /// <summary>
    /// Returns true if at least one tag was added to targetTagSet, which mutates that set in place.
    /// </summary>
    static bool ProcessTags(ImportContext context, TagSet targetTagSet, IReadOnlyCollection<Tag> importedTags, ILog taskLog)
    {
        var anyNewTags = false;
        context.DocumentProcessor.Process<Tag, string>(() =>
            importedTags
                .Select(t =>
                {
                    var originalId = t.Id;
                    // This clears the id on the imported Tag object itself, while its old id
                    // travels on in the ImportDocument.
                    t.WithId(null);
                    return new ImportDocument<Tag, string>(t, originalId);
                })
                .ToArray(),
            importedTagDocument =>
            {
                var importedTag = importedTagDocument.Document;
                // SingleOrDefault throws if the target set already holds two tags whose names
                // differ only by case.
                var exampleSametag =
                    targetTagSet.Tags.SingleOrDefault(t => t.Name.Equals(importedTag.Name, StringComparison.OrdinalIgnoreCase));

                if (exampleSametag != null)
                {
                    taskLog.Info($"Matched existing Tag '{exampleSametag.Name}' in Tag Set '{targetTagSet.Name}'");
                    return new ImportedDocumentMapping<Tag, string>(importedTagDocument.OriginalId, exampleSametag);
                }

                var newTagId = context.IdAllocator.AllocateId<Tag, string>();
                var newTagName = importedTag.Name;
                // Tags with no color get "#333333".
                var newTag = targetTagSet.AddTag(newTagId, newTagName, importedTag.Description, importedTag.Color ?? "#333333", importedTag.SortOrder);
                // The captured flag is how the lambda reports additions back to the caller.
                anyNewTags = true;

                taskLog.Info($"Created new Tag '{importedTag.Name}' to Tag Set '{targetTagSet.Name}'");
                return new ImportedDocumentMapping<Tag, string>(importedTagDocument.OriginalId, newTag);
            });
        return anyNewTags;
    }
}
