/*
 * Rewrites stored references to channels in version-controlled projects from slugs back to channel
 * Ids, and only runs when the configuration-as-code feature flag is true. UpgradeSql finds those
 * projects and reads each project's channels. It derives each channel's slug from its name with
 * SlugGenerator. For each slug, it rewrites releases, deployments, triggers, deployment history,
 * variable set scopes and deployment process action channel lists to use the Id. The slug is
 * matched both inside JSON bodies and in the pipe-delimited RelatedDocumentIds column, so the two
 * are rewritten together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Shared.Util;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// An upgrade step that only changes the SQL store; it has no export set work.
/// </summary>
public class Script0298RevertVCSChannels : UpgradeScript
{
    /// <summary>
    /// Export sets pass through unchanged.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Empty when the feature flag is off, so the loops then do nothing.
        var projectIds = GetVcsProjects(commandExecutor);
        foreach (var projectId in projectIds)
        {
            var channelNameIdDictionary = GetProjectChannels(commandExecutor, projectId);

            // The dictionary maps channel Id to channel name, so the tuple gives Id first.
            foreach (var (channelId, channelName) in channelNameIdDictionary)
            {
                // The slug must match exactly what was stored in place of the Id, so it is rebuilt
                // from the current channel name.
                var channelSlug = SlugGenerator.GenerateSlug(channelName);
                RervertChannelNameToId(commandExecutor, projectId, channelId, channelSlug);
                RevertVariables(commandExecutor, channelId, projectId, channelSlug);
                RevertDeploymentProcess(commandExecutor, projectId, channelId, channelSlug);
            }
        }
    }

    static void RevertVariables(IDbCommandExecutor commandExecutor, string channelId, string projectId, string channelSlug)
    {
        // Covers sets owned directly by the project and sets owned by any of its deployments.
        var variableSetList = commandExecutor
            .Stream("SELECT Id, [JSON], [RelatedDocumentIds] FROM VariableSet WHERE OwnerId = @ProjectId OR OwnerId IN (SELECT Id FROM Deployment WHERE ProjectId = @ProjectId)", r => new
            {
                Id = (string)r["Id"],
                Json = (string)r["JSON"],
                RelatedDocumentIds = (string)r["RelatedDocumentIds"]
            }, new Dictionary<string, object>()
            {
                { "ProjectId", projectId }
            })
            .ToList();

        foreach (var variableSet in variableSetList)
        {
            dynamic json = JsonConvert.DeserializeObject(variableSet.Json);
            // Sets without a Variables property are skipped and not written back.
            if (json.Variables != null)
            {
                foreach (var variable in json.Variables)
                {
                    if (variable.Scope == null)
                        continue;

                    // Each scope entry has a Name and a Value; only entries named Channel hold
                    // channel references.
                    foreach (var scope in variable.Scope)
                    {
                        if (scope.Name == "Channel")
                        {
                            if (scope.Value != null)
                            {
                                // ToList takes a snapshot, so replacing tokens in the array does
                                // not disturb the loop.
                                foreach (JToken value in (scope.Value as JArray).ToList())
                                {
                                    if (value.Value<string>() == channelSlug)
                                    {
                                        value.Replace(channelId);
                                    }
                                }
                            }
                        }
                    }
                }

                // Every set with Variables is written back, whether or not a value matched.
                commandExecutor.ExecuteNonQuery(
                    "UPDATE [dbo].[VariableSet] SET JSON=@JSON, RelatedDocumentIds=@RelatedDocumentIds  WHERE Id=@Id", new Dictionary<string, object>()
                    {
                        { "Id", variableSet.Id },
                        { "JSON",  json.ToString() },
                        { "RelatedDocumentIds",  variableSet.RelatedDocumentIds?.Replace($"|{channelSlug}|", $"|{channelId}|")}
                    });
            }
        }
    }

    static void RevertDeploymentProcess(IDbCommandExecutor commandExecutor, string projectId, string channelId, string channelSlug)
    {
        var deploymentProcessList = commandExecutor
            .Stream("SELECT Id, [JSON], [RelatedDocumentIds] FROM DeploymentProcess WHERE OwnerId = @ProjectId", r => new
            {
                Id = (string)r["Id"],
                Json = (string)r["JSON"],
                RelatedDocumentIds = (string)r["RelatedDocumentIds"]
            }, new Dictionary<string, object>()
            {
                { "ProjectId", projectId }
            })
            .ToList();

        foreach (var deploymentProcess in deploymentProcessList)
        {
            dynamic json = JsonConvert.DeserializeObject(deploymentProcess.Json);
            // Processes without Steps are skipped and not written back.
            if (json.Steps != null)
            {
                foreach (var step in json.Steps)
                {
                    if (step.Actions == null)
                        continue;
                    
                    foreach (var action in step.Actions)
                    {
                        // An action without a Channels list is left as it is.
                        if (action.Channels == null)
                            continue;
                        
                        foreach (JToken value in (action.Channels as JArray).ToList())
                        {
                            if (value.Value<string>() == channelSlug)
                            {
                                value.Replace(channelId);
                            }
                        }
                    }
                }

                commandExecutor.ExecuteNonQuery(
                    "UPDATE [dbo].[DeploymentProcess] SET JSON=@JSON, RelatedDocumentIds=@RelatedDocumentIds WHERE Id=@Id", new Dictionary<string, object>()
                    {
                        { "Id", deploymentProcess.Id },
                        { "JSON",  json.ToString() },
                        { "RelatedDocumentIds",  deploymentProcess.RelatedDocumentIds?.Replace($"|{channelSlug}|", $"|{channelId}|")}
                    });
            }
        }
    }

    /// <summary>
    /// Runs several statements in one batch, all matching on ProjectId and the slug, except the
    /// last two.
    /// </summary>
    static void RervertChannelNameToId(IDbCommandExecutor commandExecutor, string projectId, string channelId, string channelSlug)
    {
        // The Release JSON step clears GitCommit and GitRef on any release whose GitCommit equals
        // the project's stored InitialCommit. The final DELETE removes every GitEntityStash row
        // for channels.ocl, with no project filter.
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Release]
                    SET ChannelId = @ChannelId
                    WHERE ProjectId = @ProjectId
                    AND ChannelId = @ChannelSlug;
                    
                    UPDATE [dbo].[Deployment]
                    SET ChannelId = @ChannelId
                    WHERE ProjectId = @ProjectId
                    AND ChannelId = @ChannelSlug;
                    
					UPDATE dbo.ProjectTrigger
					SET JSON = JSON_MODIFY(JSON, '$.Action.ChannelId', @ChannelId)
					WHERE  ProjectId = @ProjectId AND JSON_VALUE(JSON, '$.Action.ChannelId') = @ChannelSlug; 

					UPDATE [dbo].DeploymentHistory 
					SET channelId = @ChannelId
					WHERE ProjectId = @ProjectId AND channelId=@ChannelSlug

		            UPDATE [dbo].Release SET JSON =  JSON_MODIFY(JSON_MODIFY(JSON, '$.VersionControlReference.GitCommit', null), '$.VersionControlReference.GitRef', null)
		            WHERE JSON_VALUE(JSON, '$.VersionControlReference.GitCommit') = (SELECT JSON_VALUE(JSON, '$.PersistenceSettings.InitialCommit')
		            FROM Project WHERE Id=@ProjectId)

			        DELETE [dbo].[GitEntityStash] WHERE OclFileName = 'channels.ocl'
                    ", new Dictionary<string, object>()
        {
            { "ChannelId", channelId },
            { "ProjectId", projectId },
            { "ChannelSlug",  channelSlug}
        });
    }

    /// <summary>
    /// Returns channel names keyed by channel Id; ToDictionary throws if an Id appears twice.
    /// </summary>
    static Dictionary<string, string> GetProjectChannels(IDbCommandExecutor commandExecutor, string projectId)
    {
        var channelNames = commandExecutor.Stream("SELECT [Id], [Name]  FROM [dbo].[Channel] WHERE [ProjectId] = @ProjectId", reader => new
        {
            Id = reader.GetString(0),
            Name = reader.GetString(1)
        }, new Dictionary<string, object> { { "ProjectId", projectId } })
            .ToDictionary(d => d.Id, d => d.Name);

        return channelNames;
    }

    static string[] GetVcsProjects(IDbCommandExecutor commandExecutor)
    {
        // ISNULL turns a missing flag into 'false'; a missing features row also compares unequal
        // to "true", giving false.
        var isConfigurationAsCodeEnabled = commandExecutor
            .ExecuteScalar<string>("SELECT ISNULL(JSON_VALUE(JSON, '$.IsConfigurationAsCodeEnabled'), 'false') FROM [dbo].[Configuration] where Id ='features'")?.ToLower() == "true";
        if (!isConfigurationAsCodeEnabled)
            return Array.Empty<string>();

        // Every project row is read and its JSON parsed; non-version-controlled projects map to
        // null and are filtered out by WhereNotNull.
        var vcsProjectIds = commandExecutor.Stream("SELECT [Id], [JSON] FROM [dbo].[Project]", reader =>
        {
            dynamic project = JsonConvert.DeserializeObject(reader.GetString(1));
            return project?.PersistenceSettings?.Type == "VersionControlled" ? reader.GetString(0) : null;
        }).WhereNotNull().ToArray();
        return vcsProjectIds;
    }

    /// <summary>
    /// Reproduces the slug form used for channels, so that stored slugs can be found again.
    /// </summary>
    public class SlugGenerator
    {
        public static string GenerateSlug(string input)
        {
            // Example: "Release Branch #2" becomes "release branch #2", then "release-branch-#2",
            // then "release-branch--2", and after collapsing "release-branch-2".
            input = ConvertToLowercaseAndDashes(input);
            if (string.IsNullOrWhiteSpace(input))
            {
                // A name with no letters or digits would otherwise give an empty slug.
                input = "blue-ring";
            }

            // The predicate reports no candidate as already taken.
            return Uniquifier.UniquifyString(input, _ => false);
        }

        private static string ConvertToLowercaseAndDashes(string value)
        {
            // A null name is treated as empty, so it ends up with the fallback slug.
            value = value ?? string.Empty;
            // Convert the whole thing to lowercase
            value = value.ToLower();
            // Replace any whitespace with dashes
            value = Regex.Replace(value, @"\s", "-");
            // Replace any odd, weird, or non character we are not prepared for with dashes
            value = new string(value.Select(x => (char.IsLetterOrDigit(x) || x == '-') ? x : '-').ToArray());
            // strip-away consecutive dashes (e.g. convert---to-to)
            value = Regex.Replace(value, "-+", "-");
            // strip-away dashes and slashes at the beginning and end (i.e. if the last char had been a space and dash, we now have a single trailing dash)
            value = value.Trim('-', '/');
            // The result holds only letters, digits and single dashes, with no dash at either end.
            return value;
        }
    }
}
