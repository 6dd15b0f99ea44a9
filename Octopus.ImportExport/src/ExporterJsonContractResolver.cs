/*
 * Json.NET contract resolver for exports that drops members marked ExportSkipped and lets
 * deserialization fill properties whose setters are not public.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Octopus.Core.Model;
using Octopus.CoreUtilities.Extensions;

namespace Octopus.ImportExport
{
    public class ExporterJsonContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Passing true also finds the attribute when it is inherited through the member's
            // declarations.
            if (member.GetCustomAttributes(typeof(ExportSkippedAttribute), true).Any())
            {
                property.Ignored = true;
            }

            // Taking these lines from http://stackoverflow.com/questions/17592711/how-to-serialize-a-private-field-with-json-net
            // Allows serialization of private setters on properties
            if (!property.Writable && (member as PropertyInfo) != null)
            {
                // GetSetMethod(true) also returns private setters; a property with no setter at
                // all stays read-only.
                var hasPrivateSetter = (member as PropertyInfo)?.GetSetMethod(true) != null;
                property.Writable = hasPrivateSetter;
            }

            return property;
        }
    }
}
