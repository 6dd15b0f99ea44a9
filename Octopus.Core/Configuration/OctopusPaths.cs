/*
 * Gives the imports, artifacts and task log folders under the home directory, recomputed on every
 * read: home H gives H/TaskLogs.
 */
using System.IO;
using Octopus.Shared.Configuration;

namespace Octopus.Core.Configuration;

public class OctopusPaths(IHomeConfiguration home) : IOctopusPaths
{
    public string ImportsDirectory => Path.Combine(home.HomeDirectory, "Imports");
    public string ArtifactsDirectory => Path.Combine(home.HomeDirectory, "Artifacts");
    public string TaskLogDirectory => Path.Combine(home.HomeDirectory, "TaskLogs");
}
