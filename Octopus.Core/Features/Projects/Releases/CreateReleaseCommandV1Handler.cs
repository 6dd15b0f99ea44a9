/*
 * Resolves the project and the channel by name, rejects an empty version, and checks whether a
 * release with that version exists. It then writes two documents in order: a frozen copy of the
 * project's deployment process, and then the release. The release records the copy's id and the
 * chosen package versions, so the copy is added first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateReleases.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.Core.Features.Projects.Releases;

/// <summary>
/// Creates a release of the named project in the named channel (or the project's default channel)
/// with the version given, in the project's space, with a frozen snapshot of the project's deployment
/// process and the package versions given for its packages; a version the project already has is
/// refused, or its release answered when the command says to ignore it.
/// </summary>
public class CreateReleaseCommandV1Handler : IHandleCommand<CreateReleaseCommandV1, CreateReleaseResponseV1>
{
    readonly IDocumentStore<Project, string> projects;
    readonly IDocumentStore<Channel, string> channels;
    readonly IDocumentStore<Release, ReleaseId> releases;
    readonly IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> processes;

    public CreateReleaseCommandV1Handler(IDocumentStore<Project, string> projects, IDocumentStore<Channel, string> channels, IDocumentStore<Release, ReleaseId> releases, IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> processes)
    {
        this.projects = projects;
        this.channels = channels;
        this.releases = releases;
        this.processes = processes;
    }

    public async Task<CreateReleaseResponseV1> Handle(CreateReleaseCommandV1 command, CancellationToken cancellationToken)
    {
        // All projects are loaded and matched in memory by space id and by name in any case.
        // SingleOrDefault throws if two projects in the space have names that are equal up to
        // case.
        var project = projects.Query().AsEnumerable()
                          .SingleOrDefault(p => p.SpaceId == command.SpaceId && string.Equals(p.Name, command.ProjectName.Value, StringComparison.OrdinalIgnoreCase))
                      ?? throw new EntityNotFoundException($"The project '{command.ProjectName}' was not found in space {command.SpaceId}.");
        var projectId = project.Id.ToProjectId();

        var projectChannels = channels.Query().Where(c => c.ProjectId == projectId).ToList();
        // With no channel name, the project's default channel is used if it has one, and otherwise
        // the release gets a null channel. A named channel must exist, or the command fails.
        var channel = command.ChannelName == null
            ? projectChannels.FirstOrDefault(c => c.IsDefault)
            : projectChannels.SingleOrDefault(c => string.Equals(c.Name, command.ChannelName.Value, StringComparison.OrdinalIgnoreCase))
              ?? throw new EntityNotFoundException($"The channel '{command.ChannelName}' was not found in project '{project.Name}'.");

        // This check comes after the lookups, so a missing project or channel is reported before
        // an empty version.
        if (string.IsNullOrWhiteSpace(command.ReleaseVersion))
            throw new DomainException("Please specify the version of the release.");

        // The version must match exactly, case included, unlike the name lookups. With
        // IgnoreIfAlreadyExists set, the existing release is answered and nothing is written.
        var existing = releases.Query().FirstOrDefault(r => r.ProjectId == projectId && r.Version == command.ReleaseVersion);
        if (existing != null)
        {
            if (command.IgnoreIfAlreadyExists)
                return new CreateReleaseResponseV1(existing.Id, existing.Version);
            throw new DomainException($"A release with version {command.ReleaseVersion} already exists for project '{project.Name}'.");
        }

        // A project with no stored process still gets a snapshot, with version 0 and no steps.
        var process = await processes.GetOrNullAsync(DeploymentProcessDatabaseId.DeriveFromProjectId(projectId), cancellationToken);
        // The steps are copied into a new list, so the frozen copy holds its own list rather than
        // the live process's list.
        var snapshot = new DeploymentProcess((await processes.AllocateId(cancellationToken)).Value, project.SpaceId, projectId)
        {
            OwnerId = project.Id,
            IsFrozen = true,
            Version = process?.Version ?? 0,
            Steps = process?.Steps.ToList() ?? []
        };
        await processes.Add(snapshot, cancellationToken);

        var release = new Release(await releases.AllocateId(cancellationToken), command.ReleaseVersion, projectId)
        {
            SpaceId = project.SpaceId,
            ReleaseNotes = command.ReleaseNotes,
            ChannelId = channel?.Id.ToChannelId(),
            ProjectDeploymentProcessSnapshotId = snapshot.Id,
            SelectedPackages = SelectPackages(snapshot, command)
        };
        await releases.Add(release, cancellationToken);

        return new CreateReleaseResponseV1(release.Id, release.Version);
    }

    /// <summary>
    /// The version of each package the process chooses at release creation: the one given in Packages
    /// ({Step or PackageId}:{Version} or {Step or PackageId}:{PackageReferenceName}:{Version}, or with
    /// '='), else PackageVersion; a package given no version is not selected.
    /// </summary>
    static List<PackageStepVersion> SelectPackages(DeploymentProcess process, CreateReleaseCommandV1 command)
    {
        // Each entry is split on ':' if it contains one, and on '=' otherwise. For example,
        // 'Deploy:1.2.0' gives [Deploy, 1.2.0] and 'Deploy:web:1.2.0' gives [Deploy, web, 1.2.0].
        var given = (command.Packages ?? []).Select(p => p.Split(p.Contains(':') ? ':' : '=')).ToArray();
        // The first part must equal the step name or package id in any case. A two-part entry
        // matches only a package with no reference name, while a longer entry compares its second
        // part to the reference name. The last matching entry wins, and its last part is taken as
        // the version.
        string? Given(string? stepOrPackageId, string? referenceName)
            => given.LastOrDefault(p => string.Equals(p[0], stepOrPackageId, StringComparison.OrdinalIgnoreCase) && (p.Length == 2 ? string.IsNullOrEmpty(referenceName) : string.Equals(p[1], referenceName, StringComparison.OrdinalIgnoreCase)))?[^1];

        // For example, a step 'Deploy' with package id 'Web' and no reference name, given
        // ['Web=2.0'], finds no entry for 'Deploy', then matches [Web, 2.0] by package id and gets
        // 2.0.
        return process.AllActions
            .SelectMany(a => a.Packages.Where(p => p.GetSelectionMode() == PackageSelectionMode.Immediate)
                .Select(p => new PackageStepVersion(a.Name, p.Name, Given(a.Name, p.Name) ?? Given(p.PackageId, p.Name) ?? command.PackageVersion)))
            .Where(p => !string.IsNullOrEmpty(p.Version))
            .ToList();
    }
}
