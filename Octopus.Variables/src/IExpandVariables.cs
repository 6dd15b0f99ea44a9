using System.Collections.Generic;

namespace Octopus.Variables
{
    /// <summary>
    /// An expander is picked by variable type and referenced entity; ExpandVariable may yield
    /// several declarations per input, so callers must not assume one-to-one output.
    /// </summary>
    public interface IExpandVariables
    {
        /// <summary>
        ///  Return true indicating this expander expands this type of variable
        /// </summary>
        public bool ExpandsVariableType(VariableType variableType);

        /// <summary>
        /// Return true indicating this expander expands variables with this value referenced
        /// </summary>
        public bool CanExpand(string referencedEntityId);

        /// <summary>
        /// Specifies the variable properties (name, value, prompt, etc.) to expand recursively.
        /// </summary>
        public IReadOnlyList<(string propertyName, bool disallowVariableReferenceValues)>
            GetVariableReferencePropertiesToExpand(VariableType variableType);

        /// <summary>
        /// Expand to the referenced variable declaration. A variable can expand into multiple variable declarations. e.g.
        /// A repeated variable set that is filtered by environment might return multiple variables, once per environment.
        /// </summary>
        IEnumerable<VariableDeclaration> ExpandVariable(VariableDeclaration variableDeclaration);
    }
}
