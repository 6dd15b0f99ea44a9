namespace Octopus.Core.Model.Variables;

/// <summary>What owns the template a tenant variable gives a value to.</summary>
public enum TenantVariableSetOwnerType
{
    Project,
    LibraryVariableSet
}
