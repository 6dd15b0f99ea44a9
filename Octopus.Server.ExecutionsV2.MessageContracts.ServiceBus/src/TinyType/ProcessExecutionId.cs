/*
 * A typed string id whose public parameterless constructor uses
 * SequentialGuidValueGenerator.SingleString(). ToProcessExecutionId lets other assemblies wrap an
 * existing string through the internal constructor without changing it.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ProcessExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public ProcessExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }

        internal ProcessExecutionId(string value) : base(value)
        {
        }
    }
    
    public static class ProcessExecutionIdExtensionMethods
    {
        public static ProcessExecutionId ToProcessExecutionId(this string value)
        {
            return new ProcessExecutionId(value);
        }
    }
}
