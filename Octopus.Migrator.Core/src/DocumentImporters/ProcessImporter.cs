/*
 * Serves as a shared base for importers of process-like documents, with helpers that subclasses
 * call for each action during conversion. The helpers report unsupported legacy step types,
 * rewrite IIS bindings as JSON, fill in package references, remap ids in action fields and
 * comma-separated properties through the context's identity map, and load script bodies from files
 * extracted beside the source document. Further property helpers rename or drop entries in an
 * action's property dictionary, and the file system is used only to read those script files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentValidation;
using Newtonsoft.Json;
using Octopus.Core.Model;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Resources;
using Octopus.Core.UpgradeScripts;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Shared.Util;
using Octopus.TinyTypes;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public abstract class ProcessImporter<TDocument, TKey> : ConventionBasedImporter<TDocument, TKey>
        where TDocument : class, IDocument<TKey>, IProcess, IId<TKey>
    {
        readonly IOctopusFileSystem fileSystem;

        protected ProcessImporter(IValidator<TDocument> validator, IOctopusFileSystem fileSystem, ISystemLog systemLog)
            : base(systemLog, validator)
        {
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Text reported for FTP actions in non-snapshot documents; each subclass supplies it.
        /// </summary>
        protected abstract string FtpErrorMessage { get; }

        /// <summary>
        /// Azure and FTP steps in a non-snapshot document are logged, added to the result's errors
        /// and counted as Error, while snapshots record no error. Then, for any action other than a
        /// package step or the deprecated Azure step, blank PackageId and FeedId properties are
        /// removed, so a script step with FeedId "  " loses that key.
        /// </summary>
        protected void ConvertLegacyActionsFrom_2_6(DeploymentAction action, DeploymentStep step, bool isSnapshot, ImportContext context)
        {
            if (action.ActionType == SpecialVariables.Action.Azure.ActionTypeNameForDeprecatedAzureStep)
            {
                if (!isSnapshot)
                {
                    const string message = "Azure step must be removed from Project before next run";
                    SystemLog.ErrorFormat("  " + message);
                    context.Result.AddError(message);

                    context.Result.Increment(ReplaceStatus.Error, message);
                }
            }
            else if (action.ActionType == SpecialVariables.Action.Ftp.ActionTypeName && !isSnapshot)
            {
                SystemLog.ErrorFormat("  " + FtpErrorMessage);
                context.Result.AddError(FtpErrorMessage);

                context.Result.Increment(ReplaceStatus.Error, FtpErrorMessage);
            }

            if (action.ActionType != SpecialVariables.Action.Package.ActionTypeName &&
                action.ActionType != SpecialVariables.Action.Azure.ActionTypeNameForDeprecatedAzureStep)
            {
                RemovePropertyValueIfEmpty(action.Properties, SpecialVariables.Action.Package.PackageId);
                RemovePropertyValueIfEmpty(action.Properties, SpecialVariables.Action.Package.FeedId);
            }
        }

        /// <summary>
        /// Leaves the bindings untouched when the property is missing, blank or already JSON.
        /// Otherwise the legacy string is split with Script0093MigrateIisBindingsToJson's splitter
        /// and stored as a non-sensitive JSON string of the entries.
        /// </summary>
        protected void ConvertIisBindingsToJsonFormat(DeploymentAction action)
        {
            if (!action.Properties.TryGetValue(SpecialVariables.Action.Iis.WebSite.Bindings, out var propertyValue))
                return;

            var bindings = propertyValue.Value;
            if (string.IsNullOrWhiteSpace(bindings) || Script0093MigrateIisBindingsToJson.IsJsonFormat(bindings))
                return;

            SystemLog.Verbose("Converting IIS bindings into JSON format for action " + action.Name);
            var bindingEntries = Script0093MigrateIisBindingsToJson.SplitFunctionLikeInCalamari(bindings);
            action.Properties[SpecialVariables.Action.Iis.WebSite.Bindings] = new PropertyValue(JsonConvert.SerializeObject(bindingEntries), false);
        }

        /// <summary>
        /// Delegates to PolyfillPackages with the project feed; all the work happens there.
        /// </summary>
        protected void ConvertPackageReferences(OctopusProjectFeed projectFeed, DeploymentAction action)
        {
            DeploymentActionPackageBackwardsCompatibility.PolyfillPackages(projectFeed, action);
        }

        /// <summary>
        /// Remaps every id the action refers to (environments, channels, tenant tags, worker pool,
        /// ids inside property strings, package feeds and the deploy-release primary package) from
        /// source-space ids through the identity map.
        /// </summary>
        public static void ReplaceActionReferences(SpaceId spaceId, DeploymentAction action, ImportContext context)
        {
            // Need to be able to map IDs to names
            context.IdentityMap.RemapOptional(spaceId, action.Environments);
            context.IdentityMap.RemapOptional(spaceId, action.ExcludedEnvironments);
            // The return value is used as a count of unresolved channels: a value of 2 means two
            // new ids are allocated and appended below.
            var numNonExistentChannelIds = context.IdentityMap.RemapOptional(spaceId, action.Channels);
            for (var i = 0; i < numNonExistentChannelIds; i++)
            {
                // If the channel doesn't exist, add an identity for it.
                // This will cause the process to fail validation and need to be resolved.
                var key = context.IdAllocator.AllocateId<Channel, string>();
                action.Channels.Add(key.ToChannelIdOrName());
            }

            context.IdentityMap.RemapOptional(spaceId, action.TenantTags);
            action.WorkerPoolIdOrName = context.IdentityMap.RemapOptional(spaceId, action.WorkerPoolIdOrName);

            RemapReferencesInsideProperties(spaceId, action, SpecialVariables.Action.Package.FeedId, context);
            RemapReferencesInsideProperties(spaceId, action, SpecialVariables.Action.Template.Id, context);
            RemapReferencesInsideProperties(spaceId, action, SpecialVariables.Action.Manual.ResponsibleTeamIds, context);
            RemapReferencesInsideProperties(spaceId, action, SpecialVariables.Action.DeployRelease.ProjectId, context);

            foreach (var package in action.Packages)
            {
                // Feeds that are empty or hold a variable expression such as "#{FeedName}" are
                // left as written; all others go through RemapOrCurrent.
                if (!string.IsNullOrEmpty(package.FeedIdOrName?.Value) && !package.FeedIdOrName.Value.Contains("#{"))
                {
                    package.FeedIdOrName = context.IdentityMap.RemapOrCurrent(spaceId, package.FeedIdOrName);
                }
            }

            // For deploy-release actions, the primary package's PackageId is also passed through
            // the identity map.
            if (action.IsDeployReleaseAction())
            {
                var package = action.Packages.PrimaryPackage;
                package.PackageId = context.IdentityMap.RemapOrCurrent(spaceId, package.PackageId);
            }
        }

        /// <summary>
        /// Treats the property as a comma-separated list: a missing key leaves the properties
        /// untouched, a null value becomes an empty list, empty entries are dropped and parts
        /// containing "#{" are kept verbatim. For example, "Teams-1,,#{Team}" becomes the remapped
        /// Teams-1 joined to "#{Team}" by a comma, and the sensitivity flag is preserved.
        /// </summary>
        public static void RemapReferencesInsideProperties(SpaceId spaceId, DeploymentAction action, string key, ImportContext context)
        {
            if (!action.Properties.TryGetValue(key, out var propValue))
            {
                return;
            }

            var ids = (propValue.Value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
                                                       .Select(part => part.Contains("#{")
                                                                           ? part
                                                                           : context.IdentityMap.RemapOrCurrent(spaceId, part));

            action.Properties[key] = new PropertyValue(string.Join(",", ids), propValue.IsSensitive);
        }

        /// <summary>
        /// Script properties (the script body and any custom script property) whose value names a
        /// file are replaced by that file's text, read from the folder holding the extracted source
        /// JSON. Values that name no existing file, or that resolve outside that folder, stay as
        /// they are, and with no source file path nothing changes.
        /// </summary>
        public void ImportScriptsFromExtractedScriptFiles(DeploymentAction action, ImportedDocument source, ImportContext context)
        {
            if (string.IsNullOrWhiteSpace(source.SourceFilePath))
            {
                return;
            }

            //SourceFilePath == the file the step's json was extracted to.
            //So the scripts will be in its directory too.
            var folder = Path.GetDirectoryName(source.SourceFilePath)!;
            var scriptFileNames = action.Properties.Where(p => p.Key == SpecialVariables.Action.Script.ScriptBody || p.Key.StartsWith(SpecialVariables.Action.CustomScripts.Prefix))
                .Where(p => p.Value.HasValue && !string.IsNullOrWhiteSpace(p.Value.Value));

            foreach (var scriptFileName in scriptFileNames)
            {
                var fileName = scriptFileName.Value.Value;
                var script = Path.Combine(folder, fileName);
                if (IsWithinFolder(folder, script) && fileSystem.FileExists(script))
                {
                    var scriptBody = new PropertyValue(fileSystem.ReadAllText(script), false);
                    action.Properties[scriptFileName.Key] = scriptBody;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the relative path does not climb
        /// out: "..", a leading ".." segment or a rooted result such as another drive all fail, and
        /// paths that Path rejects return false. With folder "/x", "sub/a.ps1" passes and
        /// "../a.ps1" fails.
        /// </summary>
        static bool IsWithinFolder(string folder, string path)
        {
            try
            {
                var relative = Path.GetRelativePath(Path.GetFullPath(folder), Path.GetFullPath(path));
                return relative != ".."
                       && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
                       && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
                       && !Path.IsPathRooted(relative);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the old value to the new name only when the new name is absent, so an existing
        /// value under the new name wins. The old key is removed in both cases, and a missing old
        /// key does nothing.
        /// </summary>
        public static void RenameProperty(PropertiesDictionary properties, string oldPropertyName, string newPropertyName)
        {
            if (!properties.ContainsKey(oldPropertyName))
                return;

            if (!properties.ContainsKey(newPropertyName))
                properties[newPropertyName] = properties[oldPropertyName].DeepClone();

            properties.Remove(oldPropertyName);
        }

        /// <summary>
        /// Whitespace-only values count as empty and are removed.
        /// </summary>
        public static void RemovePropertyValueIfEmpty(PropertiesDictionary properties, string key)
        {
            if (properties.TryGetValue(key, out var propertyValue) && string.IsNullOrWhiteSpace(propertyValue.Value))
                RemovePropertyValue(properties, key);
        }

        public static void RemovePropertyValue(PropertiesDictionary properties, string key)
        {
            if (properties.TryGetValue(key, out _))
                properties.Remove(key);
        }
    }
}
