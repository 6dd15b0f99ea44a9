/*
 * A typed string key, either generated from SequentialGuidValueGenerator.SingleString() or wrapped
 * unchanged from an existing string.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ContentAttachmentKey : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public ContentAttachmentKey() : this(SequentialGuidValueGenerator.SingleString())
        {
        }

        internal ContentAttachmentKey(string value) : base(value)
        {
        }
    }

    /// <summary>
    /// Holds ToContentAttachmentKey, the public route to the internal string constructor, even
    /// though the class is named ArtifactAttachmentKeyExtensionMethods.
    /// </summary>
    public static class ArtifactAttachmentKeyExtensionMethods
    {
        public static ContentAttachmentKey ToContentAttachmentKey(this string value)
        {
            return new ContentAttachmentKey(value);
        }
    }
}
