using NodaTime;

namespace Octopus.FeatureToggles
{
    /// <summary>
    /// What every feature toggle declares about itself. Owner, removal date and follow-up only
    /// describe the toggle; DefaultValue is its state when no source sets it.
    /// </summary>
    public abstract class FeatureToggle
    {
        public abstract string Owner { get; }
        public abstract Instant ToBeRemovedBy { get; }
        public virtual string FollowUp => string.Empty;
        public virtual bool DefaultValue => false;
    }
}
