/*
 * Pairs an output variable name with its PropertyValue for passing back from a child deployment.
 */
using Octopus.Variables;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class OutputVariableDto
    {
        public OutputVariableDto(string name, PropertyValue value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public PropertyValue Value { get; }
    }
}
