using System.Linq;

namespace Octopus.Core.Resources.Validation;

/// <summary>
/// A password is strong enough when it is at least eight characters long and mixes at least three
/// of: lowercase letters, uppercase letters, digits and other characters.
/// </summary>
public static class PasswordValidator
{
    public static bool IsPasswordStrongEnough(string password)
    {
        if (string.IsNullOrEmpty(password) || password.Length < 8)
            return false;

        var kinds = new[]
        {
            password.Any(char.IsLower),
            password.Any(char.IsUpper),
            password.Any(char.IsDigit),
            password.Any(c => !char.IsLetterOrDigit(c))
        };
        return kinds.Count(k => k) >= 3;
    }
}
