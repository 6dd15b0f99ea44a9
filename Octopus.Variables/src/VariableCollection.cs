/*
 * Stores variable declarations in an immutable list. Every method that changes the collection
 * takes a lock and then assigns a whole new list. Readers use the list reference they happen to
 * read without locking, so they always see one consistent list. Each `Add` overload builds a
 * `VariableDeclaration` and passes it to `Add(VariableDeclaration)`. The replace helpers match
 * existing entries by case-insensitive name plus equal scope. The scope queries (`Select`,
 * `Slice`, `ToDictionary`) filter by a `ScopeScenario`. Expansion, cloning and scope rewriting
 * never edit a declaration in place. They put new declarations into the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octostache;

namespace Octopus.Variables
{
    /// <summary>
    /// The debugger shows the items through `VariableCollectionDebugView`, as a flat array of the
    /// current contents.
    /// </summary>
    [DebuggerTypeProxy(typeof(VariableCollectionDebugView))]
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    public class VariableCollection : ICollection<VariableDeclaration>, IDeepCloneable<VariableCollection>, IEquatable<VariableCollection>
    {
        /// <summary>
        /// Writers lock on this object so they cannot overwrite each other's new list. Reads skip
        /// the lock because an `ImmutableList` never changes after it is built.
        /// </summary>
        private readonly object sync = new object();

        /// <summary>
        /// Json.NET serializes this private field because of `[JsonProperty]`. Since the list is
        /// immutable, every change must assign the result back to this field.
        /// </summary>
        [JsonProperty]
        ImmutableList<VariableDeclaration> items = ImmutableList<VariableDeclaration>.Empty;

        public VariableCollection()
        {
        }

        /// <summary>
        /// Goes through `AddRange`, so the input sequence is read once and appended in order.
        /// </summary>
        public VariableCollection(IEnumerable<VariableDeclaration> variables)
        {
            AddRange(variables);
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;

        /// <summary>
        /// Uses the `VariableDeclaration` constructor that reads sensitivity from
        /// `value.IsSensitive`; a null `value` gives a non-sensitive declaration.
        /// </summary>
        public void Add(string name, PropertyValue value)
        {
            Add(
                new VariableDeclaration(name, value, null));
        }

        /// <summary>
        /// The cast to `ScopeSpecification?` selects that constructor rather than the
        /// `ScopeSpecificationBuilder?` one, which a bare null would make ambiguous.
        /// </summary>
        public void Add(string name, string value, bool isSensitive = false)
        {
            Add(
                new VariableDeclaration(name, value, isSensitive, (ScopeSpecification?)null));
        }

        /// <summary>
        /// Joins the values into one comma-separated string, e.g. `["a", "b"]` becomes `"a,b"`.
        /// </summary>
        public void Add(string name, IEnumerable<string> value, bool isSensitive = false)
        {
            Add(new VariableDeclaration(name,
                string.Join(",", value),
                isSensitive,
                (ScopeSpecification?)null));
        }

        /// <summary>
        /// The explicit `isSensitive` wins here; only `value.Value` is taken from the
        /// `PropertyValue`.
        /// </summary>
        public void Add(string name, PropertyValue value, bool isSensitive)
        {
            Add(new VariableDeclaration(name, value, isSensitive));
        }

        /// <summary>
        /// The builder is built once, at call time; later edits to the builder do not change the
        /// stored declaration.
        /// </summary>
        public void Add(VariableDeclarationBuilder variable)
        {
            Add(
                variable.Build()
            );
        }

        /// <summary>
        /// No duplicate check: two entries with the same name and scope can both be stored.
        /// </summary>
        public void Add(VariableDeclaration variable)
        {
            lock (sync)
            {
                items = items.Add(variable);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                items = items.Clear();
            }
        }

        /// <summary>
        /// Matches with `VariableDeclaration.Equals`, which compares every field, Id included.
        /// </summary>
        public bool Contains(VariableDeclaration item)
        {
            return items.Contains(item);
        }

        public void CopyTo(VariableDeclaration[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The check and the removal happen under one lock, so `true` means this call removed the
        /// item. Only the first equal entry is removed.
        /// </summary>
        public bool Remove(VariableDeclaration item)
        {
            lock (sync)
            {
                var result = items.Contains(item);
                if (result)
                {
                    items = items.Remove(item);
                }

                return result;
            }
        }

        public void AddRange(IEnumerable<VariableDeclaration> variables)
        {
            lock (sync)
            {
                items = items.AddRange(variables);
            }
        }

        /// <summary>
        /// Removes every entry whose name matches case-insensitively and whose scope is equal, then
        /// appends `variable` at the end. Returns the entries it removed. Example: adding `"foo"`
        /// scoped to environment A drops an existing `"Foo"` scoped to A, but keeps a `"Foo"`
        /// scoped to B.
        /// </summary>
        public IEnumerable<VariableDeclaration> AddOrReplace(VariableDeclaration variable)
        {
            lock (sync)
            {
                var toRemove = items.Where(
                    x => x.Name.Equals(variable.Name, StringComparison.OrdinalIgnoreCase) && x.Scope.Equals(variable.Scope)
                ).ToList();
                items = items.RemoveAll(v => toRemove.Contains(v));
                items = items.Add(variable);
                return toRemove;
            }
        }

        public void AddOrReplaceRange(IReadOnlyList<VariableDeclaration> variables)
        {
            // The lookup and the name set are built from the input before locking. The set rejects
            // names that are not being added. The lookup then finds the incoming entries with the
            // same name, to check for an equal scope.
            var toAddLookup = variables.ToLookup(v => v.Name, StringComparer.OrdinalIgnoreCase);
            var keys = new HashSet<string>(variables.Select(v => v.Name), StringComparer.OrdinalIgnoreCase);
            lock (sync)
            {
                // An existing entry is dropped only when some incoming entry has the same name
                // (ignoring case) and an equal scope. The incoming entries are then appended as
                // given, including any duplicates among themselves.
                items = items.RemoveAll(v => keys.Contains(v.Name) && toAddLookup[v.Name].Any(l => l.Scope.Equals(v.Scope)));
                items = items.AddRange(variables);
            }
        }

        /// <summary>
        /// Changes the value of the first entry with the same name (ignoring case) and an equal
        /// scope, keeping its Id, scope, type and prompt. If there is no such entry, `variable` is
        /// added as is. The callback runs while the lock is held and receives the current value,
        /// which can be null.
        /// </summary>
        public void AddOrUpdate(VariableDeclaration variable,
            Func<string, string> updateCurrentValue)
        {
            lock (sync)
            {
                var currentValue = this.FirstOrDefault(
                    x => x.Name.Equals(variable.Name, StringComparison.OrdinalIgnoreCase) && x.Scope.Equals(variable.Scope)
                );
                if (currentValue == null)
                {
                    items = items.Add(variable);
                    return;
                }

                var updatedEntry = currentValue.Builder();
                updatedEntry.Value = updateCurrentValue(currentValue.Value);
                // `ImmutableList.Replace` swaps the first element equal to `currentValue`, so the
                // updated entry keeps its position.
                items = items.Replace(currentValue, updatedEntry.Build());
            }
        }

        public bool Replace(VariableDeclaration remove, VariableDeclaration add)
        {
            // Returns `false` without locking when `add` is equivalent to `remove`. A `false`
            // result can therefore mean either "nothing to change" or "`remove` not found".
            if (add.IsEquivalent(remove))
                return false;

            lock (sync)
            {
                if (items.Contains(remove))
                {
                    items = items.Replace(remove, add);
                    return true;
                }

                return false;
            }
        }

        public void RemoveWhere(Predicate<VariableDeclaration> match)
        {
            lock (sync)
            {
                items = items.RemoveAll(match);
            }
        }

        /// <summary>
        /// Keeps only the declarations that apply to the scenario, then keeps one per name
        /// (ignoring case): the one with the highest `Scope.Rank()`. `OrderByDescending` is stable,
        /// so on a tie the one earlier in the list wins.
        /// </summary>
        public VariableCollection Select(ScopeScenario scopeScenario, BaseTagTesterFactory tagTesterFactory)
        {
            return new VariableCollection(this
                .Where(v => scopeScenario.AppliesTo(v.Scope, tagTesterFactory))
                .GroupBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderByDescending(a => a.Scope.Rank()).First())
            );
        }

        /// <summary>
        /// Returns the names that occur among the applicable declarations both in a non-user
        /// declaration scoped to an action and in a declaration whose scope `IsUser()`. Example: a
        /// non-user action-scoped `"Port"` and a user-scoped `"port"` yield `"port"`, the casing of
        /// the first user match.
        /// </summary>
        public IReadOnlyList<string> GetUserVariableNamesThatOverrideNonUserActionVariables(
            ScopeScenario scopeScenario,
            BaseTagTesterFactory tagTesterFactory)
        {
            var allValues = items.Where(v => scopeScenario.AppliesTo(v.Scope, tagTesterFactory)).ToArray();

            var stepDefinedNames = allValues
                .Where(v => v.Scope.IsScopedTo(ScopeField.Action))
                .Where(v => ! v.Scope.IsUser())
                .Select(s => s.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            return allValues
                .Where(v => stepDefinedNames.Contains(v.Name))
                .Where(v => v.Scope.IsUser())
                .Select(v => v.Name)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// Returns the values of the sensitive declarations. Nulls are dropped; repeated values are
        /// kept.
        /// </summary>
        public string[] GetSensitiveValues()
        {
            return this
                .Where(v => v.IsSensitive)
                .Select(v => v.Value)
                .WhereNotNull()
                .ToArray();
        }

        /// <summary>
        /// Unlike `Select`, this keeps every declaration the scenario does not exclude and does not
        /// reduce each name to one entry.
        /// </summary>
        public VariableCollection Slice(ScopeScenario scopeScenario, BaseTagTesterFactory tagTesterFactory)
        {
            return new VariableCollection(
                items.Where(v => !scopeScenario.Excludes(v.Scope, tagTesterFactory)));
        }

        /// <summary>
        /// Produces one value per name, because it reads from `Select`.
        /// </summary>
        public VariableDictionary ToDictionary(ScopeScenario scenario, BaseTagTesterFactory tagTesterFactory)
        {
            var result = new VariableDictionary();

            foreach (var variable in Select(scenario, tagTesterFactory))
            {
                result.Set(variable.Name, variable.Value);
            }

            return result;
        }

        /// <summary>
        /// Ignores scopes when choosing entries, but sets them in ascending rank order. A
        /// higher-ranked declaration is set after a lower-ranked one with the same name, so its
        /// value is the one left. Among equal ranks, the later one in the list is set last.
        /// </summary>
        public VariableDictionary ToDictionary()
        {
            var result = new VariableDictionary();

            foreach (var variable in items
                         .OrderBy(a => a.Scope.Rank()))
            {
                result.Set(variable.Name, variable.Value);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the whole dictionary on every call, so the cost grows with the size of the
        /// collection.
        /// </summary>
        public string GetAfterConvertingToDictionarySlow(string name)
        {
            return ToDictionary().Get(name);
        }

        /// <summary>
        /// Rewrites the values of one scope field in every declaration scoped on it. Declarations
        /// whose values come back unchanged are skipped. Declarations left with no values are
        /// removed. The rest are replaced by rebuilt copies. The returned lists record every
        /// removal and addition.
        /// </summary>
        public ModifyResult ModifyReferencesInFieldRemovingVariablesWhereAllRefsAreRemoved(ScopeField field, Func<ScopeValue, IEnumerable<string>> modification)
        {
            var removed = new List<VariableDeclaration>();
            var added = new List<VariableDeclaration>();
            
            lock (sync)
            {
                // The loop walks the list captured when `Where` started, so reassigning `items`
                // inside the loop does not change what is being iterated.
                foreach (var variable in items.Where(v => v.Scope.ContainsKey(field)))
                {
                    var original = variable.Scope[field];
                    var modified = new ScopeValue(modification(original));

                    //if the values are the same, nothing changed
                    if (original.Count == modified.Count &&
                        original.Intersect(modified).Count() == original.Count)
                        continue;

                    //removed everything, remove everything
                    if (modified.Count == 0)
                    {
                        // The variable has no scope values anymore. We can't just set a scope field to an empty value, so we'll remove it.
                        removed.Add(variable);
                        // Removes the first entry equal to `variable`. It is reported only under
                        // `Removed`.
                        items = items.Remove(variable);
                    }
                    else
                    {
                        var changedVariable = variable.Builder();
                        changedVariable.Scope[field] = new ScopeValue(modified);
                        var newVariable = changedVariable.Build();
                        // The copy takes the old entry's position. The old entry goes under
                        // `Removed` and the copy under `Added`.
                        items = items.Replace(variable, newVariable);

                        removed.Add(variable);
                        added.Add(newVariable);
                    }
                }
            }

            // `WasModified` is true as soon as either list has an entry, so a removal alone
            // counts.
            return new ModifyResult
            {
                Added = added,
                Removed = removed
            };
        }

        /// <summary>
        /// Enumerates the list current at the time of the call; later writes do not affect an
        /// enumeration already running.
        /// </summary>
        public IEnumerator<VariableDeclaration> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds one item at a time, taking the lock for each, so other writers can interleave.
        /// Passing this same collection works because enumeration runs over the list current when
        /// it starts.
        /// </summary>
        public void Extend(VariableCollection variables)
        {
            foreach (var item in variables)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Every expander that handles the variable's type and accepts its value contributes
        /// expanded declarations. Declarations with a null value are skipped. The originals stay,
        /// and the results are appended together at the end.
        /// </summary>
        public void ExpandTypedVariables(IEnumerable<IExpandVariables> variableExpanders)
        {
            // The expanders are read into a list first because the parallel loop enumerates them
            // once per variable.
            variableExpanders = variableExpanders.ToList();
            var expandedVariables = new List<VariableDeclaration>();
            System.Threading.Tasks.Parallel.ForEach(this.Where(v => v.Value != null), variable =>
            {
#pragma warning disable CA1849
                var expanders = variableExpanders
                    .Where(expander => expander.ExpandsVariableType(variable.Type) &&
                                       expander.CanExpand(variable.Value))
                    .ToArray();
#pragma warning restore CA1849
                if (expanders.Any())
                {
                    var expandedValues =
                        expanders.SelectMany(expander => expander.ExpandVariable(variable)).ToList();

                    // `List<T>` is not thread-safe, so the parallel workers add their results
                    // under this lock. The resulting order depends on thread timing.
                    lock (expandedVariables)
                    {
                        expandedVariables.AddRange(expandedValues);
                    }
                }
            });
            AddRange(expandedVariables);
        }

        /// <summary>
        /// Clones each declaration while holding this collection's lock. `clone.Add` takes the
        /// clone's own separate lock.
        /// </summary>
        public VariableCollection DeepClone()
        {
            VariableCollection clone = new VariableCollection();
            lock (sync)
            {
                foreach (VariableDeclaration item in items)
                {
                    clone.Add(item.DeepClone());
                }
            }

            return clone;
        }

        public virtual bool Equals(VariableCollection other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two different collections are equal when `EnumerablesEqual` reports their item lists
            // equal.
            if (!items.EnumerablesEqual(other.items))
                return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VariableCollection);
        }

        /// <summary>
        /// Combines the items' hashes in list order, skipping nulls. The hash changes when the
        /// contents change, so a collection used as a hash key must not be modified afterwards.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item != null)
                    {
                        hashCode.Add(item);
                    }
                }
            }

            return hashCode.ToHashCode();
        }

        public ReadOnlyVariableCollection AsReadOnly()
        {
            return new ReadOnlyVariableCollection(this);
        }

        /// <summary>
        /// As a `ref struct` it can only live on the stack: it cannot be stored in a field, boxed
        /// or kept across an `await`.
        /// </summary>
        public readonly ref struct ModifyResult
        {
            public IReadOnlyCollection<VariableDeclaration> Removed { get; init; }
            public IReadOnlyCollection<VariableDeclaration> Added { get; init; }
            public bool WasModified => Removed.Any() || Added.Any();
        }

        /// <summary>
        /// Gives the debugger an array copy of the items at the moment it is inspected.
        /// </summary>
        internal sealed class VariableCollectionDebugView
        {
            VariableCollection collection;

            public VariableCollectionDebugView(VariableCollection collection)
            {
                this.collection = collection;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public VariableDeclaration[] Items
            {
                get
                {
                    var items = new VariableDeclaration[collection.Count];
                    collection.CopyTo(items, 0);
                    return items;
                }
            }
        }
    }
}
