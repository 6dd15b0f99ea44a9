/*
 * Declares pipeline stages that run as tasks started from a task factory, each taking a
 * cancellation token. Producers and consumers use one blocking buffer. Consumer-producers read
 * from an input buffer and write to an output buffer.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Migrator.Core.Pipeline
{
    public interface IPipelineConsumerProducer<TIn, TOut>
    {
        Task Start(TaskFactory taskFactory, BlockingCollection<TIn> inputbuffer, BlockingCollection<TOut> outputbuffer, CancellationToken cancellationToken);
    }

    public interface IPipelineConsumer<T> : IPipelineComponent
    {
        Task Start(TaskFactory taskFactory, BlockingCollection<T> buffer, CancellationToken cancellationToken);
    }

    public interface IPipelineProducer<T> : IPipelineComponent
    {
        Task Start(TaskFactory taskFactory, BlockingCollection<T> buffer, CancellationToken cancellationToken);
    }
}
