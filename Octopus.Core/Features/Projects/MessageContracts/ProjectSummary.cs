namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>A project in an import archive, with the names of its channels and runbooks.</summary>
public record ProjectSummary(string Name, string[] Channels, string[] Runbooks);
