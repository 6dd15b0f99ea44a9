using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Variables;

/// <summary>The variables of a library variable set (or a frozen snapshot of them).</summary>
public class LibraryVariables : VariableSet
{
    public LibraryVariables(VariableSetIdentifier id) : base(id)
    {
        OwnerType = VariableSetOwnerType.Library;
    }

    public LibraryVariables(SpaceId spaceId, string libraryVariableSetId) : this(VariableSetDatabaseId.DeriveFromOwnerId(libraryVariableSetId))
    {
        ChangeSpaceId(spaceId);
        ChangeOwnerId(libraryVariableSetId);
    }
}
