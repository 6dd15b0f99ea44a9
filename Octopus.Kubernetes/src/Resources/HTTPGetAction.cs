/*
 * An HTTP GET action with host, path, port, scheme and header list. Each string is trimmed on read
 * and becomes null when empty. The YamlIgnore flags check individual fields without blocking
 * serialization, and HasValues counts the action as set when any field has content.
 */
using System.Collections.Generic;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class HTTPGetAction : IHasValue
    {
        private string? host;
        private string? path;
        private string? port;
        private string? scheme;
        private IEnumerable<HTTPHeader>? httpHeaders;

        public string? Host
        {
            get => host.GetTrimmedOrNullField();
            set => host = value;
        }

        public string? Path
        {
            get => path.GetTrimmedOrNullField();
            set => path = value;
        }

        /// <summary>
        /// Path is the only required field here; a path made only of spaces reads as null and
        /// fails.
        /// </summary>
        [YamlIgnore]
        public bool PathValid => Path != null;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? Port
        {
            get => port.GetTrimmedOrNullField();
            set => port = value;
        }

        /// <summary>
        /// A missing port fails. Anything that is neither a number nor a variable, such as a named
        /// port "http", passes the first test. Numeric ports must also pass the 1 to 65535 check,
        /// so "8080" passes and "70000" fails.
        /// </summary>
        [YamlIgnore]
        public bool PortValid => Port != null && (!Port.IsEmptyVariableOrNumber() || Port.IsEmptyVariableOrNumber(1, 65535));

        public string? Scheme
        {
            get => scheme.GetTrimmedOrNullField();
            set => scheme = value;
        }

        /// <summary>
        /// Accepts an empty value, a variable, or one of the two listed schemes.
        /// </summary>
        [YamlIgnore]
        public bool SchemeValid => Scheme.IsEmptyOrVariableOrFixedValue("HTTP", "HTTPS");

        public IEnumerable<HTTPHeader>? HttpHeaders
        {
            get => httpHeaders.NullCollectionWithNull();
            set => httpHeaders = value;
        }

        public bool HasValues()
        {
            // Reads through the getters, so fields that trim to nothing do not count.
            return Host != null || Path != null || Port != null || Scheme != null || HttpHeaders != null;
        }
    }
}
