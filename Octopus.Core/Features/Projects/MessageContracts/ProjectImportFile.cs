namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>An import archive uploaded to a space, by its file name.</summary>
public record ProjectImportFile(string Name);
