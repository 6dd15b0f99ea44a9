using System;
using Newtonsoft.Json;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables
{
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public partial class TenantTag
    {
        /// <summary>
        /// Json.NET uses this constructor when it reads stored data. It sets all three properties
        /// directly and skips the null checks of the public constructor.
        /// </summary>
        [JsonConstructor]
        TenantTag(string id, string name, TagCanonicalName canonicalName)
        {
            Id = id;
            Name = name;
            CanonicalName = canonicalName;
        }

        public TenantTag(TagCanonicalId canonicalId, TagCanonicalName canonicalName)
        {
            if (canonicalId == null) throw new ArgumentNullException(nameof(canonicalId));
            if (canonicalName == null) throw new ArgumentNullException(nameof(canonicalName));

            Id = canonicalId.Value;
            CanonicalName = canonicalName;
            // Name is taken from the tag part of the canonical name instead of being passed in
            // separately.
            Name = canonicalName.TagName.Value;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public TagCanonicalName CanonicalName { get; private set; }

        /// <summary>
        /// Computed from Id on each access and left out of JSON, so only Id is stored.
        /// </summary>
        [JsonIgnore]
        public TagCanonicalId CanonicalId => Id.ToTagCanonicalId();
    }
}
