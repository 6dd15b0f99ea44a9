/*
 * Compares declarations with `IsEquivalent` and hashes them with `GetHashCode`. The constructor is
 * private, so callers use the shared `Instance`.
 */
using System.Collections.Generic;

namespace Octopus.Variables
{
    public class VariableDeclarationEqualityComparer : IEqualityComparer<VariableDeclaration>
    {
        public static VariableDeclarationEqualityComparer Instance { get; } = new VariableDeclarationEqualityComparer();

        VariableDeclarationEqualityComparer()
        {
        }

        public bool Equals(VariableDeclaration? x, VariableDeclaration? y)
        {
            // Returns `false` when `x` is null, even if `y` is also null.
            return x?.IsEquivalent(y) == true;
        }

        public int GetHashCode(VariableDeclaration obj)
        {
            return obj.GetHashCode();
        }
    }
}
