using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Model.Users;

/// <summary>An invitation for users to join teams.</summary>
public class Invitation(InvitationId id) : IId<InvitationId>
{
    public InvitationId Id { get; private set; } = id;
}
