/*
 * Get-only result of a variable merge: the merged variable collection, plus counts of imported
 * variables added, existing variables replaced by imports, and existing variables kept.
 */
using Octopus.Variables;

namespace Octopus.ImportExport.DocumentSources
{
    class VariableMappingResult
    {
        public VariableMappingResult(ReadOnlyVariableCollection variables, int added, int modified, int unmodified)
        {
            Variables = variables;
            Added = added;
            Modified = modified;
            Unmodified = unmodified;
        }

        public ReadOnlyVariableCollection Variables { get; }

        public int Added { get; }

        public int Modified { get; }

        public int Unmodified { get; }
    }
}
