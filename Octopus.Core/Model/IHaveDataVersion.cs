namespace Octopus.Core.Model;

/// <summary>A document that records the version of its data's shape.</summary>
public interface IHaveDataVersion
{
    byte[]? DataVersion { get; }
}
