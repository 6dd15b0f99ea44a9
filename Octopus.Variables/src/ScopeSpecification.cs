using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Octopus.Data.Model.Cloning;
using Newtonsoft.Json;
#nullable enable
namespace Octopus.Variables
{
    [DebuggerDisplay("{ToString()}")]
    public class ScopeSpecification :
        // A ScopeSpecification represents a tree of ScopeFields and their 
        //   associated ScopeValues. These are values that a scenario must 
        //   satisfy for the variable to contribute to the scope.
        IReadOnlyDictionary<ScopeField, ScopeValue>,
        IEquatable<ScopeSpecification>,
        IDeepCloneable<ScopeSpecification>
    {
        readonly Dictionary<ScopeField, ScopeValue> items;

        // A caching mechanism to ensure that rank is only calculated once.
        // We know that ScopeSpecification is immutable and we expect that
        // Rank is called multiple times.
        long rank = -1;

        public ScopeSpecification()
        {
            this.items = new Dictionary<ScopeField, ScopeValue>();
        }

        public ScopeSpecification(ScopeField field, ScopeValue value) : this()
        {
            // Empty or null values are dropped so a field with no values never counts as scoped.
            if (value?.Count > 0)
            {
                items.Add(field, value);
            }
        }

        [JsonConstructor]
        public ScopeSpecification(Dictionary<ScopeField, ScopeValue> from) : this()
        {
            foreach (var item in from)
            {
                if (item.Value?.Count > 0)
                {
                    items.Add(item.Key, item.Value);
                }
            }
        }

        public int Count => items.Count;

        public IEnumerable<ScopeField> Keys => items.Keys;

        public IEnumerable<ScopeValue> Values => items.Values;

        public ScopeValue this[ScopeField key] => items[key];

        /// <summary>
        /// Provides a heuristic ranking for scope specifications. This method can be
        /// used to sort multiple specifications. The higher the number, the more
        /// confident we are that the specification is the most suitable when combining
        /// rules against a scenario.
        /// </summary>
        /// <returns>A rank by which to sort the variable scopes in a collection</returns>
        public long Rank()
        {
            // Each field adds a fixed weight, so a scope on Machine alone (10,000,000) outranks
            // one on TargetRole, Role, Environment and Project together (1,101,001).
            if (rank == -1)
            {
                // Scope is set with a left to right increase in scale.
                // that is the left most value is considered of the highest rank
                // Although we're tempted to try and use a formula for this,
                // left to right processing is not a numerical system, so
                // we instead just list out the fields and their value and hope
                // we got it right!

                long total = 0;
                total += Score(ScopeField.Private, 100_000_000_000_000);
                total += Score(ScopeField.ProjectTemplate, 10_000_000_000_000);
                total += Score(ScopeField.TemplatedProject, 1_000_000_000_000);
                total += Score(ScopeField.User, 100_000_000_000);
                // The trailing 1 lifts ParentDeployment just above Trigger; likewise Tenant's
                // 10,001 sits above TenantTag's 10,000.
                total += Score(ScopeField.ParentDeployment, 10_000_000_001);
                total += Score(ScopeField.Trigger, 10_000_000_000);
                total += Score(ScopeField.Action, 1_000_000_000);
                total += Score(ScopeField.ProcessTemplateStep, 100_000_000);
                total += Score(ScopeField.Machine, 10_000_000);
                total += Score(ScopeField.TargetRole, 1_000_000);
                total += Score(ScopeField.Role, 100_000);
                total += Score(ScopeField.Tenant, 10_001);
                total += Score(ScopeField.TenantTag, 10_000);
                total += Score(ScopeField.Environment, 1_000);
                total += Score(ScopeField.Channel, 100);
                total += Score(ScopeField.ProcessOwner, 10);
                total += Score(ScopeField.Project, 1);
                rank = total;
            }

            return rank;
        }

        long Score(ScopeField field, long value)
        {
            if (!IsScopedTo(field))
            {
                return 0;
            }
            
            return value;
        }

        public bool IsScopedTo(ScopeField field)
        {
            return items.TryGetValue(field, out var value) && value.Count > 0;
        }

        public bool IsUser()
        {
            // Counts as a user scope only if some value is "true", compared without regard to
            // case.
            return items.TryGetValue(ScopeField.User, out var value) &&
                   value.Any(v => "true".Equals(v, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the same instance, because the specification is not altered after construction.
        /// </summary>
        public ScopeSpecification DeepClone() => this;

        public bool Equals(ScopeSpecification? other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Count and keys must match exactly; values are compared with ScopeValue.Equals.
            if (items.Count != other.Count) return false;

            foreach (var kvp in items)
            {
                if (!other.items.TryGetValue(kvp.Key, out var otherValue)) return false;
                if (!kvp.Value.Equals(otherValue)) return false;
            }

            return true;
        }

        public override bool Equals(object? obj) => Equals(obj as ScopeSpecification);

        /// <summary>
        /// Hashing follows dictionary enumeration order.
        /// </summary>
        public override int GetHashCode()
        {
            var hc = new HashCode();
            foreach (var kvp in items)
            {
                hc.Add(kvp.Key);
                hc.Add(kvp.Value.GetHashCode());
            }

            return hc.ToHashCode();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<ScopeField, ScopeValue>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// Example: "Environment = (a || b) &amp;&amp; Role = (web)".
        /// </summary>
        public override string ToString()
        {
            // Turn the scope format into a readable string
            var parts = from p in this
                        let s =  $"{p.Key} = ({string.Join(" || ", p.Value)})"
                        select s;

            return String.Join(" && ", parts);
        }

        public ScopeSpecificationBuilder Builder()
        {
            return new ScopeSpecificationBuilder(this);
        }

        public bool ContainsKey(ScopeField key)
        {
            return items.ContainsKey(key);
        }

        public bool TryGetValue(ScopeField key, [MaybeNullWhen(false)] out ScopeValue value)
        {
            return items.TryGetValue(key, out value);
        }
    }
}
