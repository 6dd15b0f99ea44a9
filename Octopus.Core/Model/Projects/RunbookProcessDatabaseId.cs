namespace Octopus.Core.Model.Projects;

public class RunbookProcessDatabaseId(string value) : RunbookProcessIdentifier(value);
