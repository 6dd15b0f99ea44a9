/*
 * Refers to an object by API group, kind and name, each read through GetTrimmedOrNullField.
 * HasValues is true when any of the three is non-null, which lets an owner drop an empty
 * reference.
 */
namespace Octopus.Kubernetes.Resources.Deployment;

public class TypedLocalObjectReference : IHasValue
{
    private string apiGroup;
    private string kind;
    private string name;

    public string ApiGroup
    {
        get => apiGroup.GetTrimmedOrNullField();
        set => apiGroup = value;
    }

    public string Kind
    {
        get => kind.GetTrimmedOrNullField();
        set => kind = value;
    }

    public string Name
    {
        get => name.GetTrimmedOrNullField();
        set => name = value;
    }

    public bool HasValues()
    {
        return ApiGroup != null || Kind != null || Name != null;
    }
}
