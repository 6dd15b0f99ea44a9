/*
 * Two-valued visibility setting; Visible is the zero, default value.
 */
namespace Octopus.Variables.Special
{
    public enum BindingBehaviour
    {
        Visible,
        Hidden
    }
}
