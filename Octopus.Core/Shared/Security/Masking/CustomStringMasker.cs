using System;

namespace Octopus.Shared.Security.Masking;

/// <summary>Says what a sensitive value is replaced with, in place of the fixed mask.</summary>
public class CustomStringMasker(Func<string, string> mask)
{
    public string Mask(string sensitiveValue) => mask(sensitiveValue);
}
