/*
 * Builds a run plan for a runbook stored in Git: it checks that the project keeps runbooks in Git,
 * asks the mediator for the runbook snapshot template at the given ref, builds the plan from it,
 * and then fills in missing package versions from the packages each feed returns. Feeds for all
 * unresolved steps are fetched in one request before the per-step package lookups. Steps marked
 * not resolvable, or with no package found, are logged and left blank, while a step whose feed is
 * missing from the fetched set makes the build throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;
using Serilog;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class GitRunbookRunPlanBuilder : IGitRunbookRunPlanBuilder
    {
        readonly IPackageVersionResolver versionResolver;
        readonly IGitResourceGitRefResolver gitResourceGitRefResolver;
        readonly ILogger log;

        public GitRunbookRunPlanBuilder(IPackageVersionResolver versionResolver, IGitResourceGitRefResolver gitResourceGitRefResolver, ILogger log)
        {
            this.versionResolver = versionResolver;
            this.gitResourceGitRefResolver = gitResourceGitRefResolver;
            this.log = log;
        }

        public static string GitReferenceSuppliedForDatabaseProjectErrorMessage(string gitObjectName)
        {
            return $"Attempting to run a runbook from version control because the git {gitObjectName} was provided. The selected project is not a version controlled project or does not store runbooks in Git.";
        }

        public async Task<GitRunbookRunPlan> Build(SpaceId spaceId, IMediator mediator, ProjectResource project, RunbookResource runbook, GitUnknownRef gitReference, CancellationToken cancellationToken)
        {
            if (mediator == null) throw new ArgumentNullException(nameof(mediator));
            if (project == null) throw new ArgumentNullException(nameof(project));

            if (project.AreRunbooksStoredInGit() == false)
            {
                // The message names the ref the caller supplied.
                throw new ArgumentException(GitReferenceSuppliedForDatabaseProjectErrorMessage(gitReference.Value));
            }

            log.Debug("Finding runbook template at git {GitObjectName}...", gitReference.Value);
            // The snapshot template is generated from the runbook as it exists at gitReference.
            var runbookTemplate = (await mediator.Request(
                new GenerateRunbookSnapshotTemplateInGitRequest(spaceId, project.Id.ToProjectId(), runbook.Id.ToRunbookId(),
                    gitReference), cancellationToken)).SnapshotTemplate;

            return await Build(spaceId, mediator, project, runbookTemplate, cancellationToken);
        }

        async Task<GitRunbookRunPlan> Build(SpaceId spaceId, IMediator mediator, ProjectResource project, RunbookSnapshotTemplateResource runbookSnapshotTemplate, CancellationToken cancellationToken)
        {
            var plan = new GitRunbookRunPlan(project, runbookSnapshotTemplate, versionResolver, gitResourceGitRefResolver);
            if (plan.UnresolvedSteps.Any())
            {
                log.Debug("The package version for some steps was not specified. Going to try and resolve those automatically...");

                // One request covers every feed used by an unresolved step, including steps that
                // are skipped below as not resolvable.
                var allRelevantFeeds = await LoadFeedsForSteps(mediator, project, plan.UnresolvedSteps, cancellationToken);
                // The property is read once here, giving a fixed array, so setting a step's
                // version inside the loop does not change what is iterated.
                foreach (var step in plan.UnresolvedSteps)
                {
                    if (!step.IsResolvable)
                    {
                        log.Error("The version number for step '{Step:l}' cannot be automatically resolved because the feed or package ID is dynamic.", step.ActionName);
                        continue;
                    }

                    log.Debug("Finding latest package for step: {StepName:l}", step.ActionName);

                    // A missing feed aborts the whole build, unlike the unresolvable and
                    // no-package cases, which only log and move on.
                    if (!allRelevantFeeds.TryGetValue(step.PackageFeedId, out var feed))
                        throw new KeyNotFoundException(string.Format("Could not find a feed with ID {0}, which is used by step: " + step.ActionName,
                            step.PackageFeedId));

                    var getPackagesRequest = new GetPackagesRequestV1(spaceId, feed.Id.ToFeedId())
                    {
                        PackageId = step.PackageId
                    };
                    var packageResponse = await mediator.Request(getPackagesRequest, cancellationToken);

                    // Only the first package in the response is used; which one comes first
                    // depends on how the GetPackagesRequestV1 request is handled.
                    var package = packageResponse.Packages.FirstOrDefault();
                    if (package == null)
                    {
                        log.Information("Could not find any packages with ID '{PackageId:l}' in the feed '{FeedUri:l}'",
                            step.PackageId, feed.Name);
                        continue;
                    }

                    log.Debug("Selected '{PackageId:l}' version '{Version:l}' for '{StepName:l}'",
                        package.PackageId, package.Version, step.ActionName);
                    // After this the step has a version, so it no longer appears in
                    // UnresolvedSteps or shows ERROR in the printed table.
                    step.SetVersionFromLatest(package.Version);
                }
            }

            return plan;
        }

        static async Task<Dictionary<string, FeedResource>> LoadFeedsForSteps(IMediator mediator, ProjectResource project, IEnumerable<PackageGitRunbookRunPlanItem> steps, CancellationToken cancellationToken)
        {
            // Duplicate feed IDs are collapsed so each feed is requested once.
            var ids = steps.Select(step => step.PackageFeedId)
                .Distinct()
                .Select(id => id.ToFeedId())
                .ToArray();

            var response = await mediator.Request(new GetFeedsByIdsRequestV1(ids), cancellationToken);
            // Keyed by feed.Id, the same string that step.PackageFeedId is looked up with; a
            // response holding the same ID twice would make ToDictionary throw.
            return response.Feeds.ToDictionary(feed => feed.Id);
        }
    }
}
