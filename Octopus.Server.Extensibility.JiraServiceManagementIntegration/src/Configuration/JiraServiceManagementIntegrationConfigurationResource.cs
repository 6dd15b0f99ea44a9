/*
 * Describes the integration's settings as exposed through the API. Descriptions and display names
 * set how each field is shown, and the connectivity check attribute names the fields sent to the
 * test route. ModifyModel reads these objects back into the stored configuration.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

[Description("Integrate Jira Service Management Change Requests into your deployments. [Learn more](https://oc.to/JiraServiceManagementIntegration).")]
public class JiraServiceManagementIntegrationConfigurationResource : ExtensionConfigurationResource
{
    [Description(
        "If enabled, you can turn on change control on your **projects** and **environments** so that certain deployments require an approved Jira Service Management Change Request.")]
    [DisplayName("Enabled")]
    public bool IsEnabled { get; set; }

    [Description("If enabled, customer visible comments will be added to the linked issue at start/end of deployment.")]
    [DisplayName("Customer Comments Enabled")]
    [Required]
    public bool WorkNotesIsEnabled { get; set; }

    [Description("Connect your Octopus instance to one or more Jira Service Management instances")]
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
    [DisplayName("Connection")]
    [ReadOnly(true)]
    
    public List<JiraServiceManagementIntegrationConnectionResource> Connections { get; } = new();
}

public class JiraServiceManagementIntegrationConnectionResource
{   
    /// <summary>
    /// Null marks a new connection, and the mapper then gives it a generated id.
    /// </summary>
    public string? Id { get; set; }

    [Description("Enter a name for this connection")]
    [DisplayName("Jira Service Management Connection Name")]
    [Required]
    public string ConnectionName { get; set; }
    
    /// <summary>
    /// This field is not marked Required. A missing value is stored as an empty string, and client
    /// creation then fails when it builds the Uri.
    /// </summary>
    [Description("Enter the base url of your Jira Service Management instance.")]
    [DisplayName("Jira Service Management Base Url")]
    public string BaseUrl { get; set; }
    
    [Description("Enter the username (email address) used to authenticate with Jira Service Management.")]
    [DisplayName("Jira Service Management Username")]
    public string Username { get; set; }
    
    /// <summary>
    /// The connectivity check sends BaseUrl, Token, Username and Id to the connectivity-test route.
    /// </summary>
    [Description("Enter the API token for your Jira Service Management account.")]
    [DisplayName("Jira Service Management user token")]
    [AllowConnectivityCheck("Jira Service Management connectivity", "/api/jiraservicemanagement-integration/connectivity-test", nameof(BaseUrl), nameof(Token), nameof(Username), nameof(Id))]
    public SensitiveValue Token { get; set; }
}
