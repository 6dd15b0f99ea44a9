/*
 * Starts an activity of internal kind on the shared Git source, named after the caller's runtime
 * type and, by default, the calling member.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Octopus.Diagnostics.OpenTelemetry;

namespace Octopus.Git.Telemetry;

public static class GitTelemetryExtensionMethods
{
    public static Activity? StartGitActivity(this object source,
        [CallerMemberName] string name = "") =>
        ActivitySources.Git.StartActivity($"{source.GetType().Name}.{name}", ActivityKind.Internal);
}
