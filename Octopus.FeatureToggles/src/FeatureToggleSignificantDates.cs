using NodaTime;

namespace Octopus.FeatureToggles
{
    /// <summary>
    /// Removal deadlines for toggles: the last day of a calendar quarter, UTC.
    /// </summary>
    public static class FeatureToggleSignificantDates
    {
        public static Instant EndOfQ1(int year) => EndOfDay(year, 3, 31);
        public static Instant EndOfQ2(int year) => EndOfDay(year, 6, 30);
        public static Instant EndOfQ3(int year) => EndOfDay(year, 9, 30);
        public static Instant EndOfQ4(int year) => EndOfDay(year, 12, 31);

        static Instant EndOfDay(int year, int month, int day) => Instant.FromUtc(year, month, day, 23, 59, 59);
    }
}
