namespace Octopus.Core.Model.Variables
{
    /// <summary>
    /// A variable set identified by its stored document id.
    /// </summary>
    public class VariableSetDatabaseId : VariableSetIdentifier
    {
        public VariableSetDatabaseId(string value) : base(value)
        {
        }
    }
}
