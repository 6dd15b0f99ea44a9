using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Core.Features.Machines;

/// <summary>The deployment targets whose names (any case) are among those given, within the message's space; names none has are left out.</summary>
public class GetMachinesByNamesRequestHandler(IReadOnlyDocumentStore<DeploymentTarget, string> machines) : IHandleRequest<GetMachinesByNamesRequest, GetMachinesByNamesResponse>
{
    public Task<GetMachinesByNamesResponse> Handle(GetMachinesByNamesRequest request, CancellationToken cancellationToken)
        => Task.FromResult(new GetMachinesByNamesResponse(machines.InMessageSpace().Query().AsEnumerable()
            .Where(m => request.Names.Contains(m.Name, StringComparer.OrdinalIgnoreCase))
            .Select(m => new MachineResource { Id = m.Id, Name = m.Name })
            .ToArray()));
}
