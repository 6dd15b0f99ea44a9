using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Core.Model.Variables
{
    /// <summary>
    /// A stored set of variables, such as the manifest snapshot an execution runs with.
    /// </summary>
    [CompoundId("variableset")]
    public class VariableSet : IId<VariableSetIdentifier>, IMayHaveSpace
    {
        public VariableSet(VariableSetIdentifier id)
        {
            Id = id;
        }

        public VariableSetIdentifier Id { get; private set; }
        public VariableCollection Variables { get; private set; } = new();
        public int Version { get; set; }
        public SpaceId? SpaceId { get; private set; }
        public string? OwnerId { get; private set; }
        public VariableSetOwnerType OwnerType { get; protected set; }
        public bool IsFrozen { get; set; }

        /// <summary>A set's id is derived from its owner's id.</summary>
        public static string GetIdStringForOwner(string ownerId) => "variableset-" + ownerId;

        public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;

        public void ChangeOwnerId(string ownerId) => OwnerId = ownerId;

        public void ReplaceAllVariables(ReadOnlyVariableCollection variables) => Variables = new VariableCollection(variables);

        public void IncrementVersion() => Version++;

        /// <summary>A snapshot is taken again only when the variables differ from the last one's.</summary>
        public bool HasChangedSinceLastSnapshot(VariableSet lastSnapshot)
            => Newtonsoft.Json.JsonConvert.SerializeObject(Variables) != Newtonsoft.Json.JsonConvert.SerializeObject(lastSnapshot.Variables);

        /// <summary>
        /// An unscoped variable of the same name is replaced.
        /// </summary>
        public void AddOrReplaceVariable(string name, string? value, bool isSensitive = false)
        {
            Variables.AddOrReplace(new VariableDeclaration(name, value, isSensitive));
        }

        public void AddVariable(VariableDeclaration variable) => Variables.Add(variable);
        public void RemoveVariable(VariableDeclaration variable) => Variables.Remove(variable);

        public void ReplaceVariable(VariableDeclaration existing, VariableDeclaration replacement)
        {
            Variables.Remove(existing);
            Variables.Add(replacement);
        }
    }
}
