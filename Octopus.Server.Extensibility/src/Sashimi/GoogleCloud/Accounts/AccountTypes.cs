/*
 * The account type identifier for Google Cloud accounts.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;

namespace Octopus.Server.Extensibility.Sashimi.GoogleCloud.Accounts;

public static class AccountTypes
{
    public static readonly AccountType GoogleCloudAccountType = new("GoogleCloudAccount");
}
