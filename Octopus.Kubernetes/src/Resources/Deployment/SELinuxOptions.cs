/*
 * Holds the four SELinux labels as text, each read through GetTrimmedOrNullField.
 */
namespace Octopus.Kubernetes.Resources.Deployment;

internal class SELinuxOptions : IHasValue
{
    string level;
    string role;
    string type;
    string user;

    public string Level
    {
        get => level.GetTrimmedOrNullField();
        set => level = value;
    }

    public string Role
    {
        get => role.GetTrimmedOrNullField();
        set => role = value;
    }

    public string Type
    {
        get => type.GetTrimmedOrNullField();
        set => type = value;
    }

    public string User
    {
        get => user.GetTrimmedOrNullField();
        set => user = value;
    }

    public bool HasValues()
    {
        // Tests the getters for whitespace rather than for null, so a label that reads back blank
        // still counts as unset; SecurityContext drops the whole block when this returns false.
        return !string.IsNullOrWhiteSpace(Level) || !string.IsNullOrWhiteSpace(Role) || !string.IsNullOrWhiteSpace(Type) || !string.IsNullOrWhiteSpace(User);
    }
}
