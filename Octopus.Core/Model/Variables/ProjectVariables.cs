/*
 * A VariableSet whose owner type is Project; CreateForDatabase derives its id from the project id,
 * then sets the space and owner.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Variables;

/// <summary>A project's own variable set (or a frozen snapshot of it).</summary>
public class ProjectVariables : VariableSet
{
    public ProjectVariables(VariableSetIdentifier id) : base(id)
    {
        OwnerType = VariableSetOwnerType.Project;
    }

    public static ProjectVariables CreateForDatabase(SpaceId spaceId, ProjectId projectId, string? gitRef)
    {
        // The id is variableset- plus the project id value, so Projects-1 gives
        // variableset-Projects-1.
        var variables = new ProjectVariables(VariableSetDatabaseId.DeriveFromProjectId(projectId));
        variables.ChangeSpaceId(spaceId);
        variables.ChangeOwnerId(projectId.Value);
        return variables;
    }
}
