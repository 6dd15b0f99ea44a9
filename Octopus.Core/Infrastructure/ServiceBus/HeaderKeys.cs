namespace Octopus.Core.Infrastructure.ServiceBus
{
    /// <summary>The headers that the bus sets on each message.</summary>
    public static class HeaderKeys
    {
        /// <summary>The order in which the bus took the message.</summary>
        public const string SequenceNumber = "Octopus.SequenceNumber";
    }
}
