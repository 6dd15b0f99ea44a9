using System;
#nullable enable
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Octopus.Migrator.Core.ImportProcess;

/// <summary>
/// A tree for counting how many times sets of things are recorded.
///
/// The root node starts at a specific count, and has keys whose values are other SummaryNodes.
///
/// A SummaryNode with no children is just a count.
///
/// A SummaryNode with children has an implicit total count that is the sum of the child node counts and its count.
///
/// For examples see the tests.
/// </summary>
public class SummaryNode<T> : IEquatable<SummaryNode<T>>
{
    /// <summary>
    /// Nodes are immutable in use. Each update returns a new node and leaves this one as it was.
    /// </summary>
    readonly Dictionary<T, SummaryNode<T>> children;
    /// <summary>
    /// The total at this node: its own count plus every increment and With that passed through it.
    /// </summary>
    readonly int accumulator;

    /// <param name="count">The count of things that only have the exact path specified to this SummaryNode.</param>
    /// <param name="children">Breakdowns of counts of things that have a path specified with more elements than those to this SummaryNode.</param>
    public SummaryNode(
        int count = 0,
        Dictionary<T, SummaryNode<T>>? children = null)
    {
        accumulator = count;
        this.children = children ?? new Dictionary<T, SummaryNode<T>>();
        PaddingWidth = 50;
    }

    public int PaddingWidth { get; set; }

    /// <summary>
    /// Increment the counter for keys.
    /// </summary>
    /// <param name="keys">The keys, order specified, identifying the exact path to the counter that should be incremented.</param>
    /// <returns>A new SummaryNode with the counter incremented.</returns>
    public SummaryNode<T> Increment(IEnumerable<T> keys)
    {
        var key = keys.FirstOrDefault();

        // An exhausted key sequence (or a null first key) ends the path. Every node along the
        // path, as well as the leaf, is incremented by one.
        if (key is null)
        {
            return new SummaryNode<T>(accumulator + 1, children);
        }

        if (!children.TryGetValue(key, out var child))
        {
            child = new SummaryNode<T>();
        }

        child = child.Increment(keys.Skip(1));

        // Builds a fresh dictionary so the original node's children are never changed.
        var newChildren = children.Where(c => !c.Key.Equals(key))
            .Concat([new KeyValuePair<T, SummaryNode<T>>(key, child)])
            .ToDictionary(k => k.Key, k => k.Value);

        return new SummaryNode<T>(accumulator + 1, newChildren);
    }

    /// <inheritdoc cref="Increment(IEnumerable{T})"/>
    public SummaryNode<T> Increment(params T[] keys)
    {
        return Increment(keys.AsEnumerable());
    }

    /// <summary>
    /// Set the value of the counter specified by the keys.
    /// </summary>
    /// <param name="keys">The keys, order specified, identifying the exact path to the counter.</param>
    /// <param name="count">The new value for the counter.</param>
    /// <remarks>This bypasses the usual updating of counts and overwrites backing counts.</remarks>
    public SummaryNode<T> With(int count, IEnumerable<T> keys)
    {
        var key = keys.FirstOrDefault();

        if (key is null)
        {
            // The leaf is replaced outright, discarding any children it had.
            return new SummaryNode<T>(count);
        }

        if (!children.TryGetValue(key, out var child))
        {
            child = new SummaryNode<T>();
        }
        else if (keys.Count() == 1)
        {
            throw new Exception($"Already have a With clause for '{key}'");
        }

        child = child.With(count, keys.Skip(1));

        var newChildren = children.Where(c => !c.Key.Equals(key))
            .Concat([new KeyValuePair<T, SummaryNode<T>>(key, child)])
            .ToDictionary(k => k.Key, k => k.Value);

        // Ancestors add the new count to their totals. Example: With(3, "a", "b") on an empty root
        // gives the root 3 and "a" 3.
        return new SummaryNode<T>(accumulator + count, newChildren);
    }

    /// <inheritdoc cref="With(int,IEnumerable{T})"/>
    public SummaryNode<T> With(int count, params T[] keys)
    {
        return With(count, keys.AsEnumerable());
    }

    /// <summary>
    /// Get the count at the specified counter.
    /// </summary>
    /// <param name="keys">The keys, order specified, identifying the exact path to the counter.</param>
    /// <remarks>If the path is incomplete, then we sum all the child counts below the path specified.</remarks>
    public int CountOf(IEnumerable<T> keys)
    {
        // An empty or null path returns this node's total, including all its descendants.
        if (keys is null || !keys.Any())
        {
            return accumulator;
        }

        if (children.TryGetValue(keys.First(), out var child))
        {
            return child.CountOf(keys.Skip(1));
        }

        return 0;
    }

    /// <inheritdoc cref="CountOf(IEnumerable{T})"/>
    public int CountOf(params T[] keys)
    {
        return CountOf(keys.AsEnumerable());
    }

    /// <inheritdoc cref="CountOf(System.Collections.Generic.IEnumerable{T})"/>
    public int CountOf(T key)
    {
        return CountOf([key]);
    }

    public override string ToString()
    {
        return ToStringRecursive(0);
    }

    public string ToStringRecursive(int skip, int limit = 100, int indent = 2)
    {
        // Recursion stops once the limit reaches 0. Each level lowers skip, and skipped levels
        // print no line of their own.
        if (limit == 0)
        {
            return "";
        }

        if (skip > 0)
        {
            return
                string.Join("",
                    children.OrderBy(c => c.Key).Select(c => c.Value.ToStringRecursive(skip - 1, limit, indent + 2)));
        }

        return
            string.Join("",
                children.OrderBy(c => c.Key)
                    .Select(c => new string(' ', indent) +
                                 c.Key.ToString().PadRight(PaddingWidth - indent, '.') +
                                 c.Value.accumulator +
                                 Environment.NewLine +
                                 c.Value.ToStringRecursive(skip - 1, limit, indent + 2)));
    }

    public bool Equals([AllowNull] SummaryNode<T> other)
    {
        if (accumulator != other.accumulator)
        {
            return false;
        }

        if (children.Count != other.children.Count)
        {
            return false;
        }

        if (children.Count == 0)
        {
            return true;
        }

        return children.OrderBy(a => a.Key)
            .Zip(other.children.OrderBy(a => a.Key),
                (a, b) =>
                    a.Key.Equals(b.Key) &&
                    a.Value.Equals(b.Value))
            .All(a => a);
    }

    /// <summary>
    /// Checks for equivalence between this and another node.
    /// </summary>
    /// <param name="other">The node to compare to.</param>
    /// <returns>True if all counts are equal, and zero counts are equal; false otherwise.</returns>
    /// <remarks>
    /// This differs from Equal because zero counts are different ways of writing the same thing,
    /// e.g. with(1, "a", "b") is equivalent to with(0, "a", "c").With(1, "a", "b").
    /// </remarks>
    internal bool IsEquivalentTo(SummaryNode<T> other)
    {
        if (accumulator != other.accumulator)
        {
            return false;
        }

        var valuedChildren = children.Where(c => c.Value.accumulator != 0).ToList();
        var otherValuedChildren = other.children.Where(c => c.Value.accumulator != 0).ToList();

        // Children with a zero count and children that are absent are treated alike. A key that
        // has a zero count on one side but a value on the other makes the nodes differ.
        if (children.Any(childA => childA.Value.accumulator == 0 &&
                                   otherValuedChildren.Exists(child => child.Key.Equals(childA.Key))) ||
            otherValuedChildren.Any(
                childA => childA.Value.accumulator == 0 &&
                          children.ToList().Exists(child => child.Key.Equals(childA.Key))))
        {
            return false;
        }

        if (valuedChildren.Count > 0 && otherValuedChildren.Count > 0)
        {
            if (valuedChildren.Count != otherValuedChildren.Count)
            {
                return false;
            }

            return valuedChildren.OrderBy(a => a.Key)
                .Zip(otherValuedChildren.OrderBy(a => a.Key),
                    (a, b) =>
                        a.Key.Equals(b.Key) &&
                        a.Value.IsEquivalentTo(b.Value))
                .All(a => a);
        }

        return true;
    }

    /// <summary>
    /// Combine the counts from other into this tree.
    /// </summary>
    /// <param name="other">The tree to combine into this one.</param>
    public SummaryNode<T> Combine(SummaryNode<T> other)
    {
        var newNode = new SummaryNode<T>(accumulator + other.accumulator);

        foreach (var child in children)
        {
            var otherChild = other.children.FirstOrDefault(c => c.Key.Equals(child.Key));
            newNode.children.Add(
                child.Key,
                otherChild.Value is not null
                    ? child.Value.Combine(otherChild.Value)
                    : child.Value.Combine(new SummaryNode<T>()));
        }

        foreach (var otherChild in other.children.Where(oc => !children.ContainsKey(oc.Key)))
        {
            newNode.children.Add(otherChild.Key, otherChild.Value.Combine(new SummaryNode<T>()));
        }

        return newNode;
    }

    /// <summary>
    /// Remove all trace of the key from this summary.
    /// </summary>
    public SummaryNode<T> RemoveKey(T key)
    {
        if (!children.TryGetValue(key, out var childNode))
        {
            return this;
        }

        var newChildren = children.Where(c => !c.Key.Equals(key))
            .ToDictionary(k => k.Key, k => k.Value);

        // The removed child's total comes off this node's total.
        return new SummaryNode<T>(accumulator - childNode.accumulator,
            newChildren);
    }

    /// <summary>
    /// Remove all trace of the parent/child key combination from this summary.
    /// </summary>
    public SummaryNode<T> RemoveNestedKey(T parentKey, T childKey)
    {
        if (!children.TryGetValue(parentKey, out var parentNode))
        {
            return this;
        }

        var newParentNode = parentNode.RemoveKey(childKey);

        if (newParentNode.Equals(parentNode))
        {
            return this;
        }

        // The count removed from the parent is subtracted from this node as well, so totals stay
        // consistent.
        var diff = parentNode.accumulator - newParentNode.accumulator;

        var newChildren = new Dictionary<T, SummaryNode<T>>(children);

        // A parent left with no count and no children is dropped entirely.
        if (newParentNode.accumulator == 0 && !newParentNode.children.Any())
        {
            newChildren.Remove(parentKey);
        }
        else
        {
            newChildren[parentKey] = newParentNode;
        }

        return new SummaryNode<T>(accumulator - diff, newChildren);
    }
}
