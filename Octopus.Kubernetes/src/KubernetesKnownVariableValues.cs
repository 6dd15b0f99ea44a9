/*
 * Holds the fixed string values a Kubernetes action accepts as its Git credentials type.
 */
using System;

namespace Octopus.Kubernetes
{
    public static class KubernetesKnownVariableValues
    {
        public static class Action
        {
            public static class Kubernetes
            {
                public static class GitCredentialsTypes
                {
                    public const string Library = "Library";
                    public const string Anonymous = "Anonymous";

                    /// <summary>
                    /// All holds both values, Library first, for code that must check or offer
                    /// every allowed type.
                    /// </summary>
                    public static readonly string[] All = [Library, Anonymous];
                }
            }
        }
    }
}
