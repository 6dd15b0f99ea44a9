namespace Octopus.Shared.Util;

/// <summary>
/// The file system of this machine.
/// </summary>
public class OctopusPhysicalFileSystem : IOctopusFileSystem
{
}
