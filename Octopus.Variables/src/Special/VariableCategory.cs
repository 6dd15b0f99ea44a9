namespace Octopus.Variables.Special
{
    /// <summary>
    /// The group a special variable is listed under; Hidden ones are left out of the binding list.
    /// </summary>
    public enum VariableCategory
    {
        Action,
        Machine,
        Hidden
    }
}
