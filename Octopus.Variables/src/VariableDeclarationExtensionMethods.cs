/*
 * Copies declarations into an Octostache `VariableDictionary` in enumeration order, ignoring
 * scope, so a later same-named declaration replaces an earlier one.
 */
using System.Collections.Generic;
using Octostache;

namespace Octopus.Variables
{
    public static class VariableDeclarationExtensionMethods
    {
        public static VariableDictionary ToVariableDictionary(this IEnumerable<VariableDeclaration> source)
        {
            var result = new VariableDictionary();

            foreach (var variable in source)
                result.Set(variable.Name, variable.Value);

            return result;
        }
    }
}
