namespace Octopus.Core.Model.Variables;

/// <summary>What owns a variable set: a project or a library variable set.</summary>
public enum VariableSetOwnerType
{
    Project,
    Library
}
