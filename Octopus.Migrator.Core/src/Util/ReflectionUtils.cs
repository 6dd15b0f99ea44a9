/*
 * Splits an assembly-qualified type name into its type and assembly parts. The split happens at
 * the first comma that is not inside square brackets, so commas within generic argument lists are
 * skipped. Both parts are trimmed. With no such comma, the whole string is the type name and the
 * assembly is null.
 */
using System;

namespace Octopus.Migrator.Core.Util
{
    static class ReflectionUtils
    {
        public static void SplitFullyQualifiedTypeName(string fullyQualifiedTypeName, out string typeName, out string assemblyName)
        {
            var assemblyDelimiterIndex = GetAssemblyDelimiterIndex(fullyQualifiedTypeName);

            if (assemblyDelimiterIndex != null)
            {
                // For "List`1[[System.Int32, mscorlib]], mscorlib", the bracketed comma is at
                // depth 2 and skipped. This gives the type "List`1[[System.Int32, mscorlib]]" and
                // the assembly "mscorlib".
                typeName = fullyQualifiedTypeName.Substring(0, assemblyDelimiterIndex.Value).Trim();
                assemblyName = fullyQualifiedTypeName.Substring(
                    assemblyDelimiterIndex.Value + 1,
                    fullyQualifiedTypeName.Length - assemblyDelimiterIndex.Value - 1).Trim();
            }
            else
            {
                // This branch leaves the type name untrimmed.
                typeName = fullyQualifiedTypeName;
                assemblyName = null;
            }
        }

        /// <summary>
        /// The input must not be null. The variable num tracks the bracket depth: each '[' adds one
        /// and each ']' subtracts one.
        /// </summary>
        static int? GetAssemblyDelimiterIndex(string fullyQualifiedTypeName)
        {
            var num = 0;
            for (var index = 0; index < fullyQualifiedTypeName.Length; ++index)
            {
                switch (fullyQualifiedTypeName[index])
                {
                    case ',':
                        // A comma inside brackets belongs to a generic argument's own assembly
                        // name, not to the outer type.
                        if (num != 0)
                        {
                            continue;
                        }

                        return index;
                    case '[':
                        ++num;
                        continue;
                    case ']':
                        --num;
                        continue;
                    default:
                        continue;
                }
            }

            return null;
        }
    }
}
