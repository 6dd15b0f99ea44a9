using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;

namespace Octopus.Core.Model.Accounts.Spaces;

/// <summary>What kind of account it is (its credentials are kept with the kind).</summary>
public class SpaceAccountDetails
{
    public AccountType AccountType { get; init; } = new("None");
}
