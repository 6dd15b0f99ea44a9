/*
 * Moves the Azure DevOps issue tracker settings out of the single-connection
 * 'issuetracker-azuredevops' row of ExtensionConfiguration. It builds a new
 * 'issuetracker-azuredevops-v2' row whose JSON holds a Connections array, then deletes the old
 * row. All of this runs as one SQL batch, and the export set is left unchanged.
 */
using Octopus.Upgraders.ExportSet;
using System;
using Octopus.Core.Initialization;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0312AzureDevopsIssueTrackerMultiConnections : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {

        // The string is both verbatim and interpolated: each doubled quote becomes one quote, and
        // each doubled brace becomes one brace. The GUID is formatted with N, giving 32 hex digits
        // without hyphens, and C# fills it in once when it builds the string. A missing token or
        // prefix becomes the JSON literal null, and a missing IsEnabled becomes false. If BaseUrl
        // is missing, including when the old row is absent, the result has an empty Connections
        // list and IsEnabled false. Example: a BaseUrl with no token and IsEnabled true gives one
        // connection with PersonalAccessToken null.
        commandExecutor.ExecuteNonQuery(@$"
DECLARE @BaseUrl NVARCHAR(300);
DECLARE @Token NVARCHAR(300);
DECLARE @Prefix NVARCHAR(300);
DECLARE @Enabled NVARCHAR(10);
DECLARE @json NVARCHAR(MAX);

SELECT @BaseUrl = JSON_VALUE([JSON], '$.BaseUrl'),
       @Token = JSON_VALUE([JSON], '$.PersonalAccessToken'),
       @Prefix = JSON_VALUE([JSON], '$.ReleaseNoteOptions.ReleaseNotePrefix'),
       @Enabled = JSON_VALUE([JSON], '$.IsEnabled')
FROM [dbo].[ExtensionConfiguration]
WHERE [Id] = 'issuetracker-azuredevops';

IF @BaseUrl IS NOT NULL
    SET @BaseUrl = '""' + @BaseUrl + '""';

IF @Token IS NOT NULL
    SET @Token = '""' + @Token + '""';
ELSE
    SET @Token = 'null';

IF @Prefix IS NOT NULL
    SET @Prefix = '""' + @Prefix + '""';
ELSE
    SET @Prefix = 'null';

IF @Enabled IS NULL
    SET @Enabled = 'false';

IF @BaseUrl IS NOT NULL
    SET @json = '{{""Connections"": [{{""Id"": ""{Guid.NewGuid():N}"", ""BaseUrl"": ' + @BaseUrl + ', ""PersonalAccessToken"": ' + @Token +
                              ', ""ReleaseNoteOptions"": {{""ReleaseNotePrefix"": ' + @Prefix +
                              '}}}}],""Name"": ""AzureDevOps"",""ExtensionAuthor"": ""Octopus Deploy"",""ConfigurationSchemaVersion"": ""1.0"",""IsEnabled"": ' +
                              @Enabled + ',""Id"": ""issuetracker-azuredevops-v2""}}';
ELSE
    SET @json = '{{""Connections"": [],""Name"": ""AzureDevOps"",""ExtensionAuthor"": ""Octopus Deploy"",""ConfigurationSchemaVersion"": ""1.0"",""IsEnabled"": false,""Id"": ""issuetracker-azuredevops-v2""}}';

INSERT INTO [dbo].[ExtensionConfiguration] ([Id], [Name], [ExtensionAuthor], [JSON])
VALUES ('issuetracker-azuredevops-v2', 'AzureDevOps', 'Octopus Deploy', @json);

DELETE FROM dbo.ExtensionConfiguration
WHERE [Id] = 'issuetracker-azuredevops';
");
    }
}
