/*
 * Finds a release by project name and version; GetProjectReleaseByVersionResponse carries the
 * answer.
 */
using Octopus.Versioning;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public record GetProjectReleaseByVersionRequest(ProjectName ProjectName, IVersion Version) : IRequest<GetProjectReleaseByVersionRequest, GetProjectReleaseByVersionResponse>;
