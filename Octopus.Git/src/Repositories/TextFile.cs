/*
 * Pairs a file name with that file's text contents.
 */
namespace Octopus.Git.Repositories;

public record TextFile(string Name, string Contents);
