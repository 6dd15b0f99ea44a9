// Stand-in for the server's permission model (teams, roles and their scopes are not rebuilt here):
// a request may be viewed when the space it names exists.
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Security.Permissions;

public class SpaceAccessChecker(IReadOnlyDocumentStore<Space, string> spaces) : IAccessChecker<ViewLiveStatusRequest>
{
    public void AssertCanView(ViewLiveStatusRequest request)
    {
        if (spaces.GetOrNullAsync(request.SpaceId.Value, default).GetAwaiter().GetResult() == null)
            throw new DomainException($"The space '{request.SpaceId}' was not found.");
    }
}
