/*
 * Accumulates the outcome of an import: a summary tree of counts keyed by replace-status
 * description, optionally narrowed by type and detail, plus error messages, explanations, duration
 * and a commit flag. Each Increment and With overload swaps in the node that SummaryNode returns,
 * inside lock(this). Combine merges two results into a new instance and leaves both inputs as they
 * are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class ImportResult : IEquatable<ImportResult>, IMigratorResult<ImportResult>
    {
        public TimeSpan Duration { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Starts as a SummaryNode built from 0 and null and is reassigned on every update rather
        /// than modified here.
        /// </summary>
        private SummaryNode<string> currentSummary = new SummaryNode<string>(0, null);
        private List<string> errors = new List<string>();
        /// <summary>
        /// A set, so an explanation added more than once is kept only once.
        /// </summary>
        private HashSet<string> explanations = new HashSet<string>();

        public IEnumerable<string> Errors => errors;
        public IEnumerable<string> Explanations => explanations;
        public bool Committed { get; set; }

        /// <summary>
        /// This overload takes the same lock as the others.
        /// </summary>
        public void Increment(ReplaceStatus status)
        {
            lock (this)
            {
                currentSummary = currentSummary.Increment(status.Description);
            }
        }

        public void Increment(ReplaceStatus status, string type)
        {
            lock (this)
            {
                currentSummary = currentSummary.Increment(status.Description, type);
            }
        }

        public void Increment(ReplaceStatus status, string type, string detail)
        {
            lock (this)
            {
                currentSummary = currentSummary.Increment(status.Description, type, detail);
            }
        }

        internal int CountOf(ReplaceStatus replaceStatus)
        {
            return currentSummary.CountOf(replaceStatus.Description);
        }

        internal int CountOf(ReplaceStatus replaceStatus, string type)
        {
            return currentSummary.CountOf(replaceStatus.Description, type);
        }

        public override string ToString()
        {
            return currentSummary.ToString();
        }

        internal string ToStringRecursive(
            int skip,
            int limit,
            int indent)
        {
            return currentSummary.ToStringRecursive(skip, limit, indent);
        }

        /// <summary>
        /// Returns this instance rather than a copy, so With calls can be chained.
        /// </summary>
        internal ImportResult With(int count, ReplaceStatus replaceStatus)
        {
            lock (this)
            {
                currentSummary = currentSummary.With(count, replaceStatus.Description);
            }

            return this;
        }

        internal ImportResult With(int count, ReplaceStatus replaceStatus, string type)
        {
            lock (this)
            {
                currentSummary = currentSummary.With(count, replaceStatus.Description, type);
            }

            return this;
        }

        /// <summary>
        /// Compares only the summary trees; errors, explanations, duration and Committed play no
        /// part.
        /// </summary>
        public bool Equals(ImportResult other)
        {
            return currentSummary.Equals(other.currentSummary);
        }

        /// <summary>
        /// Keeps at most 100 entries: the first 99 messages are stored, the 100th call stores "..."
        /// instead of its message, and every later call is dropped. For example, 150 errors leave
        /// 99 messages followed by "...".
        /// </summary>
        internal void AddError(string p)
        {
            if (errors.Count < 99)
            {
                errors.Add(p);
            }
            else if (errors.Count == 99)
            {
                errors.Add("...");
            }
        }

        internal void AddExplanation(string p)
        {
            explanations.Add(p);
        }

        public bool IsEquivalentTo(ImportResult other)
        {
            return currentSummary.IsEquivalentTo(other.currentSummary);
        }

        /// <summary>
        /// Errors are concatenated without the AddError cap, explanations are merged as a set,
        /// durations are added, and Committed is true only when both results were committed.
        /// </summary>
        public ImportResult Combine(ImportResult other)
        {
            lock (this)
            {
                return new ImportResult
                {
                    currentSummary = currentSummary.Combine(other.currentSummary),
                    errors = errors.Concat(other.errors).ToList(),
                    explanations = new HashSet<string>(explanations.Concat(other.explanations)),
                    Duration = Duration + other.Duration,
                    Committed = Committed && other.Committed
                };
            }
        }
    }
}
