using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.Sagas
{
    /// <summary>
    /// A long-running piece of work driven by bus messages, kept between them under its correlation id.
    /// Part 012's namespace, kept here in the core, whose model of sagas derives from it (012 is above the core).
    /// </summary>
    public abstract class Saga
    {
        protected Saga(CorrelationId correlationId)
        {
            CorrelationId = correlationId;
        }

        public CorrelationId CorrelationId { get; private set; }
    }
}
