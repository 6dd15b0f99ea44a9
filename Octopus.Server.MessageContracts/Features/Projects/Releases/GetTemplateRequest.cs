using Octopus.Versioning;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>The deployment template of a release: where it, and each tenant, can be promoted to.</summary>
public record GetTemplateRequest(ProjectName ProjectName, IVersion ReleaseVersion) : IRequest<GetTemplateRequest, GetTemplateResponse>;
