/*
 * A typed string id where only the parameterless constructor, which uses
 * SequentialGuidValueGenerator.SingleString(), is public. Wrapping a given string is internal.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ResumeCurrentStepsExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public ResumeCurrentStepsExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }

        internal ResumeCurrentStepsExecutionId(string value) : base(value)
        {
        }
    }
}
