using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects;
namespace Octopus.Core.Model.Variables
{
    /// <summary>
    /// A variable set identified by its stored document id.
    /// </summary>
    public class VariableSetDatabaseId : VariableSetIdentifier, IDatabaseId
    {
        public VariableSetDatabaseId(string value) : base(value)
        {
        }

        /// <summary>A project's own variable set is named after the project.</summary>
        public static VariableSetDatabaseId DeriveFromProjectId(ProjectId projectId) => new("variableset-" + projectId.Value);

        public static VariableSetDatabaseId DeriveFromOwnerId(string ownerId) => new(VariableSet.GetIdStringForOwner(ownerId));
    }
}
