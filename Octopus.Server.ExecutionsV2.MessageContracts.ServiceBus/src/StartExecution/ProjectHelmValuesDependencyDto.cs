/*
 * Holds a Helm values dependency of a project as a GitDependencyName string plus file path
 * filters; the filter array may contain null entries.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class ProjectHelmValuesDependencyDto
{
    public ProjectHelmValuesDependencyDto(string gitDependencyName, string?[] filePathFilters)
    {
        GitDependencyName = gitDependencyName;
        FilePathFilters = filePathFilters;
    }

    public string GitDependencyName { get; private set; }
    public string?[] FilePathFilters { get; private set; }
}
