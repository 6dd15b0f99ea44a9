using System.Collections.Generic;
using System.Threading;

namespace Octopus.Migrator.Core.Pipeline
{
    public static class PipelineExtensions
    {
        /// <summary>
        /// Starts a pipeline that reads the sequence on its own task into a buffer of the given size.
        /// </summary>
        public static Pipeline<T> Start<T>(this IEnumerable<T> source, int bufferSize, CancellationToken cancellationToken)
            => Pipeline.Start(source, bufferSize, cancellationToken);
    }
}
