namespace Octopus.Core.Model.Projects;

/// <summary>The library variable set a release or runbook snapshot took, with the frozen copy of its variables.</summary>
public class LibraryVariableSetSnapshot(string libraryVariableSetId, string variableSetSnapshotId)
{
    public string LibraryVariableSetId { get; private set; } = libraryVariableSetId;
    public string VariableSetSnapshotId { get; private set; } = variableSetSnapshotId;
}
