using System.IO;
using System.Linq;

namespace Octopus.Core.Extensions;

public static class DirectoryInfoExtensions
{
    /// <summary>The bytes its files take, those of its subfolders included; none when it does not exist.</summary>
    public static ulong GetSpaceUsed(this DirectoryInfo directory)
        => directory.Exists ? (ulong)directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
}
