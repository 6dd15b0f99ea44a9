namespace Octopus.Extensibility.Actions;

/// <summary>A shell that a deployment target runs scripts in.</summary>
public enum SupportedShell
{
    PowerShell,
    Bash
}
