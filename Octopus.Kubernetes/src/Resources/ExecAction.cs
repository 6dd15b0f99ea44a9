/*
 * A command-running action whose command list is created empty on first read, so HasValues always
 * returns true.
 */
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources;

class ExecAction : IHasValue
{
    private StringList? command;

    public StringList Command
    {
        get => command ??= new StringList();
        set => command = value;
    }

    public bool HasValues()
    {
        return Command != null;
    }
}
