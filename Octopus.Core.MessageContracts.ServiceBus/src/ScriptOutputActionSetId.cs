/*
 * GUID-backed id that links a batch of script output actions to its outcome event. The
 * parameterless constructor uses a new random GUID.
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class ScriptOutputActionSetId : GuidTinyType
    {
        public ScriptOutputActionSetId(Guid value) : base(value)
        {
        }

        public ScriptOutputActionSetId() : this(Guid.NewGuid())
        {
        }
    }
}
