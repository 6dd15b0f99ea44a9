using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Variables;

namespace Octopus.Core.Features.Variables;

/// <summary>
/// The names in the variable set of the project named by id or name, in order. The store keeps one
/// variable set a project, so a Git ref reads the same set.
/// </summary>
public class GetVariableNamesRequestHandler(IReadOnlyDocumentStore<Project, string> projects, IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSets)
    : IHandleRequest<GetVariableNamesRequest, GetVariableNamesResponse>
{
    public async Task<GetVariableNamesResponse> Handle(GetVariableNamesRequest request, CancellationToken cancellationToken)
    {
        var project = projects.Query().FirstOrDefault(p => p.SpaceId == request.SpaceId && (string.Equals(p.Id, request.Project, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Name, request.Project, StringComparison.OrdinalIgnoreCase)))
                      ?? throw new EntityNotFoundException($"No project '{request.Project}' is in {request.SpaceId}.");
        var variableSet = project.VariableSetId is null ? null : await variableSets.GetOrNullAsync(new VariableSetDatabaseId(project.VariableSetId), cancellationToken);
        return new GetVariableNamesResponse(variableSet?.Variables.Select(v => v.Name).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase).ToArray() ?? []);
    }
}
