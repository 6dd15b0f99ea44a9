/*
 * A controlled failure whose message asks the user to export the project again on a newer version,
 * followed by the given reason.
 */
using Octopus.Shared;

namespace Octopus.ImportExport;

public class UnsupportedBreakingChangeDuringDevelopmentException : ControlledFailureException
{
    public UnsupportedBreakingChangeDuringDevelopmentException(string reason) : base($"There have been some breaking changes in the export format during the development cycle. Please try exporting the project(s) again on a newer version: {reason}")
    {
    }
}
