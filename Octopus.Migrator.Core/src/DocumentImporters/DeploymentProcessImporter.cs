/*
 * Imports deployment process documents into the destination. Each process is keyed by its source
 * id and owned by a project, taken from the JSON "OwnerId" or worked out from the process id.
 * Before base validation, frozen processes are skipped and step packages that the running server
 * can't handle are rejected. Convert fills in and remaps the owner, finds the space's project or
 * built-in releases feed, and then runs the legacy property renames and the per-action conversions
 * on every action of every step.
 */
#nullable enable
using System;
using System.IO;
using System.Linq;
using FluentValidation;
using Serilog;
using Octopus.Core.Migrator;


using Octopus.Core.Model;
using Octopus.Core.Model.Feeds;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Properties;

using Octopus.Core.StepPackages;
using Octopus.Core.Validation;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    using Octopus.Variables.Special;

    public class DeploymentProcessImporter : ProcessImporter<DeploymentProcess, DeploymentProcessIdentifier>
    {
        /// <summary>
        /// Used only to find step packages that are incompatible with the running server during
        /// validation.
        /// </summary>
        readonly IStepPackageRegistry stepPackageRegistry;

        public DeploymentProcessImporter(
            IValidator<DeploymentProcess> validator,
            IOctopusFileSystem fileSystem,
            ISystemLog systemLog,
            IStepPackageRegistry stepPackageRegistry
        ) : base(validator, fileSystem, systemLog)
        {
            this.stepPackageRegistry = stepPackageRegistry;
        }

        /// <summary>
        /// Error text the base importer uses when it reports an FTP package deployment step.
        /// </summary>
        protected override string FtpErrorMessage => "FTP package deployment step must be removed from Project before next deployment";

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            // The explicit "OwnerId" field wins; only when it is absent is the owner taken from
            // the deployment process id.
            var projectId = source.Json.Value<string>("OwnerId") ?? IdManipulation.OwnerFromDeploymentProcessId(source.SourceId);
            var normalised = $"${source.SourceId}";
            return new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, normalised), OwnerId = projectId };
        }

        public override string GetKeyForDestination(DeploymentProcess destination)
        {
            // Destination keys use the legacy string form of the id, so they can be matched
            // against source keys.
            return destination.Id.ToLegacyStringId();
        }

        protected override void ValidateDestinationDocument(DeploymentProcess destination, ImportedDocument source, ImportContext context)
        {
            // A frozen process returns before both the step package check and the base validation.
            if (destination.IsFrozen)
            {
                SystemLog.VerboseFormat("Skipping validation of frozen deployment process {0} during import.", destination.Id);
                return;
            }

            // Every incompatible step package is recorded as a separate error before one exception
            // stops the import of this process.
            var incompatibleSteps = StepPackageImportCompatibilityValidator.FindIncompatibleStepPackages(stepPackageRegistry, destination);
            if (incompatibleSteps.Count > 0)
            {
                foreach (var incompatibleStep in incompatibleSteps)
                {
                    context.Result.AddError($"Step package {incompatibleStep} is incompatible with target version of Octopus Server {OctopusApplication.InformationalVersion}");
                }

                throw new ControlledFailureException($"Some steps in deployment process {destination.Id} are incompatible with target version of Octopus Server {OctopusApplication.InformationalVersion}");
            }

            // Base validation runs only once the step packages are known to be compatible.
            base.ValidateDestinationDocument(destination, source, context);
        }

        protected override DeploymentProcess Convert(ImportedDocument source, ImportContext context, string? destinationId, DeploymentProcess? existing)
        {
            var process = base.Convert(source, context, destinationId, existing);

            // Older documents carry the owner in "ProjectId" rather than "OwnerId", so that field
            // is tried next.
            if (process.OwnerId == null)
                process.OwnerId = source.Json.Value<string>("ProjectId");

            if (process.OwnerId == null)
                throw new Exception($"No owner for {source.SourceId}");

            // The owner is remapped from a source-space id to its destination id; the
            // null-forgiving operator only silences the compiler and adds no check.
            process.OwnerId = context.IdentityMap.Remap(source.SourceSpaceId, process.OwnerId)!;
            // Source ids containing "-snapshot-" mark snapshot processes, and the flag is passed
            // to the 2.6 legacy conversion below.
            var snapshot = source.SourceId.Contains("-snapshot-");

            var spaceId = process.SpaceId;
            // Takes the first feed that is either an Octopus project feed or the built-in releases
            // feed in this space, or the built-in releases feed that has no space.
            var projectFeed = (OctopusProjectFeed?)context.Transaction.Query<Feed>().FirstOrDefault(x => ((x.FeedType == FeedType.OctopusProject || x.Id == Feed.BuiltInReleases.Value) && x.SpaceId == spaceId) || (x.Id == Feed.BuiltInReleases.Value && x.SpaceId == null));
            if (projectFeed == null)
            {
                // Package references can't be converted without this feed, so a missing feed
                // aborts the whole conversion.
                throw new InvalidDataException($"Expected to find the builtin feed for Space ID: {spaceId}.");
            }

            foreach (var step in process.Steps)
            {
                foreach (var action in step.Actions)
                {
                    // The NuGet-specific keys are renamed first, so every conversion call below
                    // sees the generic key names.
                    RenameProperty(action.Properties, SpecialVariables.Action.Package.NuGetPackageId, SpecialVariables.Action.Package.PackageId);
                    RenameProperty(action.Properties, SpecialVariables.Action.Package.NuGetPackageVersion, SpecialVariables.Action.Package.PackageVersion);
                    RenameProperty(action.Properties, SpecialVariables.Action.Package.NuGetFeedId, SpecialVariables.Action.Package.FeedId);

                    ConvertPackageReferences(projectFeed, action);
                    ConvertIisBindingsToJsonFormat(action);
                    ConvertLegacyActionsFrom_2_6(action, step, snapshot, context);
                    // Runs after the package and legacy conversions, so references are replaced on
                    // the properties as those steps left them.
                    ReplaceActionReferences(source.SourceSpaceId, action, context);
                    ImportScriptsFromExtractedScriptFiles(action, source, context);
                }
            }

            return process;
        }
    }
}
