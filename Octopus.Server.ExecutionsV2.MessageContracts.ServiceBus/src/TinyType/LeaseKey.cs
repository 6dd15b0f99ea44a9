/*
 * A TinyType<string> wrapper with no generated default, so each instance needs an explicit value.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class LeaseKey : TinyType<string>
    {
        public LeaseKey(string value) : base(value)
        {
        }
    }
}
