// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): the activity
// sources that the parts start their spans on.
using System.Diagnostics;

namespace Octopus.Diagnostics.OpenTelemetry;

public static class ActivitySources
{
    public static readonly ActivitySource DataAccess = new("Octopus.DataAccess");
    public static readonly ActivitySource Git = new("Octopus.Git");
}
