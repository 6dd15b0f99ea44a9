/*
 * Identifier for an email request; the public constructor makes a fresh GUID string, while the
 * internal one, which wraps an existing value, is reachable only inside this assembly.
 */
using System;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class EmailId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal EmailId(string value) : base(value)
        {
        }

        public EmailId() : this(Guid.NewGuid().ToString())
        {
        }
    }
}
