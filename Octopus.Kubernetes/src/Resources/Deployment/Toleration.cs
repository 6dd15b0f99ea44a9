/*
 * Holds one pod toleration as four text fields, each read through GetTrimmedOrNullField; unlike
 * its neighbours, it has no HasValues. The operator field needs the @ prefix because operator is a
 * C# keyword.
 */
namespace Octopus.Kubernetes.Resources.Deployment;

internal class Toleration
{
    string key;
    string @operator;
    string val;
    string effect;

    public string Key
    {
        get => key.GetTrimmedOrNullField();
        set => key = value;
    }

    public string Operator
    {
        get => @operator.GetTrimmedOrNullField();
        set => @operator = value;
    }

    public string Value
    {
        get => val.GetTrimmedOrNullField();
        set => val = value;
    }

    public string Effect
    {
        get => effect.GetTrimmedOrNullField();
        set => effect = value;
    }
}
