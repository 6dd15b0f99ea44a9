/*
 * Runbook process id that also marks itself as a database id.
 */
namespace Octopus.Core.Model.Projects;

public class RunbookProcessDatabaseId(string value) : RunbookProcessIdentifier(value), Octopus.Core.Persistence.IDatabaseId;
