/*
 * Reads environment variables and converts them to a value type, string or TimeSpan, treating
 * unset, empty or whitespace-only values as absent and letting conversion errors surface as
 * exceptions.
 */
using System;

namespace Octopus.FeatureToggles
{
    static class EnvironmentVariables
    {
        public static T? TryGet<T>(string key) where T: struct
        {
            var value = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrWhiteSpace(value))
                return null;
            
            // Convert.ChangeType throws FormatException or InvalidCastException when the text
            // can't convert; for bool only "true" or "false" in any case is accepted, so "1"
            // throws rather than returning null.
            return (T)Convert.ChangeType(value, typeof(T));
        }
        
        /// <summary>
        /// Same lookup as above, but reports presence through the return value; value is null
        /// exactly when false is returned.
        /// </summary>
        public static bool TryGet<T>(string key, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out T? value) where T : struct
        {
            var rawValue = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                value = null;
                return false;
            }

            value = (T)Convert.ChangeType(rawValue, typeof(T));
            return true;
        }
        
        /// <summary>
        /// Falls back to defaultValue only when the variable is missing or blank; a present but
        /// malformed value still throws.
        /// </summary>
        public static T TryGetOrDefault<T>(string key, T defaultValue) where T: struct
        {
            var value = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            
            return (T)Convert.ChangeType(value, typeof(T));
        }
        
        public static string TryGetOrDefault(string key, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            
            // Returns the raw text untrimmed, so surrounding spaces are kept.
            return value;
        }
        
        /// <summary>
        /// target selects which store is read: Process, User or Machine.
        /// </summary>
        public static T? TryGet<T>(string key, EnvironmentVariableTarget target) where T: struct
        {
            var value = Environment.GetEnvironmentVariable(key, target);
            if (string.IsNullOrWhiteSpace(value))
                return null;
            
            return (T)Convert.ChangeType(value, typeof(T));
        }
        
        public static TimeSpan TryGetTimeSpanOrDefault(string environmentVariableName, TimeSpan defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(environmentVariableName);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            
            // A bare "30" parses as 30 days, "00:05:00" as five minutes, and invalid text throws
            // FormatException instead of returning defaultValue.
            return TimeSpan.Parse(value);
        }
    }
}
