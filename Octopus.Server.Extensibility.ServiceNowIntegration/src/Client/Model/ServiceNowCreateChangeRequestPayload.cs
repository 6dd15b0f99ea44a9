/*
 * Request body for creating a change. It holds a declared short description plus any number of
 * extra fields stored by name in a private ExpandoObject. These fields can be set through the
 * indexer or through dynamic member access. GetDynamicMemberNames exposes the stored names, so a
 * serializer that understands dynamic objects can emit them.
 */
using System.Dynamic;
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public class ServiceNowCreateChangeRequestPayload : DynamicObject
    {
        private readonly ExpandoObject expando;

        public ServiceNowCreateChangeRequestPayload(string shortDescription)
        {
            expando = new ExpandoObject();
            ShortDescription = shortDescription;
        }

        [JsonProperty("short_description")]
        public string ShortDescription { get; set; }

        /// <summary>
        /// Kept out of the serialized body.
        /// </summary>
        [JsonIgnore]
        public string TemplateName { get; set; }

        /// <summary>
        /// Keys go only to the expando, so the key "ShortDescription" is a separate entry from the
        /// declared property.
        /// </summary>
        public object this[string key]
        {
            get => GetProperty(key);
            set => SetProperty(key, value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Always reports success, so reading an unset dynamic member never throws.
            result = GetProperty(binder.Name);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            SetProperty(binder.Name, value);
            return true;
        }

        private object GetProperty(string propertyName)
        {
            var result = ((System.Collections.Generic.IDictionary<string, object>)expando).TryGetValue(propertyName, out var returnObj) ? returnObj : null;

            // A missing key and a stored null both come back as string.Empty, so callers cannot
            // tell an unset field from one set to null.
            result ??= string.Empty;

            return result;
        }

        /// <summary>
        /// Overwrites any earlier value stored under the same name.
        /// </summary>
        private void SetProperty(string propertyName, object value)
        {
            ((System.Collections.Generic.IDictionary<string, object>)expando)[propertyName] = value;
        }

        public override System.Collections.Generic.IEnumerable<string> GetDynamicMemberNames()
        {
            return ((System.Collections.Generic.IDictionary<string, object>)expando).Keys;
        }
    }
}
