/*
 * Instance-level feature toggle. The base class reads its state from the injected config source,
 * and SagaServerTaskNames uses that state to decide whether to offer the DeleteSpaces task name.
 */
using JetBrains.Annotations;
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Server.Sagas
{
    public class DeleteSpacesSagaFeatureToggle : InstanceFeatureToggle
    {
        public DeleteSpacesSagaFeatureToggle(IInstanceFeatureToggleSource config) : base(config)
        {
        }

        public override string Owner { get; } = "Backend Foundations Team";

        public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ4(2026);
    }
}
