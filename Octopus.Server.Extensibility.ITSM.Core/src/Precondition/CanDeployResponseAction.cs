/*
 * Lists the three outcomes of a deploy check; each carries a lowercase Description text.
 */
using System.ComponentModel;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public enum CanDeployResponseAction
{
    [Description("run")]
    Run,
    [Description("wait")]
    Wait,
    [Description("terminate")]
    Terminate
}
