namespace Octopus.Git.Repositories;

/// <summary>
/// Represents the result of listing file paths.
/// </summary>
public record ListFilePathsResult(string[] Files, bool SkippedSubmodules);
