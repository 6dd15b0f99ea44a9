/*
 * Describes a special variable by name, an optional label used for binding lists, visibility and
 * deprecated aliases, and converts implicitly to its name.
 */
using Octopus.CoreUtilities.Extensions;

namespace Octopus.Variables.Special
{
    public class SpecialVariable
    {
        /// <summary>
        /// Passes a null custom label, so binding lists fall back to Name.
        /// </summary>
        public SpecialVariable(string name, BindingBehaviour bindingBehaviour, params string[] deprecatedAliases)
            : this(name, null, bindingBehaviour, deprecatedAliases)
        {
        }

        public SpecialVariable(string name, string customBindingLabel, BindingBehaviour bindingBehaviour, params string[] deprecatedAliases)
        {
            Name = name;
            CustomBindingLabel = customBindingLabel;
            BindingBehaviour = bindingBehaviour;
            DeprecatedAliases = deprecatedAliases;
        }

        public string Name { get; }
        
        public string CustomBindingLabel { get; }
        
        public IEnumerable<string> DeprecatedAliases { get; }

        public BindingBehaviour BindingBehaviour { get; }

        /// <summary>
        /// Name wrapped in Octostache braces by the shared string extension.
        /// </summary>
        public string EnclosedInVariableBraces => StringExtensionMethods.EncloseInOctostacheBraces(Name);

        /// <summary>
        /// Unlike ActionSpecialVariable's conversion, this dereferences the instance, so converting
        /// a null reference throws NullReferenceException.
        /// </summary>
        public static implicit operator string(SpecialVariable typedString)
        {
            return typedString.Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
