/*
 * Names the kind of a variable, building on `CaseInsensitiveStringTinyType`. Five common kinds are
 * shared static instances, and the public constructor accepts any other string.
 */
using Octopus.TinyTypes;

namespace Octopus.Variables
{
    public class VariableType : CaseInsensitiveStringTinyType
    {
        public VariableType(string value) : base(value)
        {
        }

        /// <summary>
        /// `String` is the default kind and the one omitted from serialized declarations.
        /// </summary>
        public static readonly VariableType String = new VariableType("String");

        public static readonly VariableType Sensitive = new VariableType("Sensitive");

        public static readonly VariableType Certificate = new VariableType("Certificate");

        public static readonly VariableType WorkerPool = new VariableType("WorkerPool");

        public static readonly VariableType GenericOidcAccount = new VariableType("GenericOidcAccount");
    }
}
