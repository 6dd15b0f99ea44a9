/*
 * Turns a runbook snapshot template into a plan of package rows and git resource rows, resolving
 * each package version and git ref once, in the constructor, through the injected resolvers.
 * Package rows still without a version are exposed through UnresolvedSteps so they can be filled
 * in later. The plan then yields the selected-package and selected-git-resource lists for the run,
 * or prints itself as fixed-width text tables.
 */
using System;
using System.Linq;
using System.Text;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class GitRunbookRunPlan
    {
        readonly PackageGitRunbookRunPlanItem[] packageSteps;
        readonly GitResourceGitRunbookRunPlanItem[] gitResourceSteps;

        public GitRunbookRunPlan(ProjectResource project,
            RunbookSnapshotTemplateResource runbookSnapshotTemplate,
            IPackageVersionResolver packageVersionResolver,
            IGitResourceGitRefResolver gitResourceGitRefResolver)
        {
            Project = project;
            RunbookSnapshotTemplate = runbookSnapshotTemplate;

            // Each version comes from the package resolver by step, package ID and reference name;
            // a blank result is what UnresolvedSteps later picks up.
            packageSteps = runbookSnapshotTemplate.Packages
                .Select(p => new PackageGitRunbookRunPlanItem(
                    p.ActionName,
                    p.PackageReferenceName,
                    p.PackageId,
                    p.FeedId,
                    p.IsResolvable,
                    packageVersionResolver.ResolveVersion(p.ActionName, p.PackageId, p.PackageReferenceName)))
                .ToArray();

            // Git refs are resolved here and never again, so every override must already be
            // registered on the resolver before the plan is constructed.
            gitResourceSteps = runbookSnapshotTemplate.GitResources
                .Select(gr => new GitResourceGitRunbookRunPlanItem(
                    gr.ActionName,
                    gr.Name,
                    gr.DefaultBranch,
                    gr.GitCredentialId,
                    gr.IsResolvable,
                    gitResourceGitRefResolver.ResolveGitRef(gr.ActionName, gr.Name, gr.DefaultBranch)))
                .ToArray();
        }

        public ProjectResource Project { get; }
        public RunbookSnapshotTemplateResource RunbookSnapshotTemplate { get; }
        public System.Collections.Generic.IEnumerable<PackageGitRunbookRunPlanItem> PackageSteps => packageSteps;
        public System.Collections.Generic.IEnumerable<GitResourceGitRunbookRunPlanItem> GitResourceSteps => gitResourceSteps;
        /// <summary>
        /// Re-evaluated on each access over the same row objects, so a row drops out once its
        /// Version is no longer blank; ToArray fixes the result so a caller can set versions while
        /// iterating it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<PackageGitRunbookRunPlanItem> UnresolvedSteps => packageSteps.Where(s => string.IsNullOrWhiteSpace(s.Version)).ToArray();

        /// <summary>
        /// Reads the rows' current state, so it reflects versions filled in after construction;
        /// blank versions are passed through unchanged.
        /// </summary>
        public System.Collections.Generic.List<SelectedPackage> GetSelectedPackages()
        {
            return PackageSteps
                .Select(x => new SelectedPackage(x.ActionName, x.PackageReferenceName, x.Version))
                .ToList();
        }

        public System.Collections.Generic.List<SelectedGitResource> GetSelectedGitResources()
        {
            return GitResourceSteps
                .Select(x => new SelectedGitResource(x.ActionName, new GitReferenceResource { GitRef = x.GitRef.Value })
                { GitResourceReferenceName = x.GitResourceName })
                .ToList();
        }

        /// <summary>
        /// Writes a package table and then a git resource table, each followed by a blank line and
        /// each omitted when it has no rows; with no rows at all the result is an empty string.
        /// </summary>
        public string FormatAsTable()
        {
            var result = new StringBuilder();

            if (packageSteps.Length > 0)
            {
                var nameColumnWidth = Width("Name", packageSteps.Select(s => s.ActionName));
                var packageNameWidth = Width("Package Name", packageSteps.Select(s => s.PackageReferenceName));
                var versionColumnWidth = Width("Version", packageSteps.Select(s => s.Version));
                var sourceColumnWidth = Width("Source", packageSteps.Select(s => s.VersionSource));

                // The Package Name column appears only when at least one row has a reference name;
                // otherwise the four-column layout is used.
                if (packageSteps.Any(s => !string.IsNullOrEmpty(s.PackageReferenceName)))
                {
                    BuildTableWithNamedPackages(result, nameColumnWidth, packageNameWidth, versionColumnWidth, sourceColumnWidth);
                }
                else
                {
                    BuildTableWithUnnamedPackages(result, nameColumnWidth, versionColumnWidth, sourceColumnWidth);
                }

                result.AppendLine();
            }

            if (gitResourceSteps.Length > 0)
            {
                var nameColumnWidth = Width("Name", gitResourceSteps.Select(s => s.ActionName));
                var gitResourceNameWidth = Width("Git Resource Name", gitResourceSteps.Select(s => s.GitResourceName));
                var gitRefColumnWidth = Width("Git Ref", gitResourceSteps.Select(s => s.GitRef.Value));
                var sourceColumnWidth = Width("Source", gitResourceSteps.Select(s => s.GitRefSource));

                BuildTableForGitResources(result, nameColumnWidth, gitResourceNameWidth, gitRefColumnWidth, sourceColumnWidth);
                result.AppendLine();
            }

            return result.ToString();
        }

        void BuildTableWithUnnamedPackages(StringBuilder result, int nameColumnWidth, int versionColumnWidth, int sourceColumnWidth)
        {
            // Builds a composite format with left-aligned columns of the computed widths, e.g. a
            // name width of 8 gives {1,-8}; the "#" column is fixed at 3, which fits row numbers
            // up to 999 without widening.
            var format = "  {0,-3} {1,-" + nameColumnWidth + "} {2,-" + versionColumnWidth + "} {3,-" + sourceColumnWidth + "}";
            result
                .AppendFormat(format, "#", "Name", "Version", "Source")
                .AppendLine();

            result
                .AppendFormat(format, "---", new string('-', nameColumnWidth), new string('-', versionColumnWidth), new string('-', sourceColumnWidth)).AppendLine();

            for (var i = 0; i < packageSteps.Length; i++)
            {
                var step = packageSteps[i];
                // Row numbers are 1-based, and a null version prints as ERROR; the Version column
                // is at least 9 wide from its heading (7) plus padding (2), so ERROR (5) fits.
                result.AppendFormat(format, i + 1, step.ActionName, step.Version ?? "ERROR", step.VersionSource).AppendLine();
            }
        }

        void BuildTableWithNamedPackages(StringBuilder result, int nameColumnWidth, int packageNameWidth, int versionColumnWidth, int sourceColumnWidth)
        {
            var format = "  {0,-3} {1,-" + nameColumnWidth + "} {2,-" + packageNameWidth + "} {3,-" + versionColumnWidth + "} {4,-" + sourceColumnWidth + "}";
            result
                .AppendFormat(format, "#", "Name", "Package Name", "Version", "Source")
                .AppendLine();

            result
                .AppendFormat(format, "---", new string('-', nameColumnWidth), new string('-', packageNameWidth), new string('-', versionColumnWidth),
                    new string('-', sourceColumnWidth)).AppendLine();

            for (var i = 0; i < packageSteps.Length; i++)
            {
                var step = packageSteps[i];
                result.AppendFormat(format, i + 1, step.ActionName, step.PackageReferenceName, step.Version ?? "ERROR", step.VersionSource).AppendLine();
            }
        }

        private void BuildTableForGitResources(StringBuilder stringBuilder,
            int nameColumnWidth,
            int gitResourceNameColumnWidth,
            int gitRefColumnWidth,
            int sourceColumnWidth)
        {
            var format = "  {0,-3} {1,-" + nameColumnWidth + "} {2,-" + gitResourceNameColumnWidth + "} {3,-" + gitRefColumnWidth + "} {4,-" + sourceColumnWidth + "}";
            stringBuilder
                .AppendFormat(format, "#", "Name", "Git Resource Name", "Git Ref", "Source")
                .AppendLine();

            stringBuilder
                .AppendFormat(format, "---", new string('-', nameColumnWidth), new string('-', gitResourceNameColumnWidth), new string('-', gitRefColumnWidth),
                    new string('-', sourceColumnWidth)).AppendLine();

            for (var i = 0; i < gitResourceSteps.Length; i++)
            {
                var step = gitResourceSteps[i];
                // A blank resource name prints as <Primary>, which Width never measured; the
                // column is at least 19 wide from "Git Resource Name" (17) plus padding, so the 9
                // characters still fit.
                stringBuilder.AppendFormat(format, i + 1, step.ActionName, string.IsNullOrWhiteSpace(step.GitResourceName) ? "<Primary>" : step.GitResourceName, step.GitRef.Value, step.GitRefSource).AppendLine();
            }
        }

        static int Width(string heading, System.Collections.Generic.IEnumerable<string?> inputs, int padding = 2, int max = Int32.MaxValue)
        {
            // Takes the longest of the heading and all values, with nulls counted as 0, adds
            // padding and caps at max; e.g. heading "Name" (4) and value "Deploy web" (10) give
            // 12.
            return Math.Min(new[] { heading }.Concat(inputs).Select(x => x?.Length ?? 0).Max() + padding, max);
        }

        public override string ToString()
        {
            return FormatAsTable();
        }
    }
}
