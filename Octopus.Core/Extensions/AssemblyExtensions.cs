/*
 * Gives an assembly's informational version, or else its assembly version, or else "0.0.0" when
 * neither is set.
 */
using System.Reflection;

namespace Octopus.Core.Extensions;

public static class AssemblyExtensions
{
    public static string GetInformationalVersion(this Assembly assembly)
        => assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? assembly.GetName().Version?.ToString() ?? "0.0.0";
}
