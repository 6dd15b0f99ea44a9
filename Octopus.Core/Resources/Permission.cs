namespace Octopus.Core.Resources;

/// <summary>The permissions that the parts check.</summary>
public enum Permission
{
    ConfigureServer,
    AdministerSystem
}
