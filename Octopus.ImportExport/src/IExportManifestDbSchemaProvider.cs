/*
 * The compiler fills callerName with the calling member's name when it is omitted.
 */
using System.Runtime.CompilerServices;

namespace Octopus.ImportExport
{
    public interface IExportManifestDbSchemaProvider
    {
        string[] GetSchemaVersions([CallerMemberName] string callerName = null);
    }
}
