/*
 * Converts an imported project document into a destination Project and adds the related records
 * the project depends on. Convert first lets the convention-based base produce the project. It
 * then rewrites the project's ids through the context's identity map for the source space. Next it
 * inserts a default channel and deployment settings into the context's transaction when none are
 * found, and applies release-creation and versioning migrations. The versioning step reads the
 * deployment settings back from the same transaction, so it has to run after the settings are
 * created.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.RelationalStorage;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ProjectImporter : ConventionBasedImporter<Project>
    {
        public ProjectImporter(ISystemLog systemLog)
            : base(systemLog)
        {
        }

        protected override Project Convert(
            ImportedDocument source,
            ImportContext context,
            string? destinationId,
            Project? existing)
        {
            // The base conversion yields a project that still carries source-space ids; each Remap
            // below takes the source space id and a source id and returns the matching destination
            // id.
            var destination = base.Convert(source, context, destinationId, existing);

            destination.ChangeLifecycleId(context.IdentityMap.Remap(source.SourceSpaceId, destination.LifecycleId));
            destination.ChangeProjectGroupId(context.IdentityMap.Remap(source.SourceSpaceId, destination.ProjectGroupId));
            // Ids for the project's variable set and deployment process are derived from the
            // source project id and passed through Remap; their results are not assigned here.
            context.IdentityMap.Remap(source.SourceSpaceId, VariableSet.GetIdStringForOwner(source.SourceId));
            context.IdentityMap.Remap(source.SourceSpaceId, DeploymentProcess.GetIdStringForOwner(source.SourceId.ToProjectId()));

            CreateDefaultChannelIfMissing(destination, context, destinationId);
            CreateDeploymentSettingsIfMissing(destination, source, context, destinationId);

            destination.RemapLogo(context, source.SourceSpaceId, source.SourceId);

            MigrateReleaseCreationStrategy(source, source.SourceSpaceId, context, destination);
            // This runs after CreateDeploymentSettingsIfMissing because MigrateVersioningStrategy
            // calls First() on this project's deployment settings, which throws if the transaction
            // holds none.
            MigrateVersioningStrategy(source, destination, context);
            destination.InitializeFeatureToggleClientIdentifierSigningKey();

            // The included library variable set ids are copied into a list and remapped within
            // that list. The list is then wrapped in a new ReferenceCollection and assigned back
            // to the project.
            var includedLibraryVariableSetIds = destination.IncludedLibraryVariableSetIds.ToList();
            context.IdentityMap.Remap(source.SourceSpaceId, includedLibraryVariableSetIds);
            destination.ChangeIncludedLibraryVariableSetIds(new ReferenceCollection(includedLibraryVariableSetIds));

            return destination;
        }

        /// <summary>
        /// Inserts a default channel for the project unless channels already exist. Two checks can
        /// skip it: any Channel identity with a source id in the map, for any project, or any
        /// stored Channel whose ProjectId matches the given id.
        /// </summary>
        private void CreateDefaultChannelIfMissing(Project project, ImportContext context, string? id)
        {
            // If there are any channels loaded so far, then we don't need to create the default channel - we're good.
            if (context.IdentityMap.Identities.Any(c => c.DocumentType.IsEquivalentTo(typeof(Channel)) && c.SourceId is not null))
            {
                return;
            }

            var channels = context.Transaction.Query<Channel>();

            // If we are storing the documents directly, we don't have any in-memory documents so we query the database
            var anyChannelsForTheProject = channels.Where(c => c.ProjectId == id.ToProjectId()).Count() > 0;
            if (anyChannelsForTheProject)
            {
                return;
            }

            // A fresh channel id comes from the allocator; the default channel uses the project's
            // own SpaceId and Id rather than the id argument used in the query above.
            var channelId = context.IdAllocator.AllocateId<Channel, string>();

            var channel = Channel.DefaultChannel(
                                     project.SpaceId,
                                     project.Id.ToProjectId(),
                                     channelId.ToChannelId());
            context.Transaction.Insert(channel);
        }
        
        /// <summary>
        /// Inserts deployment settings built from fields of the raw project JSON. It skips when any
        /// DeploymentSettings identity with a source id is in the map, or when settings for the
        /// project id already exist.
        /// </summary>
        void CreateDeploymentSettingsIfMissing(Project project, ImportedDocument importedDocument, ImportContext context, string? id)
        {
            if (context.IdentityMap.Identities.Any(c => c.DocumentType.IsEquivalentTo(typeof(DeploymentSettings)) && c.SourceId is not null))
            {
                return;
            }

            var deploymentSettings = context.Transaction.Query<DeploymentSettings>();
            if (deploymentSettings.Where(d => d.ProjectId == id.ToProjectId()).Count() > 0)
            {
                return;
            }

            // A Template wins: when it is present, the donor package is not read. Otherwise a
            // DonorPackage is built from DonorPackage.DeploymentActionId and PackageReferenceId,
            // either of which is null if absent. With no VersioningStrategy object, the default
            // instance is used unchanged.
            var versioningStrategyJson = importedDocument.Json["VersioningStrategy"]?.Value<JObject>();
            var versioningStrategy = new VersioningStrategy();
            if (versioningStrategyJson is not null)
            {
                var template = versioningStrategyJson["Template"]?.Value<string>();
                if (template is not null)
                {
                    versioningStrategy.Template = template;
                }
                else
                {
                    versioningStrategy.DonorPackage = new DeploymentActionPackage(
                        versioningStrategyJson["DonorPackage"]?["DeploymentActionId"]?.ToObject<DeploymentActionIdOrName>()!,
                        versioningStrategyJson["DonorPackage"]?["PackageReferenceId"]?.ToObject<PackageReferenceIdOrName>()!);
                }
            }

            // The connectivity policy is built from the document JSON and assigned to the
            // inserted settings below.
            var projectConnectivityPolicyJson = importedDocument.Json["ProjectConnectivityPolicy"]?.Value<JObject>();
            var projectConnectivityPolicy = new DeploymentConnectivityPolicy();
            // Each policy field overrides the default only when present in the JSON. For example,
            // a policy with only ExcludeUnhealthyTargets set to true sets that flag and keeps the
            // defaults for target roles, no-target deployments and skip behavior.
            if (projectConnectivityPolicyJson is not null)
            {
                var skipMachineBehavior = projectConnectivityPolicyJson["SkipMachineBehavior"]?.ToObject<SkipMachineBehavior?>();
                var targetRoles = projectConnectivityPolicyJson["TargetRoles"]?.ToObject<string[]?>();
                var allowDeploymentsToNoTargets = projectConnectivityPolicyJson["AllowDeploymentsToNoTargets"]?.Value<bool>();
                var excludeUnhealthyTargets = projectConnectivityPolicyJson["ExcludeUnhealthyTargets"]?.Value<bool>();

                if (targetRoles is not null)
                {
                    projectConnectivityPolicy.TargetRoles = new ReferenceCollection(targetRoles!);
                }
                if (excludeUnhealthyTargets is not null)
                {
                    projectConnectivityPolicy.ExcludeUnhealthyTargets = excludeUnhealthyTargets.Value;
                }
                if (allowDeploymentsToNoTargets is not null)
                {
                    projectConnectivityPolicy.AllowDeploymentsToNoTargets = allowDeploymentsToNoTargets.Value;
                }
                if (skipMachineBehavior is not null)
                {
                    projectConnectivityPolicy.SkipMachineBehavior = skipMachineBehavior.Value;
                }
            }

            var releaseNotesTemplate = importedDocument.Json["ReleaseNotesTemplate"]?.Value<string>();
            var defaultToSkipIfAlreadyInstalled = importedDocument.Json["DefaultToSkipIfAlreadyInstalled"]?.Value<bool>();
            var deploymentChangesTemplate = importedDocument.Json["DeploymentChangesTemplate"]?.Value<string>();
            // Missing values fall back in the initializer below: GuidedFailureMode to its enum
            // default and DefaultToSkipIfAlreadyInstalled to false, while both templates stay
            // null.
            var defaultGuidedFailureMode = importedDocument.Json["DefaultGuidedFailureMode"]?.ToObject<GuidedFailureMode?>();

            // The settings id is derived from the project id, so it follows from the project
            // rather than being allocated.
            var defaultDeploymentSettings = new DeploymentSettings(project.SpaceId, project.Id.ToProjectId(), Octopus.Core.Model.Projects.DeploymentSettingsDatabaseId.DeriveFromProjectId(project.Id.ToProjectId()))
            {
                DeploymentChangesTemplate = deploymentChangesTemplate,
                ReleaseNotesTemplate = releaseNotesTemplate,
                DefaultGuidedFailureMode = defaultGuidedFailureMode ?? default(GuidedFailureMode),
                DefaultToSkipIfAlreadyInstalled = defaultToSkipIfAlreadyInstalled is not null && defaultToSkipIfAlreadyInstalled.Value,
                VersioningStrategy = versioningStrategy,
                ConnectivityPolicy = projectConnectivityPolicy
            };
            context.Transaction.Insert(defaultDeploymentSettings);
        }

        /// <summary>
        /// Remaps the release creation channel id when one is set. For projects with
        /// AutoCreateRelease, it also fills the release creation package from the source JSON's
        /// ReleaseCreationPackageStepId.
        /// </summary>
        private static void MigrateReleaseCreationStrategy(ImportedDocument source,
            SpaceId sourceSpaceId,
            ImportContext context,
            Project destination)
        {
            if (!string.IsNullOrEmpty(destination.ReleaseCreationStrategy?.ChannelId))
            {
                destination.ReleaseCreationStrategy.ChannelId =
                    context.IdentityMap.Remap(sourceSpaceId, destination.ReleaseCreationStrategy.ChannelId);
            }

            if (destination.AutoCreateRelease)
            {
                if (source.Json.GetValue("ReleaseCreationStrategy") is JObject releaseCreationStrategy &&
                    releaseCreationStrategy.TryGetValue("ReleaseCreationPackageStepId", out var packageStepId))
                {
                    // An existing package action id is kept; only a missing one is filled, pairing
                    // the step id with the fixed MigratedPrimaryPackageKnownId reference.
                    if (destination.ReleaseCreationStrategy?.ReleaseCreationPackage?.DeploymentActionId is null)
                    {
                        var deploymentPackageStepId = packageStepId.ToObject<DeploymentActionIdOrName>();
                        if (deploymentPackageStepId != null)
                        {
                            destination.ReleaseCreationStrategy.ReleaseCreationPackage =
                                new DeploymentActionPackage(deploymentPackageStepId, Octopus.Core.Resources.DeploymentActionPackageBackwardsCompatibility.MigratedPrimaryPackageKnownId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads DonorPackageStepId from the source VersioningStrategy JSON and converts it to an
        /// id. When that id is not null, it replaces the DonorPackage on the project's stored
        /// deployment settings, overwriting any donor package set at creation, then updates the
        /// record.
        /// </summary>
        private static void MigrateVersioningStrategy(ImportedDocument source, Project project, ImportContext context)
        {
            if (source.Json.GetValue("VersioningStrategy") is JObject versioningStrategy
                && versioningStrategy.TryGetValue("DonorPackageStepId", out var packageStepId))
            {
                var donorId = packageStepId.ToObject<DeploymentActionIdOrName>();
                if (donorId is not null)
                {
                    var deploymentSettings = context.Transaction.Query<DeploymentSettings>();
                    // First() throws if no settings exist for this project in the transaction.
                    var defaultDeploymentSettings = deploymentSettings.Where(d => d.ProjectId == project.Id.ToProjectId()).First();
                    defaultDeploymentSettings.VersioningStrategy.DonorPackage = new Octopus.Core.Model.Projects.DeploymentActionPackage(donorId, Octopus.Core.Resources.DeploymentActionPackageBackwardsCompatibility.MigratedPrimaryPackageKnownId);
                    context.Transaction.Update(defaultDeploymentSettings);
                }
            }
        }
    }
}
