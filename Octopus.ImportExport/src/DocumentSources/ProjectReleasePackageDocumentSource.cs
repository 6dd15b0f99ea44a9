/*
 * Gathers the package versions that exported releases use from the built-in feed, and emits one
 * export document for each distinct package id and version. It first resolves the built-in feed.
 * It then reads the deployment process snapshots behind the releases to learn which enabled
 * actions take built-in packages. Finally it matches the releases' selected packages against those
 * actions.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.Indexed;
using Newtonsoft.Json.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Tenants;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources
{
    class ProjectReleasePackageDocumentSource : DocumentSourceBase<ExportPackageReference, string>
    {
        public void ProcessEntityDocumentsForExport(ExportContext context, Core.Model.Projects.Release[] releases, ITaskLog taskLog)
        {
            // Only the first built-in feed found is used; without one the export stops with a
            // controlled failure, as no package could be matched.
            var builtinFeed = context.QueryExecutor.Query<Feed>().Where(f => f.FeedType == FeedType.BuiltIn).FirstOrDefault();

            if (builtinFeed == null)
            {
                throw new ControlledFailureException("Built-in feed not found.");
            }

            // Pairs of package id and action name; the set drops repeats when different snapshots
            // hold the same action and package.
            var packageIdActions = new HashSet<(string, string)>();

            // Snapshot ids are deduplicated and then loaded 500 at a time, so 1,200 distinct ids
            // take three loads (500, 500, 200).
            foreach (var releaseBatch in releases.Select(r => r.ProjectDeploymentProcessSnapshotId).Distinct().BatchWithBlockSize(500))
            {
                // Keeps only enabled actions, and only packages whose feed value equals the
                // built-in feed id.
                var deploymentProcesses = context.LoadManyRequired<DeploymentProcess, DeploymentProcessIdentifier>(releaseBatch).SelectMany(dp => dp.AllEnabledActions.SelectMany(a => a.Packages.Where(p => p.FeedIdOrName.Value == builtinFeed.Id).Select(p => (p.PackageId, a.Name))));
                packageIdActions.AddRange(deploymentProcesses);
            }
            var packageReferences = new List<SelectedPackage>();
            // Selected packages from all releases, kept only when their action name appears in at
            // least one collected pair.
            var packageVersions = releases.SelectMany(r => r.SelectedPackages).Where(r => packageIdActions.Any(p => p.Item2 == r.ActionName)).ToList();
            
            foreach (var packageIdAction in packageIdActions)
            {
                // Each version selected for this action is paired with the collected package id,
                // so action 'Deploy' with package 'Web' and a selected version 1.2.0 yields Web
                // 1.2.0.
                var actionVersions = packageVersions.Where(p => p.ActionName == packageIdAction.Item2).ToList();
                if (actionVersions.Any())
                {
                    packageReferences.AddRange(actionVersions.Select(pr => new SelectedPackage("", packageIdAction.Item1, pr.Version)));
                }

                // A second pass also matches selected packages whose reference name equals the
                // package id; a version found by both passes collapses in the Distinct below.
                var refNameVersions = packageVersions.Where(p => p.PackageReferenceName == packageIdAction.Item1).ToList();
                if (refNameVersions.Any())
                {
                    packageReferences.AddRange(refNameVersions.Select(pr => new SelectedPackage("", packageIdAction.Item1, pr.Version)));
                }

            }
            
            // Distinct on name and version leaves one export document per package version, and the
            // callback logs each one.
            context.DocumentProcessor.Process<ExportPackageReference>(() => { return packageReferences.Select(pr => (pr.PackageReferenceName, pr.Version)).Distinct().Select(pr => new ExportDocument<ExportPackageReference>(new ExportPackageReference(pr.Item1, pr.Item2))).ToArray(); },
                packageReference =>
                {
                    taskLog.Info($"Exported package reference '{packageReference.PackageId} {packageReference.Version}'");
                }
            );
            
        }
    }
}
