/*
 * Json.NET contract resolver that ignores members carrying ExportSkippedAttribute and lets
 * properties with a non-public setter be written during deserialization.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Octopus.Core.Model;

namespace Octopus.Migrator.Core.ExportProcess
{
    public class ExporterJsonContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Passing true also finds the attribute when it is inherited.
            if (member.GetCustomAttributes(typeof(ExportSkippedAttribute), true).Length > 0) {
                property.Ignored = true;
            }
            // If it is not settable, we can try to figure it out
            if (!property.Writable) {
                var propertyInfo = member as PropertyInfo;
                if (propertyInfo != null) {
                    // GetSetMethod(true) also returns non-public setters, so a private setter
                    // counts as writable, while a getter-only property stays read-only.
                    var hasPrivateSetter = propertyInfo.GetSetMethod(true) != null;
                    property.Writable = hasPrivateSetter;
                }
            }
            return property;
        }
    }
}
