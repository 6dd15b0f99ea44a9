using Octopus.Data.Model;
using Octopus.Variables;

namespace Octopus.Core.Model.Variables
{
    /// <summary>
    /// A stored set of variables, such as the manifest snapshot an execution runs with.
    /// </summary>
    public class VariableSet : IId<VariableSetIdentifier>
    {
        public VariableSet(VariableSetIdentifier id)
        {
            Id = id;
        }

        public VariableSetIdentifier Id { get; }
        public VariableCollection Variables { get; } = new();
        public int Version { get; set; }

        /// <summary>
        /// An unscoped variable of the same name is replaced.
        /// </summary>
        public void AddOrReplaceVariable(string name, string? value, bool isSensitive = false)
        {
            Variables.AddOrReplace(new VariableDeclaration(name, value, isSensitive));
        }
    }
}
