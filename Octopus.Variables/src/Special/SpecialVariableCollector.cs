/*
 * Gathers special variables from the static fields of SpecialVariables and its nested types, plus
 * those from injected contributors, into one name-sorted read-only list. The list and the set of
 * all names and aliases are built lazily on first use and then cached, so contributors are queried
 * once per collector.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Octopus.Variables.Special
{
    // Used to collect all special variables available. These special variables are enriched
    // by the injected contributors, which can add to the collection.
    public class SpecialVariableCollector
    {
        /// <summary>
        /// Nothing is enumerated here; the Lazy factories defer reflection and contributor calls
        /// until a getter first runs.
        /// </summary>
        public SpecialVariableCollector(IEnumerable<IContributeSpecialVariables> specialVariableContributors)
        {
            // Built-in definitions come before contributor ones, and OrderBy is stable, so entries
            // with equal names keep that order.
            Definitions = new Lazy<ReadOnlyCollection<SpecialVariable>>(() =>
                GetDefinitions(typeof(SpecialVariables)).Concat(GetSpecialVariablesFromContributors(specialVariableContributors)).OrderBy(o => o.Name).ToList().AsReadOnly());
            AllSpecialVariableNamesIncludingDeprecatedAliases = new Lazy<IImmutableSet<string>>(() =>
                GenerateAllSpecialVariableNamesIncludingDeprecatedAliases(Definitions));
        }

        private Lazy<ReadOnlyCollection<SpecialVariable>> Definitions { get; }
        private Lazy<IImmutableSet<string>> AllSpecialVariableNamesIncludingDeprecatedAliases { get; }

        private static IEnumerable<SpecialVariable> GetSpecialVariablesFromContributors(IEnumerable<IContributeSpecialVariables> specialVariableContributors)
        {
            // Each contributed variable is copied with no custom label, so its binding entry is
            // always its Name.
            return specialVariableContributors.SelectMany(c => c.GetSpecialVariables())
                .Select(specialVariable => new SpecialVariable(specialVariable.Name, null, specialVariable.BindingBehaviour, specialVariable.DeprecatedAliases.ToArray()));
        }

        /// <summary>
        /// Only Visible entries; a custom label replaces the name, so a variable labelled L is
        /// listed as L, not its Name.
        /// </summary>
        public List<string> GetSpecialVariablesForBinding()
        {
            return Definitions.Value
                .Where(d => d.BindingBehaviour == BindingBehaviour.Visible)
                .Select(v => v.CustomBindingLabel ?? v.Name)
                .ToList();
        }

        public List<SpecialVariable> GetVariablesWithDeprecatedAliases()
        {
            return Definitions.Value
                .Where(d => d.DeprecatedAliases.Any())
                .ToList();
        }

        /// <summary>
        /// Returns a fresh copy so callers can change it without touching the cached list.
        /// </summary>
        public List<SpecialVariable> GetAllSpecialVariables()
        {
            return Definitions.Value.ToList();
        }

        public IImmutableSet<string> GetAllSpecialVariableNamesIncludingDeprecatedAliases()
        {
            return AllSpecialVariableNamesIncludingDeprecatedAliases.Value;
        }

        /// <summary>
        /// Entries with a null or empty name are skipped together with their aliases; the HashSet
        /// drops duplicates, so a name also listed as another variable's alias appears once.
        /// </summary>
        public static IImmutableSet<string> GenerateAllSpecialVariableNamesIncludingDeprecatedAliases(Lazy<ReadOnlyCollection<SpecialVariable>> Definitions)
        {
            var all = new HashSet<string>();

            foreach (var definition in Definitions.Value.ToList())
            {
                if (!string.IsNullOrEmpty(definition.Name))
                {
                    var name = definition.Name;
                    all.Add(name);
                    foreach (var alias in definition.DeprecatedAliases)
                    {
                        all.Add(alias);
                    }
                }
            }

            return all.ToImmutableHashSet();
        }

        /// <summary>
        /// Scans public static members of rootType, then recurses depth-first into nested types.
        /// </summary>
        static IEnumerable<SpecialVariable> GetDefinitions(Type rootType)
        {
            foreach (var field in rootType.GetMembers(BindingFlags.Public | BindingFlags.Static))
            {
                var define = field.GetCustomAttributes(typeof(DefineAttribute), false).OfType<DefineAttribute>().FirstOrDefault();
                // Untagged members count only if they are fields of type SpecialVariable, whose
                // stored instance is returned as is.
                if (define == null)
                {
                    if (field is FieldInfo fieldInfo && fieldInfo.FieldType == typeof(SpecialVariable))
                    {
                        yield return (SpecialVariable)fieldInfo.GetValue(null);
                    }
                }
                else
                {
                    // A tagged field's value is cast to string; a tagged non-field member keeps a
                    // null name, which the name set later skips.
                    string variableName = null;
                    if (field is FieldInfo fi) variableName = (string)fi.GetValue(null);
                    var deprecatedAliases = ReadDeprecatedAliases(field);

                    // Only the Hidden category maps to Hidden binding; every other category is
                    // Visible.
                    yield return new SpecialVariable(variableName, null, define.Category == VariableCategory.Hidden ? BindingBehaviour.Hidden : BindingBehaviour.Visible, deprecatedAliases);
                }
            }

            foreach (var nested in rootType.GetNestedTypes())
            {
                foreach (var value in GetDefinitions(nested))
                    yield return value;
            }
        }

        static string[] ReadDeprecatedAliases(MemberInfo member)
        {
            if (member is FieldInfo field)
            {
                var attribute = Attribute.GetCustomAttribute(field, typeof(DeprecatedAliasAttribute)) as DeprecatedAliasAttribute;
                if (attribute != null)
                {
                    return attribute.Aliases;
                }
            }

            // Missing attribute or a non-field yields an empty array, keeping DeprecatedAliases
            // non-null.
            return new string[0];
        }
    }
}
