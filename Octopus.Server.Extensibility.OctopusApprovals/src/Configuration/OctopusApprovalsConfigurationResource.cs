/*
 * Extends the base extension configuration resource with a single on/off flag for these approvals.
 */
using System.ComponentModel;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    /// <summary>
    /// Shown as the settings description for this extension.
    /// </summary>
    [Description("Integrate Octopus Approvals into your deployments. [Learn more](https://docs.example/approvals).")]
    public class OctopusApprovalsConfigurationResource : ExtensionConfigurationResource
    {
        /// <summary>
        /// The attribute gives this flag the display name Enabled in place of the property name
        /// IsEnabled.
        /// </summary>
        [DisplayName("Enabled")]
        public bool IsEnabled { get; set; }
    }
}
