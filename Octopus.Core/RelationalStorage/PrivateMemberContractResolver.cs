using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Octopus.Core.RelationalStorage
{
    /// <summary>
    /// Reads and writes non-public properties and setters too, so documents and payloads can keep
    /// private setters and constructor-only values.
    /// </summary>
    public class PrivateMemberContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (!property.Writable && member is PropertyInfo propertyInfo)
                property.Writable = propertyInfo.GetSetMethod(true) != null;
            return property;
        }
    }
}
