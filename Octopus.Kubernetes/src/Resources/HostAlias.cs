/*
 * A host alias mapping one IP to several hostnames. The hostnames are stored as a single
 * comma-separated string and split back into a list on read.
 */
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class HostAlias
    {
        private string? ip;
        /// <summary>
        /// JSON input binds its "value" property directly to the raw comma-separated string,
        /// bypassing the Hostnames setter.
        /// </summary>
        [JsonProperty("value")] private string? hostnames;

        [JsonProperty("key")]
        [YamlMember(ScalarStyle = ScalarStyle.DoubleQuoted)]
        public string? Ip
        {
            get => ip.GetTrimmedOrNullField();
            set => ip = value;
        }

        [YamlMember(ScalarStyle = ScalarStyle.DoubleQuoted)]
        public IEnumerable<string>? Hostnames
        {
            // Blank segments are dropped and the rest are trimmed, so " a.local, ,b.local" reads
            // as a.local and b.local.
            get => hostnames?.Split(",").Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a.GetTrimmedField()).NullEmptyCollection();
            // The setter joins the list with commas, so a hostname that itself contains a comma
            // reads back as several names.
            set => hostnames = string.Join(",", value!);
        }

        /// <summary>
        /// Valid when an IP is given or at least one non-blank hostname remains after splitting.
        /// </summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(Ip) || !Hostnames.IsNullOrEmpty();
    }
}
