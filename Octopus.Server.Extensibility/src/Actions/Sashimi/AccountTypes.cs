/*
 * Shared account type values, each built once from a fixed name, so every action refers to the
 * same instance.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;

namespace Octopus.Extensibility.Actions.Sashimi;

public static class AccountTypes
{
    public static readonly AccountType UsernamePasswordAccountType = new("UsernamePassword");
    public static readonly AccountType TokenAccountType = new("Token");
}
