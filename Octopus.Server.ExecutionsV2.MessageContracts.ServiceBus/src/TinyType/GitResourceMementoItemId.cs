/*
 * A typed string id, either generated from SequentialGuidValueGenerator.SingleString() or wrapped
 * unchanged from an existing string by ToGitResourceMementoItemId, the public route to the
 * internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class GitResourceMementoItemId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal GitResourceMementoItemId(string value) : base(value)
        {
        }

        public GitResourceMementoItemId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    public static class GitResourceMementoItemIdExtensionMethods
    {
        public static GitResourceMementoItemId ToGitResourceMementoItemId(this string value)
        {
            return new GitResourceMementoItemId(value);
        }
    }
}
