/*
 * A string identifier for a kind of account, wrapped in its own type.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;

public class AccountType : CaseSensitiveStringTinyType
{
    public AccountType(string value) : base(value)
    {
    }
}
