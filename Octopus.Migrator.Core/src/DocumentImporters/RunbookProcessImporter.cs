/*
 * Imports runbook processes and upgrades each action's package settings along the way. Convert
 * resolves the owner and project from the model or, failing that, from the raw JSON, then remaps
 * both. It finds the space's built-in project feed and rewrites every action's legacy properties,
 * package references, bindings, references and scripts. Validation rejects processes that use step
 * packages incompatible with this server, but frozen processes are not validated.
 */
using System;
using System.IO;
using System.Linq;
using FluentValidation;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Feeds;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Properties;
using Octopus.Core.Resources;
using Octopus.Core.StepPackages;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared;
using Octopus.Shared.Util;
using Octopus.Variables.Special;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class RunbookProcessImporter : ProcessImporter<RunbookProcess, RunbookProcessIdentifier>
    {
        readonly IStepPackageRegistry stepPackageRegistry;

        public RunbookProcessImporter(
            IValidator<RunbookProcess> validator,
            IOctopusFileSystem fileSystem,
            ISystemLog systemLog,
            IStepPackageRegistry stepPackageRegistry)
            : base(validator, fileSystem, systemLog)
        {
            this.stepPackageRegistry = stepPackageRegistry;
        }

        /// <summary>
        /// Runbook-specific wording for the base class's FTP package step error.
        /// </summary>
        protected override string FtpErrorMessage => "FTP package runbook step must be removed from Project before next run";

        /// <summary>
        /// The source key is "$" plus the source id, and the owner is the raw OwnerId from the
        /// JSON, read before any remapping.
        /// </summary>
        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var ownerId = source.Json.Value<string>("OwnerId");
            var key = "$" + source.SourceId;
            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, key),
                OwnerId = ownerId
            };
        }

        public override string GetKeyForDestination(RunbookProcess destination)
        {
            return destination.Id.ToLegacyStringId();
        }

        protected override void ValidateDestinationDocument(RunbookProcess destination, ImportedDocument source,
                                                            ImportContext context)
        {
            // A frozen process skips every check, including the base validation.
            if (destination.IsFrozen)
            {
                SystemLog.VerboseFormat("Skipping validation of frozen runbook process {0} during import.",
                    destination.Id);
                return;
            }

            var incompatibleStepPackages = StepPackageImportCompatibilityValidator.FindIncompatibleStepPackages(stepPackageRegistry, destination);

            if (incompatibleStepPackages.Count > 0)
            {
                // Every incompatible package is recorded as an error before a single exception
                // aborts, so the result lists all of them.
                foreach (var package in incompatibleStepPackages)
                {
                    context.Result.AddError($"Step package {package} is incompatible with target version of Octopus Server {OctopusApplication.InformationalVersion}");
                }

                throw new ControlledFailureException($"Some steps in the runbook process {destination.Id} are incompatible with target version of Octopus Server {OctopusApplication.InformationalVersion}");
            }

            base.ValidateDestinationDocument(destination, source, context);
        }

        protected override RunbookProcess Convert(ImportedDocument source, ImportContext context,
                                                  string destinationId,
                                                  RunbookProcess existing)
        {
            var runbookProcess = base.Convert(source, context, destinationId, existing);
            // Older documents may only carry RunbookId in the JSON, so that field is used as the
            // owner when the model has none; with neither, the import fails.
            if (runbookProcess.OwnerId == null)
                runbookProcess.OwnerId = source.Json.Value<string>("RunbookId");
            if (runbookProcess.OwnerId == null)
                throw new Exception("No owner for " + source.SourceId);
            runbookProcess.OwnerId = context.IdentityMap.Remap(source.SourceSpaceId, runbookProcess.OwnerId);
            // The same fallback and remapping as for the owner: first the JSON ProjectId, then an
            // exception, then remapping into the destination space.
            if (runbookProcess.ProjectId == null)
                runbookProcess.ProjectId = source.Json.Value<string>("ProjectId").ToProjectId();
            if (runbookProcess.ProjectId == null)
                throw new Exception("No project for " + source.SourceId);
            runbookProcess.ProjectId =
                context.IdentityMap.Remap<ProjectId>(source.SourceSpaceId, runbookProcess.ProjectId);

            var spaceId = runbookProcess.SpaceId;
            // A feed matches if it is of type OctopusProject or has the built-in releases id in
            // this space, or has that id with no space at all. The first match is used.
            var builtInFeed = (OctopusProjectFeed)context.Transaction.Query<Feed>()
                                     .FirstOrDefault(f => ((f.FeedType == FeedType.OctopusProject || f.Id == "feeds-builtin-releases") &&
                                                           f.SpaceId == spaceId) ||
                                                          (f.Id == "feeds-builtin-releases" && f.SpaceId == null));
            if (builtInFeed == null)
                throw new InvalidDataException($"Expected to find the builtin feed for Space ID: {spaceId}.");

            // Handle snapshot migration pre 2.6.0. The built in feed was used for packages from 2.6.0 forward,
            // and.... our SpaceId was changed to null. We can't modify documents during domain migrations, so
            // we need to do this here.
            var isSnapshot = source.SourceId.Contains("-snapshot-");

            // Step through the action, renaming and updating versions and ids
            foreach (var step in runbookProcess.Steps)
            foreach (var action in step.Actions)
            {
                // Each legacy NuGet-named package property is moved to its generic name: package
                // id, version and feed id.
                RenameProperty(action.Properties, SpecialVariables.Action.Package.NuGetPackageId, SpecialVariables.Action.Package.PackageId);
                RenameProperty(action.Properties, SpecialVariables.Action.Package.NuGetPackageVersion, SpecialVariables.Action.Package.PackageVersion);
                RenameProperty(action.Properties, SpecialVariables.Action.Package.NuGetFeedId, SpecialVariables.Action.Package.FeedId);

                ConvertPackageReferences(builtInFeed, action);
                ConvertIisBindingsToJsonFormat(action);
                ConvertLegacyActionsFrom_2_6(action, step, isSnapshot, context);

                // References are remapped using the source space, which is where the identity map
                // keys its entries.
                ReplaceActionReferences(source.SourceSpaceId, action, context);
                ImportScriptsFromExtractedScriptFiles(action, source, context);
            }

            return runbookProcess;
        }
    }
}
