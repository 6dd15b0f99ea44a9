/*
 * A controlled failure whose message prefixes the reason with a note that the exported items are
 * not supported.
 */
using Octopus.Shared;

namespace Octopus.ImportExport;

public class UnsupportedExportScenarioException : ControlledFailureException
{
    public UnsupportedExportScenarioException(string reason) : base($"The items you are exporting are not currently supported: {reason}")
    {
    }
}
