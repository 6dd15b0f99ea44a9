/*
 * Tallies exported items under a replace-status description, then a key and an optional sub-key,
 * in a SummaryNode tree held in one field. Each Increment, With and RemoveNestedKey call takes the
 * node the current node returns and stores it back, under a lock on this instance. Reads such as
 * ToString, CountOf and Equals go to the current node without locking. The With and
 * RemoveNestedKey overloads return this same instance, so calls can be chained.
 */
using System;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ExportProcess {
    public class ExportResult : IEquatable<ExportResult>, IMigratorResult<ExportResult> {
        /// <summary>
        /// The root node starts with a count of zero and a null value.
        /// </summary>
        SummaryNode<string> currentSummary = new SummaryNode<string>(0, null);

        public void Increment(ReplaceStatus replaceResult, string key) {
            // The field is read and then reassigned, so without the lock two concurrent increments
            // could start from the same node and one count would be lost.
            lock (this) {
                currentSummary = currentSummary.Increment(replaceResult.Description, key);
            }
        }

        public void Increment(ReplaceStatus replaceResult, string key, string subKey) {
            lock (this) {
                currentSummary = currentSummary.Increment(replaceResult.Description, key, subKey);
            }
        }

        public override string ToString() {
            return currentSummary.ToString();
        }

        internal string ToStringRecursive(int skip, int limit, int indent) {
            return currentSummary.ToStringRecursive(skip, limit, indent);
        }

        /// <summary>
        /// The status is reduced to its Description, so two statuses with the same Description
        /// share one bucket.
        /// </summary>
        internal ExportResult With(int count, ReplaceStatus replaceStatus) {
            lock (this) {
                currentSummary = currentSummary.With(count, replaceStatus.Description);
            }

            return this;
        }

        internal ExportResult With(int count, ReplaceStatus replaceStatus, string key) {
            lock (this) {
                currentSummary = currentSummary.With(count, replaceStatus.Description, key);
            }

            return this;
        }

        internal ExportResult With(int count, ReplaceStatus replaceStatus, string key, string subkey) {
            lock (this) {
                currentSummary = currentSummary.With(count, replaceStatus.Description, key, subkey);
            }

            return this;
        }

        public bool Equals(ExportResult other) {
            return currentSummary.Equals(other.currentSummary);
        }

        public bool IsEquivalentTo(ExportResult other) {
            return currentSummary.IsEquivalentTo(other.currentSummary);
        }

        /// <summary>
        /// This looks up the Description string, so it counts whatever bucket that text maps to.
        /// </summary>
        internal int CountOf(ReplaceStatus replaceStatus) {
            return currentSummary.CountOf(replaceStatus.Description);
        }

        internal int CountOf(ReplaceStatus replaceStatus, string type) {
            return currentSummary.CountOf(replaceStatus.Description, type);
        }

        /// <summary>
        /// The whole parent key is not removed, only the child entry beneath it.
        /// </summary>
        internal ExportResult RemoveNestedKey(string parentKey, string childKey) {
            lock (this) {
                currentSummary = currentSummary.RemoveNestedKey(parentKey, childKey);
            }

            return this;
        }
    }
}
