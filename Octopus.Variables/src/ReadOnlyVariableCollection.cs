/*
 * Exposes a VariableCollection through a read-only view that enumerates, counts and converts to
 * dictionaries by delegating to the wrapped collection. An implicit conversion lets a
 * VariableCollection be passed wherever this type is expected. Empty is one shared instance that
 * wraps a new collection.
 */
using System.Collections;
using System.Collections.Generic;
using Octostache;

namespace Octopus.Variables
{
    public class ReadOnlyVariableCollection : IReadOnlyCollection<VariableDeclaration>
    {
        readonly VariableCollection variables;
        public static readonly ReadOnlyVariableCollection Empty = new ReadOnlyVariableCollection();

        /// <summary>
        /// The conversion wraps the collection rather than copying it, so later changes to the
        /// source collection show through this view.
        /// </summary>
        public static implicit operator ReadOnlyVariableCollection(VariableCollection variables) => new(variables);

        public ReadOnlyVariableCollection(VariableCollection variables)
        {
            this.variables = variables;
        }

        public ReadOnlyVariableCollection() : this(new VariableCollection())
        {
        }

        public IEnumerator<VariableDeclaration> GetEnumerator()
        {
            return variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => variables.Count;
        public VariableDictionary ToDictionary()
        {
            return variables.ToDictionary();
        }

        public VariableDictionary ToDictionary(ScopeScenario scenario, BaseTagTesterFactory tagTesterFactory)
        {
            return variables.ToDictionary(scenario, tagTesterFactory);
        }

        public VariableCollection ToVariableCollection()
        {
            return variables.DeepClone();
        }
    }
}
