/*
 * Contract for sources that yield ActionSpecialVariable entries as a sequence.
 */
using System.Collections.Generic;

namespace Octopus.Variables.Special
{
    public interface IContributeSpecialVariables
    {
        IEnumerable<ActionSpecialVariable> GetSpecialVariables();
    }
}
