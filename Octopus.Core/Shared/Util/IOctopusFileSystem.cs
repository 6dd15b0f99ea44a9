namespace Octopus.Shared.Util;

/// <summary>
/// The server's access to the disk.
/// </summary>
public interface IOctopusFileSystem
{
}
