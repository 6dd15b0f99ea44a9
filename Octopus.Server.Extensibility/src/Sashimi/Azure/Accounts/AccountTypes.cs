/*
 * The account type identifiers for the two kinds of Azure account: service principal and OIDC.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;

namespace Octopus.Server.Extensibility.Sashimi.Azure.Accounts;

public static class AccountTypes
{
    public static readonly AccountType AzureServicePrincipalAccountType = new("AzureServicePrincipal");
    public static readonly AccountType AzureOidcAccountType = new("AzureOidc");
}
