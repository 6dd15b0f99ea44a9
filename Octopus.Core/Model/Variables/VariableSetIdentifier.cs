/*
 * Base for variable set ids, each wrapping a string value; ToLegacyStringId returns that value
 * unchanged.
 */
using Octopus.Core.Persistence;
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Variables
{
    /// <summary>
    /// Identifies a variable set.
    /// </summary>
    public abstract class VariableSetIdentifier : CaseInsensitiveStringTinyType, IPersistenceTypedId
    {
        protected VariableSetIdentifier(string value) : base(value)
        {
        }

        public string ToLegacyStringId() => Value;
    }
}
