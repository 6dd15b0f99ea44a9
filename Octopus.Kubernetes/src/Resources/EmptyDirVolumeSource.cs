using System;
namespace Octopus.Kubernetes.Resources
{
    /// <summary>
    /// Unlike most fields, the medium is trimmed but never turned into null, so an empty string is
    /// kept.
    /// </summary>
    class EmptyDirVolumeSource
    {
        private string? medium;

        /// <summary>
        /// What type of storage medium should back this directory.
        /// The default is "" which means to use the node's default medium.
        /// Must be an empty string (default) or Memory
        /// </summary>
        public string? Medium
        {
            get => medium.GetTrimmedField();
            set => medium = value;
        }
    }
}
