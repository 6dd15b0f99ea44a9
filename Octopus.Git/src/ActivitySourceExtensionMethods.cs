/*
 * Starts an activity of internal kind on the given source, named "GitOp" followed by the operation
 * name.
 */
using System.Diagnostics;

namespace Octopus.Git;

static class ActivitySourceExtensionMethods
{
    public static Activity? BeginGitOperationActivity(this ActivitySource activitySource, string name)
        => activitySource.StartActivity($"GitOp {name}", ActivityKind.Internal);
}
