/*
 * Defines a feature toggle that hands its configuration source to the base class and declares an
 * owning team and removal deadline.
 */
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Server.Extensibility.ITSM.Core
{
    public class ItsmForRunbooksFeatureToggle : InstanceFeatureToggle
    {
        public ItsmForRunbooksFeatureToggle(IInstanceFeatureToggleSource config) : base(config)
        {
        }

        public override string Owner => "Fire and Motion Team";
        /// <summary>
        /// The deadline comes from a shared helper, not an Instant literal.
        /// </summary>
        public override Instant ToBeRemovedBy => FeatureToggleSignificantDates.EndOfQ3(2025);
    }
}
