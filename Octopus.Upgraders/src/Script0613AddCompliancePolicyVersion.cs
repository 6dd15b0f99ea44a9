/*
 * Creates tables for published compliance policy versions and for the version active per policy,
 * then widens the rule slug and adds a version column to EvaluatedCompliancePolicyRule, all in one
 * batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0613AddCompliancePolicyVersion : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // The unique constraint allows one row per PolicySlug and Version pair, while
        // ActiveCompliancePolicyVersion allows one row per PolicySlug. Slug is widened to 210,
        // matching PolicySlug in both new tables. The new Version column is NOT NULL with a named
        // default, so rows already in the table get the default and the add succeeds. DataVersion
        // is a timestamp (rowversion) that SQL Server sets itself on each insert and update.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[CompliancePolicyVersion] (
    [Id] [nvarchar](50) NOT NULL,
    [PolicySlug] [nvarchar](210) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [PublishedDate] [datetimeoffset](7) NOT NULL,
    [GitRef] [nvarchar](500) NOT NULL,
    [GitCommit] [nvarchar](100) NOT NULL,
    [Name] [nvarchar](300) NOT NULL,
    [Description] [nvarchar](max) NULL,
    [ViolationReason] [nvarchar](max) NULL,
    [ViolationAction] [nvarchar](50) NOT NULL,
    [Scope] [nvarchar](max) NOT NULL,
    [Conditions] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL

    CONSTRAINT [PK_CompliancePolicyVersion_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [UQ_CompliancePolicyVersionVersionUniquePerPolicySlug] UNIQUE([PolicySlug],[Version])
);

CREATE TABLE [dbo].[ActiveCompliancePolicyVersion] (
    [Id] [nvarchar](50) NOT NULL,
    [VersionId] [nvarchar](50) NOT NULL,
    [PolicySlug] [nvarchar](210) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [ActivatedDate] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL

    CONSTRAINT [PK_ActiveCompliancePolicyVersion_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [UQ_ActiveCompliancePolicyVersionUniquePolicySlug] UNIQUE([PolicySlug])
);

ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ALTER COLUMN [Slug] [nvarchar](210) NOT NULL;
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [Version] [nvarchar](255) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_Version] DEFAULT '';");
    }
}
