namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

/// <summary>The runbook of the name given in the project of the name given.</summary>
public record GetRunbookByNameRequestV1(ProjectName ProjectName, RunbookName RunbookName) : IRequest<GetRunbookByNameRequestV1, GetRunbookByNameResponseV1>;
