namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>The version chosen for a package reference of a step.</summary>
public record SelectedPackage(string ActionName, string? PackageReferenceName, string? Version);
