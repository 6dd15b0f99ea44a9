/*
 * Compares two processes by serializing their step lists to JSON and comparing the strings.
 */
using Newtonsoft.Json;

namespace Octopus.Core.Model.Projects;

static class ProcessComparison
{
    public static bool SameSteps(IProcess a, IProcess b) => JsonConvert.SerializeObject(a.Steps) == JsonConvert.SerializeObject(b.Steps);
}
