/*
 * A typed string id that other assemblies can create only through the parameterless constructor,
 * which takes its value from SequentialGuidValueGenerator.SingleString().
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class CollectOfflineDropAsArtifactExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal CollectOfflineDropAsArtifactExecutionId(string value) : base(value)
        {
        }

        public CollectOfflineDropAsArtifactExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
