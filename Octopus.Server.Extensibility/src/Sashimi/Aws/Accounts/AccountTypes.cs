/*
 * The account type identifiers for the two kinds of AWS account, plain and OIDC.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;

namespace Octopus.Server.Extensibility.Sashimi.Aws.Accounts;

public static class AccountTypes
{
    public static readonly AccountType AmazonWebServicesAccountType = new("AmazonWebServicesAccount");
    public static readonly AccountType AmazonWebServicesOidcAccountType = new("AmazonWebServicesOidcAccount");
}
