/*
 * Holds a special variable's name, binding visibility and deprecated aliases, plus two attributes
 * that mark static fields with display metadata and older alias names, which
 * SpecialVariableCollector reads by reflection.
 */
namespace Octopus.Variables.Special
{
    public class ActionSpecialVariable
    {
        public ActionSpecialVariable(string name, BindingBehaviour userVisible = BindingBehaviour.Visible, params string[] deprecatedAliases)
        {
            Name = name;
            DeprecatedAliases = deprecatedAliases;
            BindingBehaviour = userVisible;
        }

        public string Name { get; }
        public IEnumerable<string> DeprecatedAliases { get; }

        public BindingBehaviour BindingBehaviour { get; }

        /// <summary>
        /// Lets an instance be passed where a string is expected; a null instance converts to null
        /// instead of throwing.
        /// </summary>
        public static implicit operator string(ActionSpecialVariable typedString)
        {
            return typedString?.Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    // Defines metadata for a special variable such that it can be shown in the UI/intellisense
    public class DefineAttribute : Attribute
    {
        public string Description { get; set; }
        public string Example { get; set; }
        public VariableCategory Category { get; set; }
        public VariableDomain Domain { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DeprecatedAliasAttribute : Attribute
    {
        /// <summary>
        /// The collector reads these aliases only from fields; with no arguments, Aliases is an
        /// empty array.
        /// </summary>
        public DeprecatedAliasAttribute(params string[] aliases)
        {
            Aliases = aliases;
        }

        public string[] Aliases { get; private set; }
    }
}
