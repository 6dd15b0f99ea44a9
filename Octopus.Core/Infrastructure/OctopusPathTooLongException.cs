using Octopus.Core.Model.Exceptions;

namespace Octopus.Core.Infrastructure;

/// <summary>A path that the file system refused as too long.</summary>
public class OctopusPathTooLongException() : DomainException("The path is too long for the file system. Please use a shorter file name.");
