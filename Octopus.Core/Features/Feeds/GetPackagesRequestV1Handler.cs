using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Versioning.Octopus;

namespace Octopus.Core.Features.Feeds;

/// <summary>
/// The versions of a package that a feed holds, latest first. The packages the server holds itself
/// are those of its releases feed: a project, whose versions are its releases. No package files are
/// kept for the built-in feed here and outside feeds are not reached, so their packages are not found.
/// </summary>
public class GetPackagesRequestV1Handler(IReadOnlyDocumentStore<Feed, string> feeds, IReadOnlyDocumentStore<Release, ReleaseId> releases)
    : IHandleRequest<GetPackagesRequestV1, GetPackagesResponseV1>
{
    public async Task<GetPackagesResponseV1> Handle(GetPackagesRequestV1 request, CancellationToken cancellationToken)
    {
        var feed = await feeds.GetAsync(request.FeedId.Value, cancellationToken);
        if (feed.FeedType != FeedType.OctopusProject)
            return new GetPackagesResponseV1([]);

        var parser = new OctopusVersionParser();
        return new GetPackagesResponseV1(releases.Query().AsEnumerable()
            .Where(r => string.Equals(r.ProjectId.Value, request.PackageId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(r => parser.Parse(r.Version))
            .Select(r => new PackageResource { PackageId = r.ProjectId.Value, Version = r.Version })
            .ToArray());
    }
}
