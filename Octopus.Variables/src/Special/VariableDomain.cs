/*
 * Four value kinds: text, number, boolean, list; default is Text.
 */
namespace Octopus.Variables.Special
{
    public enum VariableDomain
    {
        Text,
        Number,
        Boolean,
        List
    }
}
