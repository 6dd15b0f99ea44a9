using Octopus.Core.Persistence;

namespace Octopus.Core.Model.Projects;

/// <summary>A runbook identified by its stored document id.</summary>
public class RunbookDatabaseId(string value) : RunbookIdentifier(value), IDatabaseId;
