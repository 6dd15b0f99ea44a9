using System.Security.Cryptography;

namespace Octopus.Shared.Util;

public static class RandomStringGenerator
{
    const string Characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    /// <summary>A random string of letters and digits of the given length.</summary>
    public static string Generate(int length) => RandomNumberGenerator.GetString(Characters, length);
}
