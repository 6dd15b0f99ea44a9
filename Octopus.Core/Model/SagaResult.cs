using NServiceBus;

namespace Octopus.Core.Model
{
    /// <summary>
    /// What a saga step decided: the commands to send, and whether the saga is finished (and is then removed).
    /// </summary>
    public class SagaResult
    {
        public SagaResult(ICommand[] sideEffects, bool isComplete)
        {
            SideEffects = sideEffects;
            IsComplete = isComplete;
        }

        public ICommand[] SideEffects { get; }
        public bool IsComplete { get; }
    }
}
