using System;

namespace Octopus.Core.Infrastructure.ServiceBus
{
    /// <summary>
    /// Names the bus endpoint whose messages a handler receives.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class EndpointAttribute : Attribute
    {
        public EndpointAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
