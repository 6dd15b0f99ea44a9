using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Creates the manifest table and enforces uniqueness over a hash of its identifying columns rather
/// than over the columns themselves.
/// </summary>
public class Script0491CreateKubernetesResourceManifestTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // The nvarchar(253) widths give wide keys. A composite unique index over nine such columns
        // would likely exceed the SQL Server index key size limit, so a hash is used instead.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[KubernetesResourceManifest] (
    [Id] nvarchar(50) NOT NULL CONSTRAINT [PK_KubernetesResourceManifest_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] nvarchar(50) NOT NULL,
    [ProjectId] nvarchar(50) NOT NULL,
    [EnvironmentId] nvarchar(50) NOT NULL,
    [TenantId] nvarchar(50) NULL,
    [DeploymentId] nvarchar(50) NOT NULL,
    [MachineId] nvarchar(50) NOT NULL,
    [DeploymentActionSlug] nvarchar(210) NOT NULL,
    [Name] nvarchar(253) NOT NULL,
    [KubernetesNamespace] nvarchar(253) NULL,
    [GroupVersionKind_Group] nvarchar(253) NOT NULL,
    [GroupVersionKind_Version] nvarchar(253) NOT NULL,
    [GroupVersionKind_Kind] nvarchar(253) NOT NULL
)");

        // We need to have a SHA2_256 hash that we are able to apply onto the constraint. According to the SQL Server
        // documentation on CONCAT:
        // https://learn.microsoft.com/en-us/sql/t-sql/functions/concat-transact-sql?view=sql-server-ver16
        //    Implicit conversion of the arguments happens as follows according to datatype:
        //    - With numeric types, the value gets implicitly converted to varchar(n), and the decimal point (.)
        //    and sign (+ or -) are retained.
        // The documentation for the Null argument values state:
        //    - If all arguments have a null value, CONCAT() evaluates to '' (an empty string of type
        //    varchar(1)).
        //    - If some of the arguments in the function call are NULL, CONCAT() evaluates as an empty
        //    string of type varchar (1) for those arguments.
        // Casting to BINARY(32) this says that 'The result is binary_type, up to 8,000 bytes long.' in
        // reference to the binary_type argument for the HASHBYTES method. Thus, we will just say BINARY(32) as
        // SHA2_256 has a 32-byte hash.
        commandExecutor.ExecuteNonQuery(
            @"ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD [HashColumn] AS CAST(HASHBYTES('SHA2_256',
                                 CONCAT(
                                         [SpaceId], '|',
                                         [DeploymentId], '|',
                                         [MachineId], '|',
                                         [DeploymentActionSlug], '|',
                                         [Name], '|',
                                         [KubernetesNamespace], '|',
                                         [GroupVersionKind_Group], '|',
                                         [GroupVersionKind_Version], '|',
                                         [GroupVersionKind_Kind], '|'
                                 )
                       ) AS BINARY(32)) PERSISTED;");

        // The unique constraint can only be placed on the computed column because it is PERSISTED
        // and deterministic. ProjectId, EnvironmentId and TenantId are not in the hash, so two
        // rows differing only in those columns collide.
        commandExecutor.ExecuteNonQuery(
            @"ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD CONSTRAINT
    [UQ_KubernetesResourceManifestUniqueHashColumn] UNIQUE ([HashColumn])");
    }
}
