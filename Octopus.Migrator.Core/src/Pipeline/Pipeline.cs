/*
 * Builds a staged producer–consumer pipeline in which each stage runs on its own long-running task
 * and passes items to the next stage through a BlockingCollection. Start creates the first stage
 * from a producer or an enumerable. Then chains further stages, SegmentParallel splits the stream
 * into child pipelines, and Sink or enumeration drains the last buffer. Every stage keeps a
 * Previous link and shares one task factory and one cancellation source. A failing stage cancels
 * the others, and draining waits on every task in the chain so that the root exception surfaces.
 * Each shown stage completes its output in a finally block so that downstream loops end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Migrator.Core.Pipeline
{
    /// <summary>
    /// Base node of a singly linked chain of stages, walked from newest to oldest through Previous,
    /// holding what all stages share.
    /// </summary>
    public class Pipeline
    {
        protected readonly Pipeline Previous;
        protected readonly TaskFactory TaskFactory;
        protected readonly CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Task that fills this stage's buffer; it is null for segment children, and AllTasks skips
        /// it then.
        /// </summary>
        protected Task Task;

        /// <summary>
        /// Root constructor: Previous stays null, which is where AllTasks stops walking.
        /// </summary>
        protected Pipeline(TaskFactory taskFactory, CancellationTokenSource cancellationTokenSource)
        {
            TaskFactory = taskFactory;
            CancellationTokenSource = cancellationTokenSource;
            Previous = null;
        }

        /// <summary>
        /// Copies the predecessor's factory and cancellation source, so one Cancel call reaches
        /// every stage in the chain.
        /// </summary>
        protected Pipeline(Pipeline previous)
        {
            Previous = previous;
            TaskFactory = previous.TaskFactory;
            CancellationTokenSource = previous.CancellationTokenSource;
        }

        /// <summary>
        /// A linked source lets a failing stage cancel the pipeline without cancelling the caller's
        /// token, while cancelling the caller's token still stops all stages.
        /// </summary>
        public static Pipeline<T> Start<T>(IPipelineProducer<T> producer, int bufferSize, CancellationToken cancellationToken)
        {
            return new Pipeline<T>(producer, bufferSize, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken));
        }

        public static Pipeline<T> Start<T>(IEnumerable<T> enumerable, int bufferSize, CancellationToken cancellationToken)
        {
            return new Pipeline<T>(enumerable, bufferSize, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken));
        }

        /// <summary>
        /// Lazy iterator that yields the non-null stage tasks from this node back to the root. With
        /// the check after each step, a chain of 1000 nodes finishes, but a chain of 1001 nodes
        /// throws on the last step.
        /// </summary>
        protected IEnumerable<Task> AllTasks()
        {
            var builder = this;
            // Catch potential infinite loops caused by circular dependencies
            var safety = 1000;
            // Use the linked list to walk back through the entire pipeline in reverse order. We can return the tasks
            // then use them as dependencies in `Task.WaitAll()`.
            while (builder != null)
            {
                if (builder.Task != null)
                {
                    yield return builder.Task;
                }
                builder = builder.Previous;
                if (safety-- == 0)
                {
                    throw new Exception("AllTasks got stuck");
                }
            }
        }
    }

    public class Pipeline<T> : Pipeline, IEnumerable<T>
    {
        /// <summary>
        /// Output of this stage, read by the next stage or the sink; when bounded, Add blocks once
        /// bufferSize items are unread, which gives backpressure.
        /// </summary>
        private readonly BlockingCollection<T> buffer;

        /// <summary>
        /// The producer owns filling the buffer, and the task it returns becomes this stage's Task.
        /// </summary>
        internal Pipeline(IPipelineProducer<T> producer, int bufferSize, CancellationTokenSource cancellationTokenSource)
            : base(new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.LongRunning), cancellationTokenSource)
        {
            buffer = new BlockingCollection<T>(bufferSize);
            Task = producer.Start(TaskFactory, buffer, cancellationTokenSource.Token);
        }

        internal Pipeline(IEnumerable<T> enumerable, int bufferSize, CancellationTokenSource cancellationTokenSource)
            : base(new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.LongRunning), cancellationTokenSource)
        {
            var cancellationToken = CancellationTokenSource.Token;
            buffer = new BlockingCollection<T>(bufferSize);
            // Pump task that copies the enumerable into the buffer in order, blocking whenever the
            // buffer is full.
            Task = TaskFactory.StartNew(() =>
                    {
                        try
                        {
                            foreach (var item in enumerable)
                            {
                                buffer.Add(item, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // No cleanup to do
                        }
                        catch (Exception)
                        {
                            // Cancelling the shared source makes the other stages' blocking Add
                            // and Take calls throw OperationCanceledException, so they stop. The
                            // rethrow faults this task so that WaitAll reports the real error.
                            cancellationTokenSource.Cancel();
                            throw;
                        }
                        finally
                        {
                            // Completing in finally ends the downstream consuming loop on success,
                            // cancellation and failure alike.
                            buffer.CompleteAdding();
                        }
                    }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// Wraps an existing buffer; nextTask is null for segment children created by
        /// SegmentParallel.
        /// </summary>
        Pipeline(Pipeline previous, BlockingCollection<T> buffer, Task nextTask)
            : base(previous)
        {
            this.buffer = buffer;
            Task = nextTask;
        }

        public Exception Exception { get; set; }

        /// <summary>
        /// The step reads this stage's buffer and fills a new bounded output, and its returned task
        /// becomes the new stage's Task.
        /// </summary>
        public Pipeline<TOut> Then<TOut>(IPipelineConsumerProducer<T, TOut> step, int bufferSize)
        {
            var outputBuffer = new BlockingCollection<TOut>(bufferSize);
            var nextTask = step.Start(TaskFactory, buffer, outputBuffer, CancellationTokenSource.Token);
            return new Pipeline<TOut>(this, outputBuffer, nextTask);
        }

        public Pipeline<TOut> Then<TOut>(Func<T, TOut> step, int bufferSize)
        {
            var cancellationToken = CancellationTokenSource.Token;
            // The output stays unbounded: a segment's reader waits at its end for this stage to
            // finish (see PipelineSink), so a bounded buffer ahead of SegmentParallel would stall.
            var outputBuffer = new BlockingCollection<TOut>();
            // Single task, so items are transformed one at a time and keep their input order.
            var nextTask = TaskFactory.StartNew(() =>
            {
                try
                {
                    foreach (var item in buffer.GetConsumingEnumerable(cancellationToken))
                    {
                        // Returns quietly between items once cancellation is seen, instead of
                        // transforming further items.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        var converted = step(item);
                        outputBuffer.Add(converted, cancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    // No cleanup to do
                }
                catch (Exception)
                {
                    CancellationTokenSource.Cancel();
                    throw;
                }
                finally
                {
                    outputBuffer.CompleteAdding();
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
            return new Pipeline<TOut>(this, outputBuffer, nextTask);
        }

        /// <summary>
        /// Starts the sink on the last buffer, then blocks the caller until every stage and the
        /// sink have finished. A fault surfaces as an AggregateException from WaitAll.
        /// </summary>
        public void Sink(IPipelineConsumer<T> sink)
        {
            var sinkTask = sink.Start(TaskFactory, buffer, CancellationTokenSource.Token);
            // Wait for all tasks first, so we'll get the root cause exception, not the cancellation exception
            Task.WaitAll(AllTasks().ToArray());
            sinkTask.Wait();
        }

        /// <summary>
        /// Enumeration drains the buffer on the caller's thread; see PipelineSink for how the end
        /// is handled.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new PipelineSink(this, buffer, CancellationTokenSource.Token);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Partition (segment) this pipeline into distinct child pipelines
        /// with a new pipeline starting when the result of the provided method changes.
        /// </summary>
        /// <param name="segmenter">Determines if the next item starts a new segment or not.</param>
        /// <param name="outerBufferSize">The buffer size for the outer pipeline. Essentially controls how many segments ahead we can cache for processing by the consumer.</param>
        /// <param name="innerBufferSize">The buffer size the inner pipelines. Each time the segmenter changes its value, this buffer size controls how many records can be cached for that inner segment's execution.</param>
        public Pipeline<Pipeline<T>> SegmentParallel<TOut>(Func<T, TOut> segmenter, int outerBufferSize, int innerBufferSize)
            where TOut : IEquatable<TOut>
        {
            var cancellationToken = CancellationTokenSource.Token;
            var outputBuffer = new BlockingCollection<Pipeline<T>>(outerBufferSize);

            // One task reads the input in order and routes each item into the current segment's
            // buffer. It publishes a new child whenever the key differs from the previous item's
            // key. For example, keys A, A, B, A give three children: [A, A], [B] and [A]. Equal
            // keys that are not adjacent are never merged.
            var outerTask = TaskFactory.StartNew(() =>
            {
                TOut lastSegmentValue = default(TOut);
                BlockingCollection<T> lastBuffer = null;
                try
                {
                    foreach (var item in buffer.GetConsumingEnumerable(cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // Null items are dropped: they reach neither the segmenter nor any child.
                        if (item == null)
                            continue;

                        var nextSegmentValue = segmenter(item);

                        // A null lastBuffer means this is the first item, so it always opens a
                        // segment, even if its key equals default(TOut).
                        if (lastBuffer == null || !lastSegmentValue.Equals(nextSegmentValue))
                        {
                            //We don't want to signal antother segmentation after the outside loop already completed
                            lastBuffer?.CompleteAdding();

                            lastSegmentValue = nextSegmentValue;
                            lastBuffer = new BlockingCollection<T>(innerBufferSize);
                            // The child has no task and its Previous is this input stage.
                            // Enumerating a child to its end therefore waits on every upstream
                            // stage task, but not on this segmenting task.
                            var newPipeline = new Pipeline<T>(this, lastBuffer, null);
                            // The child is published before its first item. Add blocks once
                            // outerBufferSize children are unread, which stalls all splitting.
                            outputBuffer.Add(newPipeline, cancellationToken);
                        }

                        Debug.Assert(lastBuffer != null);

                        // Blocks once innerBufferSize items of the current segment are unread.
                        // Because one task feeds every segment, a reader that leaves the current
                        // child unread can keep this task waiting.
                        lastBuffer.Add(item, cancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    // No cleanup to do
                }
                catch (Exception)
                {
                    CancellationTokenSource.Cancel();
                    throw;
                }
                finally
                {
                    // Completes the final segment as well as the outer buffer, so the reader of
                    // the last child and the reader of the outer sequence both reach an end.
                    lastBuffer?.CompleteAdding();
                    outputBuffer.CompleteAdding();
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
            return new Pipeline<Pipeline<T>>(this, outputBuffer, outerTask);
        }

        /// <summary>
        /// Enumerator that, once the buffer is exhausted or cancelled, waits on all stage tasks. A
        /// failed stage then throws from MoveNext instead of yielding a silently shortened
        /// sequence.
        /// </summary>
        class PipelineSink : IEnumerator<T>
        {
            readonly Pipeline<T> pipeline;
            readonly IEnumerator<T> enumerator;

            public PipelineSink(Pipeline<T> pipeline, BlockingCollection<T> source, CancellationToken cancellationToken)
            {
                this.pipeline = pipeline;
                // Consuming enumeration removes each item as it is read, so items read here are
                // gone from the buffer.
                enumerator = source.GetConsumingEnumerable(cancellationToken).GetEnumerator();
            }

            public T Current => enumerator.Current;

            object System.Collections.IEnumerator.Current => Current;

            public void Dispose()
            {
                enumerator.Dispose();
            }

            public bool MoveNext()
            {
                try
                {
                    // Cancellation is swallowed so that the WaitAll below can throw the faulting
                    // stage's exception. If no stage faulted, the tasks complete normally and
                    // MoveNext simply returns false.
                    if (enumerator.MoveNext())
                        return true;
                }
                catch (OperationCanceledException)
                {
                    // Could do some recovery here e.g. log a message and then swallow the exception
                }
                Task.WaitAll(pipeline.AllTasks().ToArray());
                return false;
            }

            public void Reset()
            {
                enumerator.Reset();
            }
        }
    }
}
