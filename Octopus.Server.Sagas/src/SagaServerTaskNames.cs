/*
 * Yields the task name "DeleteSpaces" only while DeleteSpacesSagaFeatureToggle is enabled,
 * otherwise an empty sequence. Because this is an iterator, the toggle is checked each time the
 * sequence is enumerated.
 */
using System.Collections.Generic;
using Octopus.Core.Tasks;

namespace Octopus.Server.Sagas
{
    public class SagaServerTaskNames(DeleteSpacesSagaFeatureToggle deleteSpacesSagaFeatureToggle)
        : ISagaServerTaskNames
    {
        public IEnumerable<string> GetNames()
        {
            if (deleteSpacesSagaFeatureToggle.IsEnabled)
            {
                yield return "DeleteSpaces";
            }
        }
    }
}
