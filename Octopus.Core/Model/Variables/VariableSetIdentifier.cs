using Octopus.TinyTypes;

namespace Octopus.Core.Model.Variables
{
    /// <summary>
    /// Identifies a variable set.
    /// </summary>
    public abstract class VariableSetIdentifier : CaseInsensitiveStringTinyType
    {
        protected VariableSetIdentifier(string value) : base(value)
        {
        }
    }
}
