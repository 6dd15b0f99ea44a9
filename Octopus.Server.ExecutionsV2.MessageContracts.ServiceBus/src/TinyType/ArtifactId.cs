/*
 * A typed id built from a string plus the prefix "Artifacts-" handed to its base class, and
 * created through ToArtifactId.
 */
using System.Diagnostics.CodeAnalysis;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ArtifactId : PrefixedNumericStringTinyType, IIdTinyType
    {
        internal ArtifactId(string value) : base(value, "Artifacts-")
        {
        }
    }
    
    public static class ArtifactIdExtensionMethods
    {
        /// <summary>
        /// A null argument returns null. NotNullIfNotNull lets nullable analysis treat the result
        /// as non-null whenever the argument is non-null.
        /// </summary>
        [return: NotNullIfNotNull(nameof(value))]
        public static ArtifactId? ToArtifactId(this string? value)
        {
            if (value == null) return null;
            return new ArtifactId(value);
        }
    }
}
