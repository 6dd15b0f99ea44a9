/*
 * Rewrites each Machine's pipe-delimited TenantTags so that every entry is a tag Id. Machines with
 * non-empty tags and all tag sets are loaded first. Each "set/tag" entry is looked up as a tag Id
 * in a tag set with that Id in the machine's space, and failing that, as a canonical name in a tag
 * set with that name in the same space. Entries that are malformed or not found are dropped and
 * logged. A machine row is updated only when its rebuilt value differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0369ReplaceCanonicalTagNamesWithTagIdInDeploymentTargets : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var machinesWithTenantTags = new List<MachineWithTenantTag>();
        // All matching machines are read into a list before any update is issued.
        commandExecutor.ExecuteReader( @"SELECT Id, TenantTags, SpaceId FROM [dbo].[Machine] WHERE TenantTags <> ''",
            r => machinesWithTenantTags.Add(new MachineWithTenantTag(r.GetString(0), r.GetString(1), r.GetString(2))));

        // Every tag set is loaded once into memory; each lookup then filters them by the machine's
        // space.
        List<TagSet> tagSets = LoadTagSets(commandExecutor, log);

        foreach (var machine in machinesWithTenantTags)
        {
            // Example: "|Region/East|" becomes "Region/East". No set has Id "Region", so the
            // lookup falls back to the set named "Region" and returns the Id of its tag whose
            // CanonicalName is "Region/East".
            var tagIds = machine.TenantTagField.Trim('|')
                .Split('|')
                .Select(tt => ConvertToTagIdString(tt, machine, tagSets, log))
                .Where(id => id != null)
                .ToArray();

            // When no entry resolves, the column is set to an empty string.
            var tenantTagValue = tagIds.Any() ? "|" + string.Join("|", tagIds) + "|" : "";

            // Machines whose tags are already Ids produce the same string and are not written.
            if (tenantTagValue != machine.TenantTagField)
            {
                var parameters = new Dictionary<string, object?>
                {
                    { "tenantTags", tenantTagValue },
                    { "id", machine.Id }
                };
                commandExecutor.ExecuteNonQuery("Update [dbo].[Machine] SET TenantTags = @tenantTags where Id = @id", parameters);
            }
        }
    }

    private string? ConvertToTagIdString(string input, MachineWithTenantTag machine,List<TagSet> tagSets, IUpgradeLog log)
    {
        // Empty segments, such as those from "||", are dropped without a log entry.
        if (input.IsNullOrEmpty())
            return null;
        
        var tagPath = input.Split('/');

        // Exactly one slash is required, so entries such as "East" or "a/b/c" are removed with a
        // warning.
        if (tagPath.Length != 2) 
        {
            log.LogWarning($"Machine {machine.Id} in space {machine.SpaceId} has an illegally formed TenantTag \"{input}\", it will be removed");
            return null;
        }
        
        var setNameOrId = tagPath[0];

        Tag? targetTag = FindById(setNameOrId, input, machine, tagSets);
        if (targetTag == null)
        {
            log.LogInformation($"Machine {machine.Id} in space {machine.SpaceId} has an TenantTag \"{input}\", which does not relate to a tag by Id, trying by name.");
            targetTag = FindByName(setNameOrId, input, machine, tagSets);
            if (targetTag == null)
            {
                log.LogWarning($"Machine {machine.Id} in space {machine.SpaceId} has an TenantTag \"{input}\", which does not relate to a tag by Id or name, it will be removed.");
            }
        }
        return targetTag?.Id;
    }

    private Tag? FindById(string setId, string fullTagId, MachineWithTenantTag machine, List<TagSet> tagSets)
    {
        // If more than one tag set in the space shares this Id, SingleOrDefault throws.
        var targetTagSet = tagSets.FindAll(tagSet => tagSet.Id.Equals(setId) && tagSet.SpaceId.Equals(machine.SpaceId)).SingleOrDefault();
        if (targetTagSet == null) 
            return null;
        // The tag Id is compared with the whole "set/tag" entry, not just the part after the
        // slash.
        return targetTagSet.JsonData.Tags.FirstOrDefault(tag => tag.Id.Equals(fullTagId));
    }

    private Tag? FindByName(string setName, string tagCanonicalName, MachineWithTenantTag machine, List<TagSet> tagSets)
    {
        var targetTagSet = tagSets.FindAll(tagSet => tagSet.Name.Equals(setName) && tagSet.SpaceId.Equals(machine.SpaceId)).SingleOrDefault();
        if (targetTagSet == null)
            return null;

        // The canonical name is likewise compared with the full "set/tag" text.
        return targetTagSet.JsonData.Tags.FirstOrDefault(tag => tag.CanonicalName.Equals(tagCanonicalName));
    }

    private List<TagSet> LoadTagSets(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        return commandExecutor.Stream(
            @"SELECT Id, Name, JSON, SpaceId FROM [dbo].[TagSet]",
            r =>
            {
                var tagSetId = r.GetString(0);
                var tagSetName = r.GetString(1);
                var json = r.GetString(2);
                var spaceId = r.GetString(3);
                // Only the Tags list is read from the tag set JSON.
                var jsonBlob = JsonConvert.DeserializeObject<TagSetJsonBlob>(json);
                return new TagSet(tagSetId, tagSetName, jsonBlob, spaceId);
            }).ToList();
    }
}

internal record MachineWithTenantTag(string Id, string TenantTagField, string SpaceId);

internal record TagSet(string Id, string Name, TagSetJsonBlob JsonData, string SpaceId);

internal record TagSetJsonBlob(List<Tag> Tags);
