/*
 * Identifier for a health check, built like EmailId: a new GUID string from the public
 * constructor, or an existing value wrapped by the internal one.
 */
using System;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class HealthCheckId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal HealthCheckId(string value) : base(value)
        {
        }

        public HealthCheckId() : this(Guid.NewGuid().ToString())
        {
        }
    }
}
