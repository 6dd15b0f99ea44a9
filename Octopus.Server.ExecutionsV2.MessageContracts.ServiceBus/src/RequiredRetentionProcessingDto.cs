/*
 * Pairs a machine id with its retention tokens. Both are set once in the constructor and have only
 * private setters.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class RequiredRetentionProcessingDto
    {
        public RequiredRetentionProcessingDto(string machineId, List<string> retentionTokens)
        {
            MachineId = machineId;
            RetentionTokens = retentionTokens;
        }

        public string MachineId { get; private set; }
        /// <summary>
        /// The list is kept by reference, not copied.
        /// </summary>
        public List<string> RetentionTokens { get; private set; }
    }
}
