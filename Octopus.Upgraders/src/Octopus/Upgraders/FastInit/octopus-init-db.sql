-- The schema that the upgrade scripts create: the schema statements they issue, in the order they
-- run, each its own batch. Tables that a later script drops and no other
-- statement names meanwhile are left out.
ALTER TABLE dbo.[Subscription]
ADD [DataVersion] ROWVERSION NOT NULL

CREATE NONCLUSTERED INDEX IX_Subscription_DataVersion ON dbo.[Subscription] ([DataVersion])
GO
DROP INDEX [IX_EventRelatedDocument_EventId] ON [dbo].[EventRelatedDocument]
GO
DROP INDEX [IX_EventRelatedDocument_RelatedDocumentId] ON [dbo].[EventRelatedDocument]
GO
ALTER TABLE [dbo].[EventRelatedDocument] DROP CONSTRAINT [FK_EventRelatedDocument_EventId]
GO
EXEC sp_rename 'PK_EventRelatedDocument', 'PK_EventRelatedDocument_Old', 'OBJECT'
GO
EXEC sp_rename '[dbo].[EventRelatedDocument]', 'EventRelatedDocument_Old', 'OBJECT'
GO
CREATE TABLE [dbo].[EventRelatedDocument] (
            [Id] [int] IDENTITY(1,1) NOT NULL,
            [RelatedDocumentId] [nvarchar](250) NOT NULL,
            [EventId] [nvarchar](50) NOT NULL,
            [RelatedDocumentIdPrefix] [nvarchar](250) NOT NULL,
            CONSTRAINT [PK_EventRelatedDocument] PRIMARY KEY CLUSTERED ([Id] ASC)
            )
GO
DROP TABLE [dbo].[EventRelatedDocument_Old]
GO
ALTER TABLE [dbo].[EventRelatedDocument]  WITH CHECK ADD CONSTRAINT [FK_EventRelatedDocument_EventId] FOREIGN KEY([EventId])
            REFERENCES [dbo].[Event] ([Id])
            ON DELETE CASCADE
GO
ALTER TABLE [dbo].[EventRelatedDocument] CHECK CONSTRAINT [FK_EventRelatedDocument_EventId]
GO
CREATE NONCLUSTERED INDEX [IX_EventRelatedDocument_RelatedDocumentId] ON [dbo].[EventRelatedDocument]
                ( [RelatedDocumentId] ASC )
            INCLUDE([EventId])
GO
CREATE TABLE [dbo].GitEntityStash (
                [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_GitEntityStash_Id] PRIMARY KEY CLUSTERED,
            [ProjectId] nvarchar(50) NOT NULL CONSTRAINT [FK_GitEntityStash_ProjectId] FOREIGN KEY(ProjectId) REFERENCES [dbo].Project ([Id]) ON DELETE CASCADE,
            [OclFileName] NVARCHAR(30) NOT NULL,
            [SpaceId] nvarchar(50) NOT NULL,
                JSONBlob varbinary(max) NOT NULL
                )

            ALTER TABLE [dbo].GitEntityStash ADD CONSTRAINT [UQ_GitEntityStash] UNIQUE([ProjectId], OclFileName)
GO
IF OBJECT_ID('[dbo].[TenantProject]', 'V') IS NOT NULL
BEGIN
    DROP VIEW [dbo].[TenantProject]
END
GO
CREATE TABLE [dbo].RunbookRunRelatedMachine (
                    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_RunbookRunRelatedMachine_Id] PRIMARY KEY CLUSTERED,
                    [RunbookRunId] nvarchar(50) NOT NULL CONSTRAINT [FK_RunbookRunRelatedMachine_RunbookRunId] FOREIGN KEY(RunbookRunId) REFERENCES [dbo].RunbookRun ([Id]) ON DELETE CASCADE,
                    [MachineId] NVARCHAR(50) NOT NULL
                    )

                CREATE NONCLUSTERED INDEX [IX_RunbookRunRelatedMachine_RunbookRun_Machine] ON [dbo].[RunbookRunRelatedMachine]
                (
	                [MachineId] ASC
                ) INCLUDE ([RunbookRunId])
GO
CREATE TABLE [dbo].[MessageBusEvent] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    [PayloadType] [nvarchar](200) NOT NULL,
                    [Created] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_MessageBusEvent_Id] PRIMARY KEY NONCLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE CLUSTERED INDEX [IX_MessageBusEvent_SequenceNumber] ON [dbo].[MessageBusEvent]
                (
	                [SequenceNumber] ASC
                )
GO
CREATE TABLE [dbo].[MessageBusCursor] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SequenceNumber] [bigint] NOT NULL,
                    [ConsumerGroupId] [nvarchar](200) NOT NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_MessageBusCursor_Id] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [UQ_MessageBusCursor_ConsumerGroupIdUnique] UNIQUE([ConsumerGroupId])
                )

                CREATE NONCLUSTERED INDEX [IX_MessageBusCursor_ConsumerGroupId] ON [dbo].[MessageBusCursor]
                (
	                [ConsumerGroupId] ASC
                )
GO
DROP INDEX IF EXISTS [IX_EventRelatedDocument_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]
GO
CREATE NONCLUSTERED INDEX [IX_EventRelatedDocument_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]
                (
                [RelatedDocumentIdPrefix]
                ) INCLUDE ([RelatedDocumentId], [EventId])
GO
DROP INDEX IF EXISTS [IX_EventRelatedDocument_EventId_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]
GO
CREATE NONCLUSTERED INDEX [IX_EventRelatedDocument_EventId_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]
                (
                [EventId],
            [RelatedDocumentIdPrefix]
            ) INCLUDE ([RelatedDocumentId])
GO
DROP INDEX IF EXISTS [IX_EventRelatedDocument_EventId] ON [dbo].[EventRelatedDocument]
GO
ALTER TABLE dbo.Project ADD
	LastModified datetimeoffset(7) NOT NULL CONSTRAINT DF_Project_LastModified DEFAULT '0001-01-01'
GO
CREATE TABLE [dbo].[Blob] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [ExtensionId] [nvarchar](260) NOT NULL,
    [BlobId] [nvarchar](260) NOT NULL,
    [Blob] [varbinary](max) NOT NULL,
    CONSTRAINT [PK_Blob_Id] PRIMARY KEY NONCLUSTERED
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
CREATE CLUSTERED INDEX [IX_Blob_BlobId] ON [dbo].[Blob]
(
    [ExtensionId] ASC,
    [BlobId] ASC
)
GO
IF EXISTS(
  SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
  WHERE [TABLE_SCHEMA] = 'dbo' AND [TABLE_NAME] = 'Release' AND [COLUMN_NAME] = 'LifecycleId')
BEGIN
  ALTER TABLE [Release] DROP COLUMN [LifecycleId]
END
GO
ALTER TABLE dbo.ServerTask ADD
	LastModified datetimeoffset(7) NOT NULL CONSTRAINT DF_ServerTask_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE dbo.ServerTask ADD
	BusinessProcessState NVARCHAR(10) NOT NULL CONSTRAINT DF_ServerTask_BusinessProcessState DEFAULT 'InProgress'
GO
CREATE NONCLUSTERED INDEX [IX_ServerTask_BusinessProcess] ON [dbo].[ServerTask]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
DROP INDEX [dbo].[Blob].[IX_Blob_BlobId]

ALTER TABLE [dbo].[Blob] ALTER COLUMN [BlobId] [nvarchar](50) NOT NULL
ALTER TABLE [dbo].[Blob] ALTER COLUMN [ExtensionId] [nvarchar](50) NOT NULL

CREATE UNIQUE CLUSTERED INDEX [IX_Blob_BlobId] ON [dbo].[Blob]
(
    [ExtensionId] ASC,
    [BlobId] ASC
)
GO
ALTER TABLE [dbo].[BuildInformation] ALTER COLUMN PackageId nvarchar(2000) NOT NULL
GO
DROP INDEX IF EXISTS [IX_ServerTask_BusinessProcess] ON [dbo].[ServerTask]
GO
CREATE NONCLUSTERED INDEX [IX_ServerTask_BusinessProcess] ON [dbo].[ServerTask]
(
    [SpaceId] ASC,
	[LastModified] ASC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
CREATE TABLE [dbo].[StepPackage] (
    [Id] [nvarchar](511) NOT NULL,
    [StepId] [nvarchar](255) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [ZipArchive] [varbinary](max) NOT NULL,
    CONSTRAINT [PK_StepPackage_Id] PRIMARY KEY CLUSTERED
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
GO
ALTER TABLE [dbo].[GitEntityStash] DROP FK_GitEntityStash_ProjectId
GO
ALTER TABLE [dbo].[GitEntityStash] ADD [ServerVersion] INT NULL
GO
ALTER TABLE [dbo].[GitEntityStash] ALTER COLUMN [ServerVersion] INT NOT NULL
GO
ALTER TABLE [dbo].[Space] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Space_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE dbo.ServerTask ADD
	ServerTaskType NVARCHAR(50) NOT NULL CONSTRAINT DF_ServerTask_ServerTaskType DEFAULT 'ServerTask'
GO
ALTER TABLE [dbo].[Space] DROP CONSTRAINT [UQ_SpaceNameUnique]
GO
ALTER TABLE [dbo].[Space]
ALTER COLUMN [Name] nvarchar(20) NULL
GO
ALTER TABLE [dbo].[Space]
ADD [IsPrivate] bit NOT NULL
CONSTRAINT DF_SpaceIsPrivate DEFAULT 0
GO
ALTER TABLE [dbo].[Team] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Team_LastModified DEFAULT '0001-01-01'
GO
CREATE TABLE [dbo].[GitCredential] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitCredential_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_GitCredential_SpaceId] ON [dbo].[GitCredential]
(
	[SpaceId] ASC
)

ALTER TABLE [dbo].[GitCredential] ADD  CONSTRAINT [UQ_GitCredentialUniqueNamePerSpace] UNIQUE NONCLUSTERED
(
	[Name] ASC,
	[SpaceId] ASC
)
GO
CREATE TABLE [dbo].[DynamicInfrastructureLifecycle] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_DynamicInfrastructureLifecycle_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_DynamicInfrastructureLifecycle_Id] PRIMARY KEY CLUSTERED
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)

CREATE NONCLUSTERED INDEX [IX_DynamicInfrastructureLifecycle_BusinessProcess] ON [dbo].[DynamicInfrastructureLifecycle]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
alter table [dbo].[StepPackage]
    add Metadata nvarchar(max)  not null CONSTRAINT [DF_StepPackage_Metadata] DEFAULT (N'')
GO
ALTER TABLE [dbo].[User] ADD [DataVersion] ROWVERSION NOT NULL
GO
CREATE NONCLUSTERED INDEX IX_User_DataVersion ON [dbo].[User] ([DataVersion])
GO
ALTER TABLE [dbo].[Space]
ADD [PrivateSpaceOwner] nvarchar(50)
GO
alter table [dbo].[Account] add Slug nvarchar(210);
                alter table [dbo].[Channel] add Slug nvarchar(210);
                alter table [dbo].[DeploymentEnvironment] add Slug nvarchar(210);
                alter table [dbo].[Feed] add Slug nvarchar(210);
                alter table [dbo].[Lifecycle] add Slug nvarchar(210);
                alter table [dbo].[Team] add Slug nvarchar(210);
                alter table [dbo].[WorkerPool] add Slug nvarchar(210);
                alter table [dbo].[Machine] add Slug nvarchar(210);
GO
alter table [dbo].[Account] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[DeploymentEnvironment] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Feed] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Lifecycle] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Team] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[WorkerPool] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Machine] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Channel] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Account] add constraint UQ_AccountSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Channel] add constraint UQ_ChannelSlugUnique unique nonclustered ([SpaceId], [ProjectId], [Slug]);
                alter table [dbo].[DeploymentEnvironment] add constraint UQ_DeploymentEnvironmentSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Feed] add constraint UQ_FeedSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Lifecycle] add constraint UQ_LifecycleSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Team] add constraint UQ_TeamSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[WorkerPool] add constraint UQ_WorkerPoolSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Machine] add constraint UQ_MachineSlugUnique unique nonclustered ([SpaceId], [Slug]);
GO
CREATE TABLE [dbo].[DeploymentApproval] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentApproval_Id] PRIMARY KEY CLUSTERED,
    [EnvironmentId] [nvarchar](50) NOT NULL ,
    [ReleaseId] [nvarchar](50) NOT NULL,
    [ApprovalId] [nvarchar](120) NOT NULL,
    [DeploymentId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
    CONSTRAINT [UQ_DeploymentApproval_DeploymentId] UNIQUE([DeploymentId])
)
CREATE NONCLUSTERED INDEX [IX_DeploymentApproval_Deployment] ON [dbo].[DeploymentApproval]
(
	[LastModified] DESC,
	[EnvironmentId] ASC,
    [ReleaseId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
ALTER TABLE [dbo].[User] ADD
	[Created] datetimeoffset(7) NOT NULL CONSTRAINT DF_User_Created DEFAULT ''
GO
CREATE TABLE [dbo].[DeploymentTargetMetadataInspection] (
    [Id] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [DeploymentTargetId] [nvarchar](50) NOT NULL,
    [DeploymentTargetMetadata] [nvarchar](max),
    [CapturedAt] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_DeploymentTargetMetadataInspection_Id] PRIMARY KEY CLUSTERED
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)

CREATE NONCLUSTERED INDEX [IX_DeploymentTargetMetadataInspection_CapturedAt] ON [dbo].[DeploymentTargetMetadataInspection]
(
	[CapturedAt] ASC
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
CREATE TABLE [dbo].[InsightsWorkspace] (
                    [Id] [nvarchar](50) NOT NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [Description] [nvarchar](1000) NULL,
                    [SpaceId] [nvarchar](50) NOT NULL,
                    [ProjectIds] [nvarchar](max) NULL,
                    [TenantMode] [nvarchar](30) NOT NULL,
                    [TenantTagIds] [nvarchar](max) NULL,
                    [TenantIds] [nvarchar](max) NULL,
                    [TimeZone] [nvarchar](50) NOT NULL,
                    [LogoAttachmentKey] [nvarchar](50) NULL,
                    [LogoAttachmentMimeType] [nvarchar](50) NULL,
                    [IconId] [nvarchar](50) NULL,
                    [IconColor] [nvarchar](50) NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    CONSTRAINT [PK_InsightsWorkspace_Id] PRIMARY KEY NONCLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE CLUSTERED INDEX [IX_InsightsWorkspace_SpaceId] ON [dbo].[InsightsWorkspace]
                (
                    [SpaceId] ASC
                )

                ALTER TABLE [dbo].[InsightsWorkspace] ADD CONSTRAINT [UQ_InsightsWorkspaceUniqueNamePerSpace] UNIQUE
                (
                    [SpaceId],
	                [Name]
                )
GO
CREATE SCHEMA Insights AUTHORIZATION dbo
GO
create table Insights.Deployment
                (
                  Id              nvarchar(50)      not null,
                  SpaceId         nvarchar(50)      not null,
                  ProjectId       nvarchar(50)      not null,
                  EnvironmentId   nvarchar(50)      not null,
                  ReleaseId       nvarchar(150)     not null,
                  TaskState       nvarchar(50)      not null,
                  CompletedTime   datetimeoffset(7) not null,
                  HadGuidedFailure bit              not null,
                  ChannelId       nvarchar(50)      not null,
                  TenantId        nvarchar(50)      null,
                  constraint PK_Deployment_Id primary key nonclustered ( Id asc )
                )
GO
create clustered index IX_InsightsDeployment_Index on Insights.Deployment (CompletedTime, SpaceId, ProjectId, EnvironmentId)
GO
create table Insights.Release
                (
                  Id              nvarchar(150)     not null,
                  SpaceId         nvarchar(50)      not null,
                  ProjectId       nvarchar(50)      not null,
                  ChannelId       nvarchar(50)      not null,
                  Assembled       datetimeoffset(7) not null,
                  Version         nvarchar(100)     not null,
                  constraint PK_Release_Id primary key nonclustered ( Id asc )
                )
GO
create clustered index IX_InsightsRelease_Index on Insights.Release (SpaceId, ProjectId)
GO
ALTER TABLE Interruption ADD Type nvarchar(50) NULL
GO
ALTER TABLE Interruption ALTER COLUMN Type nvarchar(50) NOT NULL
GO
ALTER TABLE [DeploymentApproval] ADD
    [ServerTaskId] [nvarchar](50) NULL,
    [ApprovalProviderId] [nvarchar](15) NULL
GO
DROP INDEX [IX_DeploymentApproval_Deployment] ON [DeploymentApproval]
ALTER TABLE [DeploymentApproval] DROP
    CONSTRAINT [UQ_DeploymentApproval_DeploymentId],
    COLUMN [EnvironmentId], [DeploymentId], [ReleaseId]
ALTER TABLE [DeploymentApproval]
    ALTER COLUMN [ServerTaskId] [nvarchar](50) NOT NULL
ALTER TABLE [DeploymentApproval]
    ALTER COLUMN [ApprovalProviderId] [nvarchar](15) NOT NULL
ALTER TABLE [DeploymentApproval] ADD
    CONSTRAINT [UQ_ServerTaskApproval_ServerTaskApprovalProvider] UNIQUE([ServerTaskId],[ApprovalProviderId])
GO
sp_rename 'DeploymentApproval.PK_DeploymentApproval_Id', PK_ServerTaskApproval_Id, 'INDEX'
GO
sp_rename 'DeploymentApproval', 'ServerTaskApproval'
GO
ALTER TABLE [dbo].[DeploymentTargetMetadataInspection]
ADD [ProcessedAt] [datetimeoffset](7) NULL
GO
alter table [dbo].[Runbook] add Slug nvarchar(210);
GO
alter table [dbo].[Runbook] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Runbook] add constraint UQ_RunbookSlugUnique unique nonclustered ([SpaceId], [ProjectId], [Slug]);
GO
ALTER TABLE [dbo].[Space]
ALTER COLUMN [Name] nvarchar(20) NOT NULL
GO
ALTER TABLE [dbo].[Space]
ADD CONSTRAINT [UQ_SpaceNameUnique] UNIQUE([Name])
GO
ALTER TABLE [ServerTaskApproval]
ADD [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_ServerTaskApproval_BusinessProcessState DEFAULT 'InProgress'
GO
ALTER TABLE dbo.DeploymentEnvironment
ADD [Type] nvarchar(50) NOT NULL CONSTRAINT DF_DeploymentEnvironment_Type DEFAULT 'Static'

ALTER TABLE dbo.DeploymentEnvironment DROP CONSTRAINT DF_DeploymentEnvironment_Type
GO
ALTER TABLE Insights.Release
					ADD Major INT NOT NULL CONSTRAINT DF_Release_Major DEFAULT (0),
						Minor INT NOT NULL CONSTRAINT DF_Release_Minor DEFAULT (0),
						Patch INT NOT NULL CONSTRAINT DF_Release_Patch DEFAULT (0);
				ALTER TABLE Insights.Release DROP CONSTRAINT DF_Release_Major, DF_Release_Minor, DF_Release_Patch;
GO
EXEC sp_rename 'InsightsWorkspace', 'InsightsReport'
                EXEC sp_rename 'PK_InsightsWorkspace_Id', 'PK_InsightsReport_Id'
                EXEC sp_rename 'InsightsReport.IX_InsightsWorkspace_SpaceId', 'IX_InsightsReport_SpaceId'
                EXEC sp_rename 'UQ_InsightsWorkspaceUniqueNamePerSpace', 'UQ_InsightsReportUniqueNamePerSpace'
GO
ALTER TABLE dbo.InsightsReport
ADD [ProjectGroupIds] [nvarchar](max) NULL
GO
CREATE FUNCTION [dbo].[GenerateSlug]
(
    @str VARCHAR(100)
)
RETURNS VARCHAR(100)
AS
BEGIN
DECLARE @IncorrectCharLoc SMALLINT
SET @str = LOWER(@str)
SET @IncorrectCharLoc = PATINDEX('%[^0-9a-z ]%',@str)
WHILE @IncorrectCharLoc > 0
BEGIN
SET @str = STUFF(@str,@IncorrectCharLoc,1,'')
SET @IncorrectCharLoc = PATINDEX('%[^0-9a-z ]%',@str)
END
SET @str = REPLACE(@str,' ','-')
RETURN @str
END
GO
ALTER TABLE dbo.Space
	DROP CONSTRAINT DF_Space_LastModified

ALTER TABLE dbo.Space
	DROP CONSTRAINT DF_SpaceIsPrivate

CREATE TABLE dbo.Tmp_Space
	(
	Id nvarchar(50) NOT NULL,
	Name nvarchar(20) NOT NULL,
	Slug nvarchar(20) NOT NULL,
	IsDefault bit NOT NULL,
	JSON nvarchar(MAX) NOT NULL,
	TaskQueueStopped bit NOT NULL,
	DataVersion timestamp NOT NULL,
	LastModified datetimeoffset(7) NOT NULL,
	IsPrivate bit NOT NULL,
	PrivateSpaceOwner nvarchar(50) NULL
	)  ON [PRIMARY]
	 TEXTIMAGE_ON [PRIMARY]

ALTER TABLE dbo.Tmp_Space SET (LOCK_ESCALATION = TABLE)

ALTER TABLE dbo.Tmp_Space ADD CONSTRAINT
	DF_Space_LastModified DEFAULT '0001-01-01' FOR LastModified

ALTER TABLE dbo.Tmp_Space ADD CONSTRAINT
	DF_SpaceIsPrivate DEFAULT ((0)) FOR IsPrivate

IF EXISTS(SELECT * FROM dbo.Space)
	 EXEC('INSERT INTO dbo.Tmp_Space (Id, Name, Slug, IsDefault, JSON, TaskQueueStopped, LastModified, IsPrivate, PrivateSpaceOwner)
		SELECT Id, Name, dbo.GenerateSlug(Name), IsDefault, JSON, TaskQueueStopped, LastModified, IsPrivate, PrivateSpaceOwner FROM dbo.Space WITH (HOLDLOCK TABLOCKX)')

DROP TABLE dbo.Space

EXECUTE sp_rename N'dbo.Tmp_Space', N'Space', 'OBJECT'
GO
ALTER TABLE dbo.Space ADD CONSTRAINT
	PK_Space_Id PRIMARY KEY CLUSTERED
	(
	Id
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX IX_Space_DataVersion ON dbo.Space
	(
	DataVersion
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

ALTER TABLE dbo.Space ADD CONSTRAINT
	UQ_SpaceNameUnique UNIQUE NONCLUSTERED
	(
	Name
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

ALTER TABLE dbo.Space ADD CONSTRAINT
	UQ_SpaceSlugUnique UNIQUE NONCLUSTERED
	(
	Slug
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
DROP FUNCTION [dbo].[GenerateSlug]
GO
ALTER TABLE Insights.Deployment
					ADD QueueTime datetimeoffset NULL,
						StartTime datetimeoffset NULL
GO
UPDATE Insights.Deployment
				SET QueueTime = IsNull(dh.QueueTime, Insights.Deployment.CompletedTime), -- Use CompletedTime in case it's gone from the history table
				    StartTime = IsNull(dh.StartTime, Insights.Deployment.CompletedTime)
				FROM Insights.Deployment
					LEFT JOIN DeploymentHistory dh on Insights.Deployment.Id = dh.DeploymentId


				ALTER TABLE Insights.Deployment ALTER COLUMN QueueTime datetimeoffset NOT NULL
				ALTER TABLE Insights.Deployment ALTER COLUMN StartTime datetimeoffset NOT NULL
GO
ALTER TABLE dbo.InsightsReport
                ADD ChannelIds nvarchar(max) NULL;
GO
CREATE SCHEMA Dashboard AUTHORIZATION dbo
GO
CREATE TABLE [Dashboard].[ProjectDynamicEnvironmentOverviewReadModel] (
    Id                      nvarchar(50)      not null,
    EnvironmentId           nvarchar(50)      not null,
    ProjectId               nvarchar(50)      not null,
    Created                 datetimeoffset(7) not null,
    DeploymentId            nvarchar(50)      not null,
    SpaceId                 nvarchar(50)      not null,
    ChannelId               nvarchar(50)      not null,
    TenantId                nvarchar(50)      null,
    ReleaseId               nvarchar(150)     not null,
    TaskId                  nvarchar(50)      not null,
    TaskState               nvarchar(50)      not null,
    HasPendingInterruptions bit               not null,
    HasWarningsOrErrors     bit               not null,
    ErrorMessage            nvarchar(max)     null,
    QueueTime               datetimeoffset(7) not null,
    StartTime               datetimeoffset(7) null,
    CompletedTime           datetimeoffset(7) null,
    Version                 nvarchar(100)     not null,
    DataVersion             rowversion        not null,
    constraint PK_ReadModel_Id primary key nonclustered ( Id asc ),
    constraint UC_EnvironmentProject UNIQUE (EnvironmentId,ProjectId)
)
GO
ALTER TABLE EVENT ADD IpAddress VARCHAR(49) NULL
GO
create type [dbo].[PackageIdAndVersion] as table ([PackageId] nvarchar(2000), [Version] nvarchar(350))
GO
CREATE TABLE [dbo].[ProjectIntents] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProjectIntents_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[ProjectIntents]  WITH CHECK ADD  CONSTRAINT [FK_ProjectIntents_ProjectId] FOREIGN KEY([ProjectId])
REFERENCES [dbo].[Project] ([Id])
ON DELETE CASCADE
GO
CREATE TABLE [dbo].[DeploymentCompletion](
    [Id] [nvarchar](50) NOT NULL,
    [SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
    [DeploymentId] [nvarchar](50) NOT NULL,
    [State] [nvarchar](50) NOT NULL,
    [CompletedTime] [datetimeoffset](7) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL
CONSTRAINT [PK_DeploymentCompletion_Id] PRIMARY KEY NONCLUSTERED
(
    [Id] ASC
)
)

CREATE CLUSTERED INDEX [IX_DeploymentCompletion_SequenceNumber] ON [dbo].[DeploymentCompletion]
(
    [SequenceNumber] ASC
)

CREATE NONCLUSTERED INDEX [IX_DeploymentCompletion_DeploymentId] ON [dbo].[DeploymentCompletion]
(
    [DeploymentId] ASC
)
GO
ALTER TABLE [dbo].[MessageBusEvent] ALTER COLUMN [PayloadType] VARCHAR(400)
GO
CREATE SCHEMA DynamicEnvironments AUTHORIZATION dbo
GO
exec sp_rename 'Dashboard.ProjectDynamicEnvironmentOverviewReadModel', 'ProjectDeploymentReadModel'
GO
EXEC sp_rename N'Dashboard.PK_ReadModel_Id', N'PK_ProjectDeploymentReadModel_Id', N'OBJECT'
GO
EXEC sp_rename N'Dashboard.UC_EnvironmentProject', N'UC_ProjectDeploymentReadModel_EnvironmentProject', N'OBJECT'
GO
ALTER SCHEMA DynamicEnvironments TRANSFER Dashboard.ProjectDeploymentReadModel
GO
DROP SCHEMA Dashboard
GO
ALTER TABLE dbo.[Certificate] ADD [ExpirationWarning] NVARCHAR(16) CONSTRAINT [DF__Certificate_ExpirationWarning_Default] DEFAULT ('None') NOT NULL
ALTER TABLE dbo.[Certificate] DROP CONSTRAINT [DF__Certificate_ExpirationWarning_Default]
GO
ALTER TABLE [dbo].[MessageBusCursor] ALTER COLUMN [ConsumerGroupId] NVARCHAR(1000) NOT NULL
GO
ALTER TABLE dbo.[ApiKey] ADD [ExpirationWarning] NVARCHAR(16) CONSTRAINT [DF__ApiKey_ExpirationWarning_Default] DEFAULT ('None') NOT NULL
ALTER TABLE dbo.[ApiKey] DROP CONSTRAINT [DF__ApiKey_ExpirationWarning_Default]
GO
ALTER TABLE dbo.[ApiKey] ADD [DataVersion] ROWVERSION NOT NULL
GO
ALTER TABLE [dbo].[DeploymentEnvironment] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_DeploymentEnvironment_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE [dbo].[Space]
DROP COLUMN [PrivateSpaceOwner]
GO
ALTER TABLE [dbo].[Release] ALTER COLUMN Version nvarchar(349) NOT NULL
GO
ALTER TABLE [dbo].[DeploymentHistory] ALTER COLUMN ReleaseVersion nvarchar(349) NOT NULL
GO
ALTER TABLE Insights.Release ALTER COLUMN Version nvarchar(349) NOT NULL
GO
ALTER TABLE [Release] ADD
    ProvisioningRunbookProcessId NVARCHAR (150),
    DeprovisioningRunbookProcessId NVARCHAR (150);
GO
CREATE TABLE [dbo].[DatabaseMaintenance]
(
	[Id] NVARCHAR(50) CONSTRAINT [PK_DatabaseMaintenance_Id] PRIMARY KEY CLUSTERED,
	[Created] DATETIMEOFFSET(7) NOT NULL,
	[State] NVARCHAR(50) NOT NULL,
	[JSON] NVARCHAR(MAX) NOT NULL,
	[DataVersion] TIMESTAMP NOT NULL
)
GO
alter table [dbo].[Worker] add Slug nvarchar(210);
GO
alter table [dbo].[Worker] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Worker] add constraint UQ_WorkerSlugUnique unique nonclustered ([SpaceId], [Slug]);
GO
CREATE TABLE [dbo].[KubernetesTaskResourceStatus] (
    [Id]            NVARCHAR (50)      NOT NULL,
    [Name]          NVARCHAR (200)     NOT NULL,
    [SpaceId]       NVARCHAR (50)      NOT NULL,
    [TargetId]      NVARCHAR (50)      NOT NULL,
    [ClusterName]   NVARCHAR (200)     NOT NULL,
    [ActionId]      NVARCHAR (50)      NOT NULL,
    [StepName]      NVARCHAR (250)     NOT NULL,
    [TaskId]        NVARCHAR (50)      NOT NULL,
    [Status]        NVARCHAR (50)      NOT NULL,
    [Kind]          NVARCHAR (50)      NOT NULL,
    [UuId]          NVARCHAR (50)      NOT NULL,
    [Namespace]     NVARCHAR (50)      NOT NULL,
    [Data]          NVARCHAR (MAX)     NOT NULL,
    [JSON]          NVARCHAR (MAX)     NOT NULL,
    [LastModified]  DATETIMEOFFSET (7) NOT NULL,
    [DataVersion]   ROWVERSION         NOT NULL,
    CONSTRAINT [PK_KubernetesTaskResourceStatus_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [FK_KubernetesTaskResourceStatus_TaskId] FOREIGN KEY ([TaskId]) REFERENCES [dbo].[ServerTask] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [UQ_KubernetesTaskResourceStatusUniqueness] UNIQUE NONCLUSTERED ([UuId] ASC, [TaskId] ASC, [TargetId] ASC, [ActionId] ASC, [SpaceId] ASC)
)
GO
CREATE NONCLUSTERED INDEX [IX_KubernetesTaskResourceStatus_Index_read]
    ON [dbo].[KubernetesTaskResourceStatus]([TaskId] ASC, [SpaceId] ASC)
GO
DROP INDEX IF EXISTS IX_Deployment_Index ON dbo.Deployment

                    -- Add SpaceId to the start of the index
                    CREATE NONCLUSTERED INDEX IX_Deployment_Index ON dbo.Deployment
                    (
	                    SpaceId ASC,
	                    ReleaseId ASC,
	                    TaskId ASC,
	                    EnvironmentId ASC
                    )
                    INCLUDE (Id, ProjectId, Name, Created)

                    CREATE NONCLUSTERED INDEX IX_ServerTask_SpaceIdName
                    ON dbo.ServerTask (SpaceId, Name)
                    INCLUDE (State,HasPendingInterruptions)

                    CREATE NONCLUSTERED INDEX IX_Interruption_SpaceIdTaskId
                    ON dbo.Interruption (SpaceId,TaskId)

                    CREATE NONCLUSTERED INDEX IX_Interruption_SpaceIdProjectId
                    ON dbo.Interruption (SpaceId,ProjectId)

                    CREATE NONCLUSTERED INDEX IX_Interruption_SpaceIdEnvironmentId
                    ON dbo.Interruption (SpaceId,EnvironmentId)
GO
ALTER TABLE [dbo].[KubernetesTaskResourceStatus]
    ADD [CheckCount] INT NOT NULL CONSTRAINT [DF_KubernetesTaskResourceStatus_CheckCount] DEFAULT 0,
        [Removed]    BIT NOT NULL CONSTRAINT [DF_KubernetesTaskResourceStatus_Removed]    DEFAULT 0;
GO
DROP INDEX IF EXISTS [IX_NuGetPackage_PackageId_SpaceId] ON [dbo].[NuGetPackage]
                CREATE NONCLUSTERED INDEX [IX_NuGetPackage_PackageId_SpaceId] ON [dbo].[NuGetPackage]
                (
                    [PackageId] ASC,
                    [SpaceId] ASC
                ) INCLUDE([VersionMajor], [VersionMinor], [VersionBuild])
GO
ALTER TABLE dbo.Interruption ADD
	LastModified datetimeoffset(7) NOT NULL CONSTRAINT DF_Interruption_LastModified DEFAULT '0001-01-01'
GO
CREATE TABLE [dbo].[DeprecationUsage] (
    [Id]            NVARCHAR (50)      NOT NULL CONSTRAINT [PK_DeprecationUsage_Id] PRIMARY KEY CLUSTERED,
    [Usages]        INT                NOT NULL,
    [LastModified]  DATETIMEOFFSET (7) NOT NULL,
    [DataVersion]   ROWVERSION         NOT NULL
)
GO
CREATE TABLE [dbo].[EventRetentionRun] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_EventRetentionRun_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_EventRetentionRun_Id] PRIMARY KEY CLUSTERED
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)

CREATE NONCLUSTERED INDEX [IX_EventRetentionRun_BusinessProcess] ON [dbo].[EventRetentionRun]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
CREATE TABLE [dbo].[CacheKey] (
    [Id]            NVARCHAR (50)     NOT NULL CONSTRAINT [PK_CacheKey_Id] PRIMARY KEY CLUSTERED,
    [KeyId]         NVARCHAR (50)     NOT NULL,
    [Value]         CHAR (32)         NOT NULL,
    [CreatedAt]     DATETIMEOFFSET (7) NOT NULL
)
GO
CREATE NONCLUSTERED INDEX [IX_CacheKey_Key_CreatedAt] ON [dbo].[CacheKey] (
    [CreatedAt] DESC,
    [KeyId] ASC
)
INCLUDE([Value])
GO
CREATE TABLE [dbo].[DeploymentHistoryNew](
	[DeploymentId] [nvarchar](50) NOT NULL,
	[DeploymentName] [nvarchar](200) NOT NULL,
	[ProjectId] [nvarchar](50) NOT NULL,
	[ProjectName] [nvarchar](200) NOT NULL,
	[ProjectSlug] [nvarchar](210) NOT NULL,
	[EnvironmentId] [nvarchar](50) NOT NULL,
	[EnvironmentName] [nvarchar](200) NOT NULL,
	[ReleaseId] [nvarchar](150) NOT NULL,
	[ReleaseVersion] [nvarchar](349) NOT NULL,
	[TaskId] [nvarchar](50) NOT NULL,
	[TaskState] [nvarchar](50) NOT NULL,
	[Created] [datetimeoffset](7) NOT NULL,
	[QueueTime] [datetimeoffset](7) NOT NULL,
	[StartTime] [datetimeoffset](7) NULL,
	[CompletedTime] [datetimeoffset](7) NULL,
	[DurationSeconds] [int] NULL,
	[DeployedBy] [nvarchar](200) NULL,
	[TenantId] [nvarchar](50) NULL,
	[TenantName] [nvarchar](200) NULL,
	[ChannelId] [nvarchar](50) NULL,
	[ChannelName] [nvarchar](200) NULL,
	[SpaceId] [nvarchar](50) NOT NULL,
 CONSTRAINT [PK_DeploymentHistoryNew_DeploymentId] PRIMARY KEY NONCLUSTERED
(
	[DeploymentId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]


CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_SpaceId] ON [dbo].[DeploymentHistoryNew]
(
	[SpaceId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_ProjectId] ON [dbo].[DeploymentHistoryNew]
(
	[ProjectId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_TenantId] ON [dbo].[DeploymentHistoryNew]
(
	[TenantId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_EnvironmentId] ON [dbo].[DeploymentHistoryNew]
(
	[EnvironmentId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_DeploymentHistoryNew_ReleaseId] ON [dbo].[DeploymentHistoryNew]
(
	[ReleaseId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE CLUSTERED INDEX [IX_DeploymentHistoryNew_StartTime] ON [dbo].[DeploymentHistoryNew]
(
	[StartTime] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
ALTER VIEW [dbo].[Release_WithDeploymentProcess]
	AS
	SELECT
		[Release].[Id] as Release_Id
		,[Release].[Version] as Release_Version
		,[Release].[Assembled] as Release_Assembled
		,[Release].[ProjectId] as Release_ProjectId
		,[Release].[ChannelId] as Release_ChannelId
		,[Release].[ProjectVariableSetSnapshotId] as Release_ProjectVariableSetSnapshotId
		,[Release].[ProjectDeploymentProcessSnapshotId] as Release_ProjectDeploymentProcessSnapshotId
		,[Release].[JSON] as Release_JSON
		,[Release].[SpaceId] as Release_SpaceId
		,DP.[Id] as DeploymentProcess_Id
		,DP.[OwnerId] as DeploymentProcess_OwnerId
		,DP.[IsFrozen] as DeploymentProcess_IsFrozen
		,DP.[Version] as DeploymentProcess_Version
		,DP.[JSON] as DeploymentProcess_JSON
		,DP.[SpaceId] AS DeploymentProcess_SpaceId
		,Project.[Name] AS Project_Name
	  FROM [dbo].[Release] as Release
	  INNER JOIN [dbo].[DeploymentProcess] as DP on DP.[Id] = [Release].[ProjectDeploymentProcessSnapshotId]
	  INNER JOIN [dbo].[Project] as Project on Project.[Id] = [Release].[ProjectId]
GO
ALTER TABLE [DeploymentProcess] DROP COLUMN [RelatedDocumentIds]
GO
ALTER TABLE [dbo].[DeprecationUsage] DROP COLUMN [DataVersion], [LastModified]
GO
ALTER TABLE [dbo].[MessageBusCursor] DROP CONSTRAINT IF EXISTS [UQ_MessageBusCursor_ConsumerGroupIdUnique]
DROP INDEX IF EXISTS [IX_MessageBusCursor_ConsumerGroupId] ON [dbo].[MessageBusCursor]
ALTER TABLE [dbo].[MessageBusCursor] ALTER COLUMN [ConsumerGroupId] NVARCHAR(850) NOT NULL
ALTER TABLE [dbo].[MessageBusCursor] ADD CONSTRAINT [UQ_MessageBusCursor_ConsumerGroupIdUnique] UNIQUE([ConsumerGroupId])
CREATE NONCLUSTERED INDEX [IX_MessageBusCursor_ConsumerGroupId] ON [dbo].[MessageBusCursor]
(
    [ConsumerGroupId] ASC
)
GO
CREATE TABLE [dbo].[RunbookRunHistoryNew](
	[RunbookRunId] [nvarchar](50) NOT NULL,
	[RunbookRunName] [nvarchar](200) NOT NULL,
	[ProjectId] [nvarchar](50) NOT NULL,
	[ProjectName] [nvarchar](200) NOT NULL,
	[ProjectSlug] [nvarchar](210) NOT NULL,
	[RunbookId] [nvarchar](50) NOT NULL,
	[RunbookName] [nvarchar](200) NOT NULL,
	[EnvironmentId] [nvarchar](50) NOT NULL,
	[EnvironmentName] [nvarchar](200) NOT NULL,
	[RunbookSnapshotId] [nvarchar](150) NOT NULL,
	[RunbookSnapshotName] [nvarchar](200) NOT NULL,
	[TaskId] [nvarchar](50) NOT NULL,
	[TaskState] [nvarchar](50) NOT NULL,
	[Created] [datetimeoffset](7) NOT NULL,
	[QueueTime] [datetimeoffset](7) NOT NULL,
	[StartTime] [datetimeoffset](7) NULL,
	[CompletedTime] [datetimeoffset](7) NULL,
	[DurationSeconds] [int] NULL,
	[DeployedBy] [nvarchar](200) NULL,
	[TenantId] [nvarchar](50) NULL,
	[TenantName] [nvarchar](200) NULL,
	[SpaceId] [nvarchar](50) NOT NULL,
	[IsPublished] [bit] NOT NULL
) ON [PRIMARY]

ALTER TABLE [dbo].[RunbookRunHistoryNew] ADD  CONSTRAINT [PK_RunbookRunHistoryNew_RunbookRunId] PRIMARY KEY NONCLUSTERED
(
	[RunbookRunId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE CLUSTERED INDEX [IX_RunbookRunHistoryNew_StartTime] ON [dbo].[RunbookRunHistoryNew]
(
	[StartTime] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_SpaceId] ON [dbo].[RunbookRunHistoryNew]
(
	[SpaceId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_ProjectId] ON [dbo].[RunbookRunHistoryNew]
(
	[ProjectId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_TenantId] ON [dbo].[RunbookRunHistoryNew]
(
	[TenantId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_EnvironmentId] ON [dbo].[RunbookRunHistoryNew]
(
	[EnvironmentId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_RunbookId] ON [dbo].[RunbookRunHistoryNew]
(
	[RunbookId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX [IX_RunbookRunHistoryNew_RunbookSnapshotId] ON [dbo].[RunbookRunHistoryNew]
(
	[RunbookSnapshotId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
ALTER TABLE [dbo].[BuildInformation] DROP CONSTRAINT IF EXISTS [UQ_BuildInformationPackageIdAndVersionUniquePerSpace]
DROP INDEX IF EXISTS [IX_BuildInformationPackageIdPerSpace] ON [dbo].[BuildInformation]
ALTER TABLE [dbo].[BuildInformation] ALTER COLUMN PackageId nvarchar(450) NOT NULL
CREATE NONCLUSTERED INDEX [IX_BuildInformationPackageIdPerSpace] ON [dbo].[BuildInformation] ([SpaceId], [PackageId])
ALTER TABLE [dbo].[BuildInformation] ADD CONSTRAINT [UQ_BuildInformationPackageIdAndVersionUniquePerSpace] UNIQUE([SpaceId], [PackageId], [Version])
GO
ALTER TABLE [dbo].[StepPackage] DROP CONSTRAINT IF EXISTS [PK_StepPackage_Id]
ALTER TABLE [dbo].[StepPackage] ALTER COLUMN [Id] NVARCHAR(449) NOT NULL
ALTER TABLE [dbo].[StepPackage] ADD CONSTRAINT [PK_StepPackage_Id] PRIMARY KEY CLUSTERED ([Id] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
CREATE TABLE [dbo].[GitRepositoryReferenceCacheHighWatermark] (
    [Id]                CHAR (28)         NOT NULL CONSTRAINT [PK_GitRepositoryReferenceCacheHighWatermark_Id] PRIMARY KEY CLUSTERED,
    [ReferenceHash]     CHAR (44)         NOT NULL,
    [LastUpdated]       DATETIMEOFFSET (7) NOT NULL
)
GO
CREATE TABLE [dbo].[ServiceAccountOidcIdentity] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ServiceAccountOidcIdentity_Id] PRIMARY KEY CLUSTERED,
    [ServiceAccountId] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](200) NOT NULL,
    [Issuer] [nvarchar](max) NOT NULL,
    [Subject] [nvarchar](max) NOT NULL,
    [DiscoveryUrl] [nvarchar](max) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
EXEC sp_rename 'dbo.Invitation', 'Invitation_Old'

ALTER TABLE [dbo].[Invitation_Old] DROP CONSTRAINT IF EXISTS PK_Invitation_Id
GO
CREATE TABLE [dbo].[Invitation] (
    [Id] nvarchar(50) not null,
    [SpaceId] nvarchar(50) null,
    [InvitationCode] nvarchar(200) not null,
    [Expires] datetimeoffset(7) not null,
    [InvitedUserId] nvarchar(50) null
);

ALTER TABLE [dbo].[Invitation] ADD CONSTRAINT PK_Invitation_Id PRIMARY KEY CLUSTERED (Id);

ALTER TABLE [dbo].[Invitation] ADD CONSTRAINT [UQ_InvitationCodeUnique] UNIQUE([InvitationCode]);
GO
CREATE TABLE [dbo].[InvitationAddTeam] (
    [InvitationId] nvarchar(50) not null,
    [TeamId] nvarchar(50) not null
);

ALTER TABLE [dbo].[InvitationAddTeam] ADD CONSTRAINT FK_InvitationAddTeam_Id FOREIGN KEY (InvitationId) REFERENCES [dbo].[Invitation] ([Id]) ON DELETE CASCADE;
-- Note we could also FK TeamId to the Team table, but we deliberately choose not to here.
GO
DROP TABLE IF EXISTS [dbo].[Invitation_Old]
GO
CREATE TABLE [dbo].[SigningKey] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_SigningKey_Id] PRIMARY KEY CLUSTERED,
    [PublicKey] [varbinary](max) NOT NULL,
    [PrivateKey] [varbinary](max) NOT NULL,
    [Created] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
CREATE TABLE [dbo].[ConnectProjectToTenantsTask] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ConnectProjectToTenantsTask_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_ConnectProjectToTenantsTask_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL
)
CREATE NONCLUSTERED INDEX [IX_ConnectProjectToTenantsTask_BusinessProcess] ON [dbo].[ConnectProjectToTenantsTask]
 (
 	[LastModified] DESC,
 	[BusinessProcessState] ASC
 ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
CREATE TABLE [dbo].[SampleProject] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_SampleProject_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL CONSTRAINT FK_SampleProject_ProjectId FOREIGN KEY (ProjectId) REFERENCES [Project](Id) ON DELETE CASCADE,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
ALTER TABLE [dbo].[ConnectProjectToTenantsTask] ADD [ProjectId] [nvarchar](50) NULL
GO
ALTER TABLE [dbo].[ConnectProjectToTenantsTask] ALTER COLUMN [ProjectId] [nvarchar](50) NOT NULL
GO
CREATE NONCLUSTERED INDEX [IX_ConnectProjectToTenantsTask_ProjectId_BusinessProcessState] ON [dbo].[ConnectProjectToTenantsTask]
 (
 	[ProjectId] ASC,
 	[BusinessProcessState] ASC
 ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
CREATE NONCLUSTERED INDEX [IX_VariableSet_IsFrozen_SpaceId_OwnerId] ON [dbo].[VariableSet]
 (
 	[IsFrozen] ASC,
 	[SpaceId] ASC,
 	[OwnerId] ASC
 ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
GO
DROP TABLE IF EXISTS [dbo].[DeploymentHistoryNew]
GO
CREATE TABLE [dbo].[DurableDeploymentExecution] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DurableDeployment_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [Created] [datetimeoffset](7) NOT NULL,
    [ServerTaskId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [FK_DurableDeployment_ServerTaskId] FOREIGN KEY ([ServerTaskId]) REFERENCES [dbo].[ServerTask] ([Id]) ON DELETE CASCADE)
GO
DROP TABLE IF EXISTS [dbo].[RunbookRunHistoryNew]
GO
ALTER TABLE [dbo].[ServiceAccountOidcIdentity] DROP COLUMN [DiscoveryUrl]
GO
ALTER TABLE [dbo].[ServerTask] ADD [ParentServerTaskId] [nvarchar](50) NULL
GO
CREATE NONCLUSTERED INDEX IX_Interruption_TaskId
                ON [dbo].[Interruption] ([TaskId])
                INCLUDE ([BlockConcurrentTasks])
GO
CREATE NONCLUSTERED INDEX IX_Release_SpaceId_ChannelId
               ON [dbo].[Release] ([SpaceId], [ChannelId])
GO
CREATE NONCLUSTERED INDEX IX_User_IsActive
                ON [dbo].[User] ([IsActive])
                INCLUDE ([EmailAddress], [Username])
GO
CREATE TABLE [dbo].[BulkDeployment] (
    [Id] [nvarchar](50) NOT NULL,
    [TaskId] [nvarchar](50) NOT NULL,
    [UserId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [ReleaseId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ForcePackageDownload] [bit] NOT NULL,
    [ForcePackageRedeployment] [bit] NOT NULL,
    [UseGuidedFailure] [bit] NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [QueueTime] [datetimeoffset](7) NULL,
    [QueueTimeExpiry] [datetimeoffset](7) NULL,
    CONSTRAINT [PK_BulkDeployment_Id] PRIMARY KEY CLUSTERED
    (
        [Id] ASC
    )
)
GO
CREATE TABLE [dbo].[UserOnboarding]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_UserOnboarding_Id] PRIMARY KEY CLUSTERED,
    [UserId] NVARCHAR(50) NOT NULL CONSTRAINT [FK_UserOnboarding_UserId] FOREIGN KEY (UserId) REFERENCES [User](Id) ON DELETE CASCADE,
    [WelcomeDialogDismissedDate] [datetimeoffset](7) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
CREATE UNIQUE INDEX UQ_UserOnboarding_UserId
ON [dbo].[UserOnboarding] (UserId);
GO
alter table [dbo].[Tenant] add Slug nvarchar(210);
GO
alter table [dbo].[Tenant] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[Tenant] add constraint UQ_TenantSlugUniquePerSpace unique nonclustered ([SpaceId], [Slug]);
GO
ALTER TABLE [dbo].[SigningKey] ADD [Expired] [datetimeoffset](7) NULL
GO
CREATE TABLE [dbo].[GitHubAppToken] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubAppToken_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL,
    [Token] [nvarchar](255) NOT NULL,
    [TokenExpiry] [datetimeoffset](7) NOT NULL,
    [RefreshToken] [nvarchar](255) NOT NULL,
    [RefreshTokenExpiry] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[GitHubAppToken] ADD CONSTRAINT [UQ_GitHubAppTokenUniqueTokenPerUser] UNIQUE NONCLUSTERED
(
	[UserId] ASC
)

ALTER TABLE [dbo].[GitHubAppToken] WITH CHECK ADD CONSTRAINT [FK_GitHubAppToken_UserId] FOREIGN KEY([UserId])
REFERENCES [dbo].[User] ([Id])
ON DELETE CASCADE
GO
CREATE TABLE [dbo].[UserSession](
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_UserSession_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL CONSTRAINT FK_UserSession_UserId FOREIGN KEY (UserId) REFERENCES [User](Id) ON DELETE CASCADE,
    [ValidToDate] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
CREATE NONCLUSTERED INDEX IX_UserSession_UserId
                ON [dbo].[UserSession] ([UserId])
GO
ALTER TABLE MessageBusCursor DROP COLUMN [Json]
GO
ALTER PROCEDURE [dbo].[GetNextKeyBlock]
(
	@collectionName nvarchar(50),
	@blockSize int
)
AS
BEGIN
    SET NOCOUNT ON
    SET TRANSACTION ISOLATION LEVEL SERIALIZABLE
    BEGIN TRANSACTION
        DECLARE @result int

        UPDATE KeyAllocation
            SET @result = Allocated = (Allocated + @blockSize)
            WHERE CollectionName = @collectionName

        if (@@ROWCOUNT = 0)
        begin
            INSERT INTO KeyAllocation (CollectionName, Allocated) values (@collectionName, @blockSize)
            SET @result = @blockSize
        end

        SELECT @result
    COMMIT
END
GO
ALTER TABLE [dbo].[ServerTask] ADD PriorityTime datetimeoffset NULL
GO
CREATE TABLE [dbo].[GitHubAppConnection] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubAppConnection_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ExternalConnectionId] [nvarchar](50) NOT NULL,
    [InstallationId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_GitHubConnection_SpaceId] ON [dbo].[GitHubAppConnection]
(
    [SpaceId] ASC
)

CREATE NONCLUSTERED INDEX [IX_GitHubConnection_InstallationId] ON [dbo].[GitHubAppConnection]
(
    [InstallationId] ASC
)

ALTER TABLE [dbo].[GitHubAppConnection] ADD  CONSTRAINT [UQ_GitHubAppConnectionUniquePerInstallationPerSpace] UNIQUE NONCLUSTERED
(
    [SpaceId] ASC,
    [InstallationId] ASC
)

ALTER TABLE [dbo].[GitHubAppConnection] WITH CHECK ADD CONSTRAINT [FK_GitHubAppConnection_SpaceId] FOREIGN KEY([SpaceId])
REFERENCES [dbo].[Space] ([Id])
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[GitHubAppConnection]
ADD [Token] [nvarchar](255) NULL,
    [TokenExpiry] [datetimeoffset](7) NULL;
GO
CREATE TABLE [dbo].[GitHubAccountCacheEntry] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubInstallationCacheEntry_Id] PRIMARY KEY CLUSTERED,
    [InstallationId] [nvarchar](50) NOT NULL,
    [AccountId] [nvarchar](50) NOT NULL,
    [AccountLogin] [nvarchar](40) NOT NULL,
    [AccountAvatarUrl] [nvarchar](500) NOT NULL,
    [AccountType] [nvarchar](20) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)


CREATE NONCLUSTERED INDEX [IX_GitHubAccountCacheEntry_InstallationId] ON [dbo].[GitHubAccountCacheEntry]
(
    [InstallationId] ASC
)

ALTER TABLE [dbo].[GitHubAccountCacheEntry] ADD  CONSTRAINT [UQ_GitHubAccountCacheEntryUniquePerInstallation] UNIQUE NONCLUSTERED
(
    [InstallationId] ASC
)
GO
CREATE NONCLUSTERED INDEX IX_ServerTask_Name_SpaceId_State
                ON dbo.ServerTask (Name, SpaceId, State)
GO
CREATE NONCLUSTERED INDEX IX_ServerTask_ParentServerTaskId_State
                ON dbo.ServerTask (ParentServerTaskId, State)
GO
CREATE NONCLUSTERED INDEX IX_Event_Category_SpaceId_DataVersion
                ON dbo.Event (Category, SpaceId, DataVersion)
                INCLUDE (ProjectId)
GO
CREATE NONCLUSTERED INDEX IX_Deployment_ReleaseId
                ON dbo.Deployment (ReleaseId)
GO
CREATE NONCLUSTERED INDEX IX_RunbookRunRelatedMachine_RunbookRunId
                ON dbo.RunbookRunRelatedMachine (RunbookRunId)
GO
CREATE NONCLUSTERED INDEX IX_Channel_SpaceId_DataVersion
                ON dbo.Channel (SpaceId, DataVersion)
GO
CREATE NONCLUSTERED INDEX IX_Release_SpaceId_DataVersion
                ON dbo.Release (SpaceId, DataVersion)
GO
CREATE NONCLUSTERED INDEX IX_Tenant_SpaceId_DataVersion
                ON dbo.Tenant (SpaceId, DataVersion)
GO
CREATE NONCLUSTERED INDEX IX_DeploymentProcess_IsFrozen_SpaceId_OwnerId
                ON dbo.DeploymentProcess (IsFrozen, SpaceId, OwnerId)
GO
EXEC sp_rename 'dbo.ProjectGroup', 'ProjectGroup_Old'

ALTER TABLE [dbo].[ProjectGroup_Old] DROP CONSTRAINT IF EXISTS PK_ProjectGroup_Id
ALTER TABLE [dbo].[ProjectGroup_Old] DROP CONSTRAINT IF EXISTS UQ_ProjectGroupUniqueNamePerSpace
GO
CREATE TABLE [dbo].[ProjectGroup] (
    [Id]            nvarchar(50) not null,
    [SpaceId]       nvarchar(50) not null,
    [Name]          nvarchar(200) not null,
    [Description]   nvarchar(max) null,
    [DataVersion]   timestamp not null,
);
GO
ALTER TABLE [dbo].[ProjectGroup] ADD CONSTRAINT PK_ProjectGroup_Id PRIMARY KEY CLUSTERED (Id);
ALTER TABLE [dbo].[ProjectGroup] ADD CONSTRAINT [UQ_ProjectGroupUniqueNamePerSpace] UNIQUE([Name], [SpaceId]);

CREATE NONCLUSTERED INDEX [IX_ProjectGroup_DataVersion] ON dbo.[ProjectGroup] ([DataVersion]);
CREATE NONCLUSTERED INDEX [IX_ProjectGroup_SpaceId] ON dbo.[ProjectGroup] ([SpaceId]);
GO
DROP TABLE IF EXISTS [dbo].[ProjectGroup_Old]
GO
ALTER TABLE [dbo].[ServerTask] ADD [StateOrder] INT NOT NULL CONSTRAINT DF_ServerTask_StateOrder DEFAULT (9)
GO
ALTER TABLE [dbo].[GitHubAppToken] ALTER COLUMN [Token] NVARCHAR(400) NOT NULL
GO
ALTER TABLE [dbo].[GitHubAppToken] ALTER COLUMN [RefreshToken] NVARCHAR(400) NOT NULL
GO
ALTER TABLE [dbo].[GitHubAppConnection] ALTER COLUMN [Token] NVARCHAR(400) NOT NULL
GO
if not exists (
    select  *
    from    sys.schemas
    where   name = N'NSB'
)
exec('create schema NSB');
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[error]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[error]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[error]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[error]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[error] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_error_Row_Version] ON [NSB].[error]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_error_Expires] ON [NSB].[error]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[error]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[error]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[OctopusServer]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[OctopusServer]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[OctopusServer]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[OctopusServer]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[OctopusServer] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_OctopusServer_Row_Version] ON [NSB].[OctopusServer]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_OctopusServer_Expires] ON [NSB].[OctopusServer]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[OctopusServer]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[OctopusServer]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[OctopusServer.Delayed]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[OctopusServer.Delayed]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[OctopusServer.Delayed]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[OctopusServer.Delayed]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[OctopusServer.Delayed] (
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        Due datetime NOT NULL,
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_OctopusServerDelayed_Due] ON [NSB].[OctopusServer.Delayed]
    (
        [Due]
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[OctopusServer.Delayed]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[OctopusServer.Delayed]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[SubscriptionRouting]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[SubscriptionRouting]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[SubscriptionRouting]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[SubscriptionRouting]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[SubscriptionRouting] (
        QueueAddress NVARCHAR(200) NOT NULL,
        Endpoint NVARCHAR(200) NOT NULL,
        Topic NVARCHAR(200) NOT NULL,
        CONSTRAINT [PK_NSB_SubscriptionRouting_Endpoint_Topic] PRIMARY KEY CLUSTERED
        (
            Endpoint,
            Topic
        )
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[SubscriptionRouting]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[SubscriptionRouting]_lock'
GO
declare @tableName nvarchar(max) = '[NSB].[OctopusServer_OutboxData]';

if not exists (
    select * from sys.objects
    where
        object_id = object_id(@tableName)
        and type in ('U')
)
begin
declare @createTable nvarchar(max);
set @createTable = '
    create table ' + @tableName + '(
        MessageId nvarchar(200) not null constraint [PK_NSB_OutboxData_Message_Id] primary key nonclustered,
        Dispatched bit not null constraint [DF_NSB_OutboxData_Dispatched] default 0,
        DispatchedAt datetime,
        PersistenceVersion varchar(23) not null,
        Operations nvarchar(max) not null
    )
';
exec(@createTable);
end

if not exists
(
    select *
    from sys.indexes
    where
        name = 'IX_NSB_OutboxData_Dispatched_At' and
        object_id = object_id(@tableName)
)
begin
  declare @createDispatchedAtIndex nvarchar(max);
  set @createDispatchedAtIndex = '
  create index [IX_NSB_OutboxData_Dispatched_At]
  on ' + @tableName + '(DispatchedAt) where Dispatched = 1;';
  exec(@createDispatchedAtIndex);
end
GO
ALTER TABLE [dbo].[GitHubAppConnection] ALTER COLUMN [Token] NVARCHAR(400) NULL
GO
CREATE TABLE [dbo].[GitHubRepositoryCacheEntry](
	[Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubRepositoryCacheEntry_Id] PRIMARY KEY CLUSTERED,
	[RepositoryId] [nvarchar](50) NOT NULL,
	[Name] [nvarchar](100) NOT NULL,
	[SpaceId] [nvarchar](50) NOT NULL,
	[LastModified] [datetimeoffset](7) NOT NULL,
	[DataVersion] [timestamp] NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_GitHubRepositoryCacheEntry_RepositoryIdSpaceId] ON [dbo].[GitHubRepositoryCacheEntry]
(
    [RepositoryId] ASC,
    [SpaceId] ASC
)

ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] ADD  CONSTRAINT [UQ_GitHubRepositoryCacheEntryUniquePerRepositorySpace] UNIQUE NONCLUSTERED
(
    [RepositoryId] ASC,
    [SpaceId] ASC
)
GO
ALTER AUTHORIZATION ON SCHEMA::NSB TO dbo
GO
CREATE TABLE [dbo].[DeploymentFreeze](
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentFreeze_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [StartDate] [datetimeoffset](7) NOT NULL,
    [EndDate] [datetimeoffset](7) NOT NULL,
    [ProjectIds] [nvarchar](max) NOT NULL,
    [EnvironmentIds] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
DROP TABLE [dbo].[Mutex]
GO
sp_rename 'dbo.DurableDeploymentExecution', 'DeploymentExecution'
GO
sp_rename 'dbo.DeploymentExecution.PK_DurableDeployment_Id', 'PK_DeploymentExecution_Id'
GO
sp_rename 'FK_DurableDeployment_ServerTaskId', 'FK_DeploymentExecution_ServerTaskId'
GO
ALTER TABLE [dbo].[DeploymentFreeze]
            DROP COLUMN [ProjectIds], [EnvironmentIds]
GO
ALTER TABLE [dbo].[DeploymentFreeze]
            ADD [JSON] [nvarchar](max) NOT NULL CONSTRAINT DF_DeploymentFreeze_JSON DEFAULT N''
GO
CREATE TABLE [dbo].[GitHubAppUserCacheEntry] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitHubAppUserCacheEntry_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL,
    [PrimaryEmail] [nvarchar](255) NULL,
    [Name] [nvarchar](255) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[GitHubAppUserCacheEntry] ADD CONSTRAINT [UQ_GitHubAppUserCacheEntryUniqueTokenPerUser] UNIQUE NONCLUSTERED
(
	[UserId] ASC
)

ALTER TABLE [dbo].[GitHubAppUserCacheEntry] WITH CHECK ADD CONSTRAINT [FK_GitHubAppUserCacheEntry_UserId] FOREIGN KEY([UserId])
REFERENCES [dbo].[User] ([Id])
ON DELETE CASCADE
GO
drop table dbo.DeploymentExecution
GO
CREATE TABLE dbo.[DeploymentExecution] (
    [Id] nvarchar(450) NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Created] datetimeoffset NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [SpaceId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_DeploymentExecution] PRIMARY KEY ([Id])
)
GO
CREATE TABLE dbo.[ScriptExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(max) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [LastLogLine] bigint NOT NULL,
    [StatusCheckIteration] int NOT NULL,
    [IsSuccess] bit NOT NULL,
    [IsComplete] bit NOT NULL,
    [ServiceMessages] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_ScriptExecution] PRIMARY KEY ([Id])
)
GO
CREATE TABLE dbo.[MachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [CalamariExecutionParameters] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [HasSucceeded] bit NOT NULL,
    [HasPassedPrecheck] bit NOT NULL,
    [CurrentScriptExecutionId] nvarchar(450) NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_MachineExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineExecution_DeploymentExecution_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES dbo.[DeploymentExecution] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_MachineExecution_ScriptExecution_CurrentScriptExecutionId] FOREIGN KEY ([CurrentScriptExecutionId]) REFERENCES dbo.[ScriptExecution] ([Id])
)
GO
CREATE INDEX [IX_MachineExecution_CurrentScriptExecutionId] ON dbo.[MachineExecution] ([CurrentScriptExecutionId]);
GO
CREATE INDEX [IX_MachineExecution_DeploymentExecutionId] ON dbo.[MachineExecution] ([DeploymentExecutionId]);
GO
CREATE TABLE [dbo].[DeploymentFreezeOverride](
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentFreezeOverride_Id] PRIMARY KEY CLUSTERED,
    [DeploymentId] [nvarchar](50) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [JSON] [nvarchar](max) NOT NULL
)
GO
sp_rename 'NSB.OctopusServer', 'ExecutionsEndpoint'
GO
sp_rename 'NSB.ExecutionsEndpoint.IX_NSB_OctopusServer_Row_Version', 'IX_NSB_ExecutionsEndpoint_Row_Version'
GO
sp_rename 'NSB.ExecutionsEndpoint.IX_NSB_OctopusServer_Expires', 'IX_NSB_ExecutionsEndpoint_Expires'
GO
sp_rename 'NSB.OctopusServer_OutboxData', 'ExecutionsEndpoint_OutboxData'
GO
sp_rename 'NSB.ExecutionsEndpoint_OutboxData.PK_NSB_OutboxData_Message_Id', 'PK_NSB_ExecutionsEndpoint_OutboxData_Message_Id'
GO
sp_rename 'NSB.DF_NSB_OutboxData_Dispatched', 'DF_NSB_ExecutionsEndpoint_OutboxData_Dispatched'
GO
sp_rename 'NSB.ExecutionsEndpoint_OutboxData.IX_NSB_OutboxData_Dispatched_At', 'IX_NSB_ExecutionsEndpoint_OutboxData_Dispatched_At'
GO
sp_rename 'NSB.[OctopusServer.Delayed]', 'ExecutionsEndpoint.Delayed'
GO
sp_rename 'NSB.[ExecutionsEndpoint.Delayed].IX_NSB_OctopusServerDelayed_Due', 'IX_NSB_ExecutionsEndpointDelayed_Due'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[CoreEndpoint]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[CoreEndpoint]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[CoreEndpoint]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[CoreEndpoint] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_CoreEndpoint_Row_Version] ON [NSB].[CoreEndpoint]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_CoreEndpoint_Expires] ON [NSB].[CoreEndpoint]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[CoreEndpoint.Delayed]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[CoreEndpoint.Delayed]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[CoreEndpoint.Delayed]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint.Delayed]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[CoreEndpoint.Delayed] (
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        Due datetime NOT NULL,
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_CoreEndpointDelayed_Due] ON [NSB].[CoreEndpoint.Delayed]
    (
        [Due]
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint.Delayed]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint.Delayed]_lock'
GO
declare @tableName nvarchar(max) = '[NSB].[CoreEndpoint_OutboxData]';

if not exists (
    select * from sys.objects
    where
        object_id = object_id(@tableName)
        and type in ('U')
)
begin
declare @createTable nvarchar(max);
set @createTable = '
    create table ' + @tableName + '(
        MessageId nvarchar(200) not null constraint [PK_NSB_CoreEndpoint_OutboxData_Message_Id] primary key nonclustered,
        Dispatched bit not null constraint [DF_NSB_CoreEndpoint_OutboxData_Dispatched] default 0,
        DispatchedAt datetime,
        PersistenceVersion varchar(23) not null,
        Operations nvarchar(max) not null
    )
';
exec(@createTable);
end

if not exists
(
    select *
    from sys.indexes
    where
        name = 'IX_NSB_CoreEndpoint_OutboxData_Dispatched_At' and
        object_id = object_id(@tableName)
)
begin
  declare @createDispatchedAtIndex nvarchar(max);
  set @createDispatchedAtIndex = '
  create index [IX_NSB_CoreEndpoint_OutboxData_Dispatched_At]
  on ' + @tableName + '(DispatchedAt) where Dispatched = 1;';
  exec(@createDispatchedAtIndex);
end
GO
ALTER TABLE [dbo].[LibraryVariableSet]
            ADD [Version] INT NOT NULL CONSTRAINT [DF_LibraryVariableSet_Version] DEFAULT (0)
GO
ALTER TABLE [dbo].[GitHubAppToken]
ADD [Login] [nvarchar](255) NULL,
    [Name] [nvarchar](255) NULL,
    [PrimaryEmail] [nvarchar](255) NULL,
    [AvatarUrl] [nvarchar](500) NULL;
GO
DROP TABLE [dbo].[GitHubAppUserCacheEntry]
GO
drop table [NSB].ExecutionsEndpoint_OutboxData
GO
PRINT 'Normalisation - Team: Adding Description column to Team and creating TeamMember and TeamExternalSecurityGroup tables'
ALTER TABLE [dbo].[Team] ADD [Description] nvarchar(max) null;

CREATE TABLE [dbo].[TeamMember] (
    [TeamId] nvarchar(50) not null,
    [UserId] nvarchar(50) not null
);

CREATE TABLE [dbo].[TeamExternalSecurityGroup] (
    [Id] [bigint] IDENTITY(1,1) NOT NULL,
    [TeamId] nvarchar(50) not null,
    [GroupId] nvarchar(max) null,
    [DisplayName] nvarchar(max) null,
    [DisplayIdAndName] bit not null
);
GO
PRINT 'Normalisation - Team: Adding constraints to Team tables'
ALTER TABLE [dbo].[TeamMember] ADD CONSTRAINT UQ_TeamUserUnique UNIQUE ([TeamId], [UserId]);
ALTER TABLE [dbo].[TeamMember] ADD CONSTRAINT FK_TeamMember_Id FOREIGN KEY (TeamId) REFERENCES [dbo].[Team] ([Id]) ON DELETE CASCADE;
ALTER TABLE [dbo].[TeamExternalSecurityGroup] ADD CONSTRAINT PK_TeamExternalSecurityGroup_Id PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[TeamExternalSecurityGroup] ADD CONSTRAINT FK_TeamExternalSecurityGroup_Id FOREIGN KEY (TeamId) REFERENCES [dbo].[Team] ([Id]) ON DELETE CASCADE;
GO
PRINT 'Normalisation - Team: Dropping JSON and MemberUserIds columns'
ALTER TABLE [dbo].[Team] DROP COLUMN [JSON]
ALTER TABLE [dbo].[Team] DROP COLUMN [MemberUserIds]
GO
ALTER TABLE [dbo].[ServiceAccountOidcIdentity]
            ADD [Audience] [nvarchar](max) NULL
GO
PRINT(N'Normalization - ScopedUserRole: Adding LastModified column')

ALTER TABLE [dbo].[ScopedUserRole] ADD [LastModified] datetimeoffset(7);
GO
PRINT(N'Normalization - ScopedUserRole: Populating LastModified column')

UPDATE [dbo].[ScopedUserRole]
SET [LastModified] = '0001-01-01';

ALTER TABLE [dbo].[ScopedUserRole]
ALTER COLUMN [LastModified] datetimeoffset(7) not null;
GO
PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleProjectGroup child table')

CREATE TABLE [dbo].[ScopedUserRoleProjectGroup] (
    [ScopedUserRoleId] nvarchar(50) not null,
    [ProjectGroupId]   nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleProjectGroup PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [ProjectGroupId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleProjectGroup
    CONSTRAINT FK_ScopedUserRoleProjectGroup_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleProjectGroup child table')

INSERT INTO [dbo].[ScopedUserRoleProjectGroup] ([ScopedUserRoleId], [ProjectGroupId])
SELECT DISTINCT [ScopedUserRole].[Id], [ProjectGroupIds].[ProjectGroupId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.ProjectGroupIds') WITH ([ProjectGroupId] nvarchar(50) '$') AS [ProjectGroupIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on ProjectGroupId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleProjectGroup_ProjectGroupId ON [dbo].[ScopedUserRoleProjectGroup] ([ProjectGroupId]);
GO
PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleProject child table')

CREATE TABLE [dbo].[ScopedUserRoleProject] (
    [ScopedUserRoleId] nvarchar(50) not null,
    [ProjectId]        nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleProject PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [ProjectId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleProject
    CONSTRAINT FK_ScopedUserRoleProject_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleProject child table')

INSERT INTO [dbo].[ScopedUserRoleProject] ([ScopedUserRoleId], [ProjectId])
SELECT DISTINCT [ScopedUserRole].[Id], [ProjectIds].[ProjectId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.ProjectIds') WITH ([ProjectId] nvarchar(50) '$') AS [ProjectIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on ProjectId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleProject_ProjectId ON [dbo].[ScopedUserRoleProject] ([ProjectId]);
GO
PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleDeploymentEnvironment child table')

CREATE TABLE [dbo].[ScopedUserRoleDeploymentEnvironment] (
    [ScopedUserRoleId]        nvarchar(50) not null,
    [DeploymentEnvironmentId] nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleDeploymentEnvironment PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [DeploymentEnvironmentId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleEnvironment
    CONSTRAINT FK_ScopedUserRoleDeploymentEnvironment_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleDeploymentEnvironment child table')

INSERT INTO [dbo].[ScopedUserRoleDeploymentEnvironment] ([ScopedUserRoleId], [DeploymentEnvironmentId])
SELECT DISTINCT [ScopedUserRole].[Id], [DeploymentEnvironmentIds].[DeploymentEnvironmentId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.EnvironmentIds') WITH ([DeploymentEnvironmentId] nvarchar(50) '$') AS [DeploymentEnvironmentIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on DeploymentEnvironmentId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleDeploymentEnvironment_DeploymentEnvironmentId ON [dbo].[ScopedUserRoleDeploymentEnvironment] ([DeploymentEnvironmentId]);
GO
PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleTenant child table')

CREATE TABLE [dbo].[ScopedUserRoleTenant] (
    [ScopedUserRoleId] nvarchar(50) not null,
    [TenantId]         nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleTenant PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [TenantId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleTenant
    CONSTRAINT FK_ScopedUserRoleTenant_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleTenant child table')

INSERT INTO [dbo].[ScopedUserRoleTenant] ([ScopedUserRoleId], [TenantId])
SELECT DISTINCT [ScopedUserRole].[Id], [TenantIds].[TenantId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.TenantIds') WITH ([TenantId] nvarchar(50) '$') AS [TenantIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on DeploymentEnvironmentId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleTenant_TenantId ON [dbo].[ScopedUserRoleTenant] ([TenantId]);
GO
PRINT(N'Normalization - ScopedUserRole: Dropping the JSON column')

ALTER TABLE [dbo].[ScopedUserRole] DROP COLUMN [JSON];
GO
ALTER TABLE [dbo].[TeamExternalSecurityGroup] ALTER COLUMN GroupId [nvarchar](max) NULL
GO
PRINT 'Normalization - UserRole: Updating schema and adding child tables'

ALTER TABLE [dbo].[UserRole] ADD
    [Description] NVARCHAR(MAX) NULL,
    [CanBeDeleted] BIT NULL,
    [LastModified] DATETIMEOFFSET(7) NULL

CREATE TABLE [dbo].[UserRoleSpacePermission] (
    [UserRoleId] NVARCHAR(50) NOT NULL,
    [Permission] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_UserRoleSpacePermission] PRIMARY KEY ([UserRoleId], [Permission]),
    CONSTRAINT [FK_UserRoleSpacePermission_UserRoleId] FOREIGN KEY ([UserRoleId]) REFERENCES [dbo].[UserRole] ([Id]) ON DELETE CASCADE
)

CREATE TABLE [dbo].[UserRoleSystemPermission] (
    [UserRoleId] NVARCHAR(50) NOT NULL,
    [Permission] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_UserRoleSystemPermission] PRIMARY KEY ([UserRoleId], [Permission]),
    CONSTRAINT [FK_UserRoleSystemPermission_UserRoleId] FOREIGN KEY ([UserRoleId]) REFERENCES [dbo].[UserRole] ([Id]) ON DELETE CASCADE
)
GO
PRINT 'Normalization - UserRole: Removing nullability from columns'

ALTER TABLE [dbo].[UserRole] ALTER COLUMN [CanBeDeleted] BIT NOT NULL
ALTER TABLE [dbo].[UserRole] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL
GO
PRINT 'Normalization - UserRole: Dropping JSON column'

ALTER TABLE [dbo].[UserRole] DROP COLUMN [JSON]
GO
EXEC sp_rename 'dbo.DeploymentHistory.DeploymentId', 'Id', 'COLUMN'
GO
ALTER procedure [dbo].[UpdateDeploymentHistory] (
	@quick bit = 1
)
as
begin
	declare @lastCreated datetimeoffset

	select @lastCreated = MAX(Created) from DeploymentHistory

	if (@quick = 0)
	begin
		set @lastCreated = NULL
	end

	merge DeploymentHistory as target
	using (select
		d.Id as Id,
		d.Name as DeploymentName,
		d.SpaceId as SpaceId,
		p.Id as ProjectId,
		p.Name as ProjectName,
		p.Slug as ProjectSlug,
		c.Id as ChannelId,
		c.Name as ChannelName,
		tenant.Id as TenantId,
		tenant.Name as TenantName,
		env.Id as EnvironmentId,
		env.Name as EnvironmentName,
		r.Id as ReleaseId,
		r.Version as ReleaseVersion,
		t.Id as TaskId,
		t.State as TaskState,
		d.Created as Created,
		t.QueueTime as QueueTime,
		t.StartTime as StartTime,
		t.CompletedTime as CompletedTime,
		(case t.CompletedTime
			when null then null
			else (DATEDIFF(SECOND, QueueTime, CompletedTime))
		end) as DurationSeconds,
		d.DeployedBy as DeployedBy
		from Deployment d
		inner join Release r on (r.Id = d.ReleaseId)
		inner join ServerTask t on (t.Id = d.TaskId)
		inner join Project p on (p.Id = d.ProjectId)
		inner join DeploymentEnvironment env on (env.Id = d.EnvironmentId)
		inner join Channel c on (c.Id = r.ChannelId)
		left join tenant on (d.tenantId = tenant.Id)
		where t.State not in ('Queued', 'Cancelling', 'Canceling', 'Executing')
			and (@lastCreated is null or
				-- Call the last task ever created 'T'.
				-- Tasks that finished after T (including T or any other task that started after) should be included.
				-- Tasks that finished before T should have already been caught the last time we updated the history,
				-- because they must have completed before T-1.
				(d.Created >= @lastCreated or
				 t.CompletedTime >= @lastCreated)
			)
		) as source(Id, DeploymentName, SpaceId, ProjectId, ProjectName, ProjectSlug, ChannelId, ChannelName, TenantId, TenantName, EnvironmentId, EnvironmentName, ReleaseId, ReleaseVersion, TaskId, TaskState, Created, QueueTime, StartTime, CompletedTime, DurationSeconds, DeployedBy)
	on (target.Id = source.Id)
	when matched then UPDATE SET
			ProjectId = source.ProjectId,
			ProjectName = source.ProjectName,
			ProjectSlug = source.ProjectSlug,
			ChannelId = source.ChannelId,
			ChannelName = source.ChannelName,
			TenantId = source.TenantId,
			TenantName = source.TenantName,
			EnvironmentId = source.EnvironmentId,
			EnvironmentName = source.EnvironmentName,
			ReleaseVersion = source.ReleaseVersion,
			TaskState = source.TaskState,
			Created = source.Created,
			QueueTime = source.QueueTime,
			StartTime = source.StartTime,
			CompletedTime = source.CompletedTime,
			DurationSeconds = source.DurationSeconds,
			DeployedBy = source.DeployedBy
	when not matched then
		INSERT (Id, DeploymentName, SpaceId, ProjectId, ProjectName, ProjectSlug, ChannelId, ChannelName, TenantId, TenantName, EnvironmentId, EnvironmentName, ReleaseId, ReleaseVersion, TaskId, TaskState, Created, QueueTime, StartTime, CompletedTime, DurationSeconds, DeployedBy)
		VALUES (source.Id, source.DeploymentName, source.SpaceId, source.ProjectId, source.ProjectName, source.ProjectSlug,  source.ChannelId, source.ChannelName, source.TenantId, source.TenantName, source.EnvironmentId, source.EnvironmentName, source.ReleaseId, source.ReleaseVersion, source.TaskId, source.TaskState, source.Created, source.QueueTime, source.StartTime, source.CompletedTime, source.DurationSeconds, source.DeployedBy)
	;

	if (@quick = 0)
	begin
		-- Fix up projects, environments and releases that may have been renamed
		update DeploymentHistory set
			DeploymentHistory.EnvironmentName = env.Name
			from DeploymentHistory
			inner join DeploymentEnvironment env on env.Id = DeploymentHistory.EnvironmentId
		update DeploymentHistory set
			DeploymentHistory.ProjectName = proj.Name,
			DeploymentHistory.ProjectSlug = proj.Slug
			from DeploymentHistory
			inner join Project proj on proj.Id = DeploymentHistory.ProjectId
		update DeploymentHistory set
			DeploymentHistory.ReleaseVersion = rel.Version
			from DeploymentHistory
			inner join Release rel on rel.Id = DeploymentHistory.ReleaseId
		update DeploymentHistory set
			DeploymentHistory.TenantName = rel.Name
			from DeploymentHistory
			inner join Tenant rel on rel.Id = DeploymentHistory.TenantId
		update DeploymentHistory set
			DeploymentHistory.ChannelName = rel.Name
			from DeploymentHistory
			inner join Channel rel on rel.Id = DeploymentHistory.ChannelId
	end
end
GO
PRINT 'Normalization - User: Creating Normalised User Tables'

ALTER TABLE [dbo].[User]
ADD [AccessTokensNotBefore] [datetimeoffset](7) NULL, -- set to not null after data is migrated
    [RefreshTokensNotBefore] [datetimeoffset](7) NULL, -- set to not null after data is migrated
    [LastModified]          [datetimeoffset](7) NULL, -- set to not null after data is migrated
    [PasswordHashed]        [nvarchar](200) NULL

CREATE TABLE [dbo].[UserIdentity] (
    [Id]       [bigint] IDENTITY(1,1) NOT NULL,
    [UserId]    [nvarchar](50) NOT NULL,
    [Provider]  [nvarchar](50) NOT NULL
);
CREATE TABLE [dbo].[UserIdentityClaim] (
    [Id]               [bigint] IDENTITY(1,1) NOT NULL,
    [UserIdentityId]   [bigint] NOT NULL,
    [Key]      [nvarchar](200) NOT NULL,
    [Value]    [nvarchar](max) NULL,
    [IsIdentifyingClaim] [bit] NOT NULL,
    [IsServerSideOnly]   [bit] NOT NULL
);
CREATE TABLE [dbo].[UserExternalProvider] (
    [Id]            [bigint] IDENTITY(1,1) NOT NULL,
    [UserId]        [nvarchar](50) NOT NULL,
    [Provider]      [nvarchar](50) NOT NULL,
    [LastUpdated]   [datetimeoffset](7) NULL,
);
ALTER TABLE [dbo].[UserExternalProvider] ADD CONSTRAINT [UQ_UserExternalProvider_Provider] UNIQUE([Provider], [UserId]);
CREATE TABLE [dbo].[UserExternalProviderSecurityGroup] (
    [Id]                       [bigint] IDENTITY(1,1) NOT NULL,
    [UserExternalProviderId]   [bigint] NOT NULL,
    [GroupId]                  [nvarchar](max) NOT NULL,
);
GO
PRINT 'Normalization - User: Migrating Users'

UPDATE [dbo].[User] SET
    [AccessTokensNotBefore] = ISNULL(jsonValues.[AccessTokensNotBefore], '0001-01-01'),
    [RefreshTokensNotBefore] = ISNULL(jsonValues.[RefreshTokensNotBefore], '0001-01-01'),
    [LastModified] = ISNULL(jsonValues.LastModified, '0001-01-01'),
    [PasswordHashed] = jsonValues.PasswordHashed
FROM [dbo].[User]
OUTER APPLY OPENJSON([JSON]) WITH (
    [AccessTokensNotBefore]     [datetimeoffset](7) '$.AccessTokensNotBefore',
    [RefreshTokensNotBefore]    [datetimeoffset](7) '$.RefreshTokensNotBefore',
    [LastModified]              [datetimeoffset](7) '$.LastModified',
    [PasswordHashed]            [nvarchar](200)
) as jsonValues

ALTER TABLE [dbo].[User] ALTER COLUMN [AccessTokensNotBefore] [datetimeoffset](7) NOT NULL
ALTER TABLE [dbo].[User] ALTER COLUMN [RefreshTokensNotBefore] [datetimeoffset](7) NOT NULL
ALTER TABLE [dbo].[User] ALTER COLUMN [LastModified] [datetimeoffset](7) NOT NULL
GO
PRINT 'Normalization - User: Migrating User Identities'

CREATE TABLE #UserIdentity (
    [Id]        [bigint] IDENTITY(1,1) NOT NULL,
    [UserId]    [nvarchar](50) COLLATE DATABASE_DEFAULT NOT NULL,
    [Index]     [bigint] NOT NULL,
    [Provider]  [nvarchar](50) COLLATE DATABASE_DEFAULT NOT NULL
);

INSERT INTO #UserIdentity (UserId, [Index], [Provider])
SELECT DISTINCT
    [User].Id as 'UserId',
    userIdentity.[key] as [Index],
    JSON_VALUE(userIdentity.value, '$.IdentityProviderName') as [Provider]
FROM [User]
CROSS APPLY OPENJSON([JSON], '$.Identities') userIdentity

SET IDENTITY_INSERT [UserIdentity] ON

INSERT INTO [UserIdentity] ([Id], [UserId], [Provider])
SELECT [Id], [UserId], [Provider]
FROM #UserIdentity

SET IDENTITY_INSERT [UserIdentity] OFF

PRINT 'Normalization - User: Migrating User Identity Claims'

INSERT INTO [UserIdentityClaim]
SELECT
    ui.Id as [UserIdentityId],
    claims.[key],
    jsonValues.[Value],
    COALESCE(jsonValues.[IsIdentifyingClaim], 0) as [IsIdentifyingClaim],
    COALESCE(jsonValues.[IsServerSideOnly], 0) as [IsServerSideOnly]
FROM [User]
CROSS APPLY OPENJSON([User].Json, '$.Identities') userIdentity
CROSS APPLY OPENJSON(userIdentity.value, '$.Claims') claims
CROSS APPLY OPENJSON(claims.value) WITH (
    [Value]                 nvarchar(max) '$.Value',
    [IsIdentifyingClaim]    BIT '$.IsIdentifyingClaim',
    [IsServerSideOnly]      BIT '$.IsServerSideOnly'
) AS jsonValues
INNER JOIN #UserIdentity ui
    ON [User].Id = ui.UserId
    AND userIdentity.[key] = ui.[Index]
GO
PRINT 'Normalization - User: Add constraints to User Tables'

ALTER TABLE [dbo].[UserIdentity]        ADD CONSTRAINT PK_UserIdentity_Id       PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[UserIdentityClaim]   ADD CONSTRAINT PK_UserIdentityClaim_Id  PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[UserExternalProvider]   ADD CONSTRAINT PK_UserExternalProvider_Id  PRIMARY KEY CLUSTERED ([Id]);

ALTER TABLE [dbo].[UserIdentity]        WITH CHECK ADD CONSTRAINT [FK_UserIdentity_UserId]              FOREIGN KEY([UserId])         REFERENCES [dbo].[User] ([Id]) ON DELETE CASCADE
ALTER TABLE [dbo].[UserIdentityClaim]   WITH CHECK ADD CONSTRAINT [FK_UserIdentityClaim_UserIdentityId] FOREIGN KEY([UserIdentityId]) REFERENCES [dbo].[UserIdentity] ([Id]) ON DELETE CASCADE

ALTER TABLE [dbo].[UserExternalProvider]              WITH CHECK ADD CONSTRAINT [FK_UserExternalProvider_UserId]                  FOREIGN KEY([UserId])       REFERENCES [dbo].[User] ([Id]) ON DELETE CASCADE
ALTER TABLE [dbo].[UserExternalProviderSecurityGroup] WITH CHECK ADD CONSTRAINT [FK_UserExternalProviderSecurityGroup_UserExternalProviderId] FOREIGN KEY([UserExternalProviderId])   REFERENCES [dbo].[UserExternalProvider] ([Id]) ON DELETE CASCADE
GO
PRINT 'Normalization - User: Drop JSON column'

ALTER TABLE [dbo].[User] DROP COLUMN [JSON]
GO
EXEC sp_rename 'dbo.RunbookRunHistory.RunbookRunId', 'Id', 'COLUMN'
GO
ALTER procedure [dbo].[UpdateRunbookRunHistory] (
    @quick bit = 1
)
as
begin
    declare @lastCreated datetimeoffset

    select @lastCreated = MAX(Created) from RunbookRunHistory

    if (@quick = 0)
    begin
        set @lastCreated = NULL
    end

    merge RunbookRunHistory as target
    using (select
        rr.Id as Id,
        rr.Name as RunbookRunName,
        rr.IsPublished,
        rr.SpaceId as SpaceId,
        p.Id as ProjectId,
        p.Name as ProjectName,
        p.Slug as ProjectSlug,
        rb.Id as RunbookId,
        rb.Name as RunbookName,
        tenant.Id as TenantId,
        tenant.Name as TenantName,
        env.Id as EnvironmentId,
        env.Name as EnvironmentName,
        rs.Id as RunbookSnapshotId,
        rs.Name as RunbookSnapshotName,
        t.Id as TaskId,
        t.State as TaskState,
        rr.Created as Created,
        t.QueueTime as QueueTime,
        t.StartTime as StartTime,
        t.CompletedTime as CompletedTime,
        (case t.CompletedTime
            when null then null
            else (DATEDIFF(SECOND, QueueTime, CompletedTime))
        end) as DurationSeconds,
        rr.DeployedBy as DeployedBy
        from RunbookRun rr
        inner join RunbookSnapshot rs on (rs.Id = rr.RunbookSnapshotId)
        inner join ServerTask t on (t.Id = rr.TaskId)
        inner join Project p on (p.Id = rr.ProjectId)
        inner join DeploymentEnvironment env on (env.Id = rr.EnvironmentId)
        inner join Runbook rb on (rb.Id = rs.RunbookId)
        left join tenant on (rr.tenantId = tenant.Id)
        where t.State not in ('Queued', 'Cancelling', 'Canceling', 'Executing')
            and (@lastCreated is null or
                -- Call the last task ever created 'T'.
                -- Tasks that finished after T (including T or any other task that started after) should be included.
                -- Tasks that finished before T should have already been caught the last time we updated the history,
                -- because they must have completed before T-1.
                (rr.Created >= @lastCreated or
                 t.CompletedTime >= @lastCreated)
            )
        ) as source(Id, RunbookRunName, IsPublished, SpaceId, ProjectId, ProjectName, ProjectSlug, RunbookId, RunbookName, TenantId, TenantName, EnvironmentId, EnvironmentName, RunbookSnapshotId, RunbookSnapshotName, TaskId, TaskState, Created, QueueTime, StartTime, CompletedTime, DurationSeconds, DeployedBy)
    on (target.Id = source.Id)
    when matched then UPDATE SET
            ProjectId = source.ProjectId,
            ProjectName = source.ProjectName,
            ProjectSlug = source.ProjectSlug,
            RunbookId = source.RunbookId,
            RunbookName = source.RunbookName,
            IsPublished = source.IsPublished,
            TenantId = source.TenantId,
            TenantName = source.TenantName,
            EnvironmentId = source.EnvironmentId,
            EnvironmentName = source.EnvironmentName,
            RunbookSnapshotName = source.RunbookSnapshotName,
            TaskState = source.TaskState,
            Created = source.Created,
            QueueTime = source.QueueTime,
            StartTime = source.StartTime,
            CompletedTime = source.CompletedTime,
            DurationSeconds = source.DurationSeconds,
            DeployedBy = source.DeployedBy
    when not matched then
        INSERT (Id, RunbookRunName, IsPublished, SpaceId, ProjectId, ProjectName, ProjectSlug, RunbookId, RunbookName, TenantId, TenantName, EnvironmentId, EnvironmentName, RunbookSnapshotId, RunbookSnapshotName, TaskId, TaskState, Created, QueueTime, StartTime, CompletedTime, DurationSeconds, DeployedBy)
        VALUES (source.Id, source.RunbookRunName, source.IsPublished, source.SpaceId, source.ProjectId, source.ProjectName, source.ProjectSlug,  source.RunbookId, source.RunbookName, source.TenantId, source.TenantName, source.EnvironmentId, source.EnvironmentName, source.RunbookSnapshotId, source.RunbookSnapshotName, source.TaskId, source.TaskState, source.Created, source.QueueTime, source.StartTime, source.CompletedTime, source.DurationSeconds, source.DeployedBy)
    ;

    if (@quick = 0)
    begin
        -- Fix up projects, tenants, environments, runbooks and snapshots that may have been renamed
        update RunbookRunHistory set
            RunbookRunHistory.EnvironmentName = env.Name
            from RunbookRunHistory
            inner join DeploymentEnvironment env on env.Id = RunbookRunHistory.EnvironmentId
        update RunbookRunHistory set
            RunbookRunHistory.ProjectName = proj.Name,
            RunbookRunHistory.ProjectSlug = proj.Slug
            from RunbookRunHistory
            inner join Project proj on proj.Id = RunbookRunHistory.ProjectId
        update RunbookRunHistory set
            RunbookRunHistory.RunbookSnapshotName = rel.Name
            from RunbookRunHistory
            inner join RunbookSnapshot rel on rel.Id = RunbookRunHistory.RunbookSnapshotId
        update RunbookRunHistory set
            RunbookRunHistory.TenantName = rel.Name
            from RunbookRunHistory
            inner join Tenant rel on rel.Id = RunbookRunHistory.TenantId
        update RunbookRunHistory set
            RunbookRunHistory.RunbookName = rel.Name
            from RunbookRunHistory
            inner join Runbook rel on rel.Id = RunbookRunHistory.RunbookId
    end
end
GO
CREATE TABLE [dbo].[ProjectTriggerExecution] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_ProjectTriggerExecution_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [ProjectTriggerId]  [nvarchar](50) NOT NULL,
    [ExecutedAt]        [datetimeoffset](7) NOT NULL,
    [RanToCompletion]   [bit] NOT NULL,
    [ActionInvoked]     [bit] NOT NULL,
    [Reason]            [nvarchar](max) NOT NULL,
    [JSON]              [nvarchar](max) NOT NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL
    CONSTRAINT [FK_ProjectTriggerExecution_ProjectTriggerId] FOREIGN KEY ([ProjectTriggerId]) REFERENCES [dbo].[ProjectTrigger] ([Id]) ON DELETE CASCADE,
)
GO
CREATE NONCLUSTERED INDEX [IX_ProjectTriggerExecution_ProjectTriggerId_ExecutedAt] ON [dbo].[ProjectTriggerExecution] (
    [ProjectTriggerId] ASC,
    [ExecutedAt] DESC
)
GO
CREATE TABLE [dbo].[Feature] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_Feature_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [Name]              [nvarchar](200) NOT NULL,
    [Slug]              [nvarchar](200) NOT NULL,
    [Description]       [nvarchar](1000) NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL,
    CONSTRAINT [FK_Feature_Space] FOREIGN KEY ([SpaceId]) REFERENCES [dbo].[Space] ([Id]),
    CONSTRAINT [FK_Feature_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id])
)

CREATE TABLE [dbo].[Toggle] (
    [FeatureId]                 [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId]   [nvarchar](50) NOT NULL,
    [IsEnabled]                 [bit] NOT NULL CONSTRAINT [DF_Toggle_IsEnabled] DEFAULT 0,
    [ToggleStrategy]            [nvarchar](50) NOT NULL,
    [TenantTargetingStrategy]   [nvarchar](50) NOT NULL,
    [RolloutPercentage]         INT NULL,
    CONSTRAINT [PK_Toggle] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId]),
    CONSTRAINT [FK_Toggle_DeploymentEnvironment] FOREIGN KEY ([DeploymentEnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment] ([Id]),
    CONSTRAINT [FK_Toggle_Feature] FOREIGN KEY ([FeatureId]) REFERENCES [dbo].[Feature] ([Id]) ON DELETE CASCADE
)

CREATE TABLE [dbo].[ToggleTenant] (
    [FeatureId] [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId] [nvarchar](50) NOT NULL,
    [TenantId] [nvarchar](50) NOT NULL,
    CONSTRAINT [PK_ToggleTenant] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId], [TenantId]),
    CONSTRAINT [FK_ToggleTenant_Toggle] FOREIGN KEY ([FeatureId], [DeploymentEnvironmentId]) REFERENCES [dbo].[Toggle] ([FeatureId], [DeploymentEnvironmentId]) ON DELETE CASCADE,
    CONSTRAINT [FK_ToggleTenant_Tenant] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id])
)

CREATE TABLE [dbo].[ToggleSegment] (
    [FeatureId] [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId] [nvarchar](50) NOT NULL,
    [Segment] [nvarchar](200) NOT NULL,
    CONSTRAINT [PK_ToggleSegment] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId], [Segment]),
    CONSTRAINT [FK_ToggleSegment_Toggle] FOREIGN KEY ([FeatureId], [DeploymentEnvironmentId]) REFERENCES [dbo].[Toggle] ([FeatureId], [DeploymentEnvironmentId]) ON DELETE CASCADE
)
GO
PRINT 'Creating DeploymentTargetTag Table'

CREATE TABLE [dbo].[DeploymentTargetTag] (
    [Id]       [int] NOT NULL,
    [Name]     [nvarchar](200) NOT NULL,
    [Slug]     [nvarchar](200) NOT NULL,
    [SpaceId]  [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] ROWVERSION NOT NULL
);

CREATE TABLE [dbo].[DeploymentTargetTagMachine] (
    [Id]       [bigint] IDENTITY(1,1) NOT NULL,
    [TargetTagId] [int] NOT NULL,
    [MachineId] [nvarchar](50) NOT NULL
);

ALTER TABLE [dbo].[DeploymentTargetTag] ADD CONSTRAINT [PK_DeploymentTargetTag] PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [PK_DeploymentTargetTagMachine] PRIMARY KEY CLUSTERED ([Id]);

ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [FK_DeploymentTargetTagMachine_DeploymentTargetTag_TargetTagId] FOREIGN KEY ([TargetTagId]) REFERENCES [dbo].[DeploymentTargetTag] ([Id]) ON DELETE CASCADE;
GO
PRINT 'Normalization - WorkerPool: Updating schema'

ALTER TABLE [dbo].[WorkerPool] ADD
    [Description] NVARCHAR(MAX) NULL,
    [WorkerType] NVARCHAR(MAX) NULL,
    [LastModified] DATETIMEOFFSET(7) NULL
GO
PRINT 'Normalization - WorkerPool: Removing nullability from columns'

ALTER TABLE [dbo].[WorkerPool] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL
GO
PRINT 'Normalization - WorkerPool: Dropping JSON column'

ALTER TABLE [dbo].[WorkerPool] DROP COLUMN [JSON]
GO
DROP INDEX IF EXISTS [IX_VariableSet_OwnerId] ON [dbo].[VariableSet]
CREATE NONCLUSTERED INDEX [IX_VariableSet_OwnerId] ON [dbo].[VariableSet] ([OwnerId])
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[ScriptExecution]') AND [c].[name] = N'IsSuccess');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [dbo].[ScriptExecution] DROP COLUMN [IsSuccess];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[MachineExecution]') AND [c].[name] = N'HasSucceeded');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[MachineExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [dbo].[MachineExecution] DROP COLUMN [HasSucceeded];
GO
ALTER TABLE [dbo].[ScriptExecution] ADD [exitCode] int NULL;
GO
ALTER TABLE [dbo].[MachineExecution] ADD [BootstrapperScriptGeneratorName] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[MachineExecution] ADD [Error] int NOT NULL CONSTRAINT DF_MachineExecution_Error DEFAULT 0;
GO
ALTER TABLE [dbo].[MachineExecution] ADD [ExecutionTargetDetails] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[MachineExecution] ADD [Platform] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[MachineExecution] ADD [RunningPackageCheckFragment] bit NOT NULL CONSTRAINT DF_MachineExecution_RunningPackageCheckFragment DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [dbo].[MachineExecution] ADD [RunningToolInstallation] bit NOT NULL CONSTRAINT DF_MachineExecution_RunningToolInstallation DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [dbo].[MachineExecution] ADD [ToolFlavourIdsRequired] nvarchar(max) NOT NULL CONSTRAINT DF_MachineExecution_ToolFlavourIdsRequired DEFAULT N'';
GO
ALTER TABLE [dbo].[MachineExecution] ADD [ToolInstallationAttempts] int NOT NULL CONSTRAINT DF_MachineExecution_ToolInstallationAttempts DEFAULT 0;
GO
ALTER TABLE [dbo].[MachineExecution] ADD [ToolExecutionAttempts] int NOT NULL CONSTRAINT DF_MachineExecution_ToolExecutionAttempts DEFAULT 0;
GO
CREATE TABLE [dbo].[UserFavouriteProject] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_UserFavouriteProject_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [UserId]            [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL,
    CONSTRAINT [FK_UserFavouriteProject_UserId] FOREIGN KEY ([UserId]) REFERENCES [dbo].[User] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_UserFavouriteProject_ProjectId] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [UQ_UserFavouriteProject_UserIdProjectIdUnique] UNIQUE([UserId], [ProjectId])
)
GO
CREATE NONCLUSTERED INDEX [IX_UserFavouriteProject_UserId_ProjectId] ON [dbo].[UserFavouriteProject] (
    [UserId] ASC,
    [ProjectId] ASC
)
GO
PRINT 'Normalization - Tenant: Adding new columns to Tenant table, and creating TenantProjectEnvironment and TenantTag tables'

ALTER TABLE [dbo].[Tenant] ADD
    [Description] NVARCHAR(MAX) NULL, -- Set to non-nullable later
    [LogoAttachmentKey] NVARCHAR(MAX) NULL, -- Does not need to be MAX, but we didn't determine an upper bound. Could be improved later
    [LogoAttachmentMimeType] NVARCHAR(MAX) NULL, -- As above, does not need to be MAX
    [Icon_Id] NVARCHAR(MAX) NULL, -- As above, does not need to be MAX
    [Icon_Color] NVARCHAR(MAX) NULL, -- As above, does not need to be MAX
    [LastModified] [datetimeoffset](7) NULL; -- Set to non-nullable later

-- Note: We typically use singular names e.g. TenantProjectEnvironment, but because this carries an array in JSON, plural is more correct
CREATE TABLE [dbo].[TenantProjectEnvironments] (
    TenantId NVARCHAR(50) NOT NULL,
    ProjectId NVARCHAR(50) NOT NULL, -- Indexed, added after data insert
    DeploymentEnvironmentIds nvarchar(MAX) NOT NULL, -- contains an array as a json string

    CONSTRAINT PK_TenantProjectEnvironments PRIMARY KEY CLUSTERED ([TenantId], [ProjectId]),
    CONSTRAINT FK_TenantProjectEnvironments_TenantId FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id]) ON DELETE CASCADE
    -- No foreign key to projects, we don't currently have any guarantee the project ID referenced exists
    -- TenantId is effectively indexed by virtue of being first in the primary key.
);

CREATE TABLE [dbo].[TenantTag] (
    TenantId NVARCHAR(50) NOT NULL,
    TagId NVARCHAR(110) NOT NULL, -- 50 for the TagSet ID, 50 for the Tag ID, 10 for some headroom. Indexed, added after data insert

    CONSTRAINT PK_TenantTag PRIMARY KEY CLUSTERED ([TenantId], [TagId]),
    CONSTRAINT FK_TenantTag_TenantId FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id]) ON DELETE CASCADE
    -- TenantId is effectively indexed by virtue of being first in the primary key.
);
GO
PRINT 'Normalization - Tenant: Populating TenantProjectEnvironments table from JSON column'

INSERT INTO [TenantProjectEnvironments]
SELECT t.[Id] AS TenantId, p.[key] AS ProjectId, COALESCE(p.value, '[]') AS DeploymentEnvironmentIds
    FROM [dbo].[Tenant] AS t
    CROSS APPLY (
        -- We are handling multiple dictionary keys here which are either identical, or differ by case.
        -- we partition by the key (using DB collation to group multiple-cased-versions together) then
        -- select the last row using ROW_NUMBER; This matches the old behaviour where Newtonsoft.json
        -- would pick the last value where a key was duplicated (Yes, you can have the same key twice in a JSON object)
        SELECT TOP 1 WITH TIES
            [JSON].[key], [JSON].[value]
        FROM (
            SELECT [key], [value], ROW_NUMBER() OVER (ORDER BY (SELECT NULL)) AS [RowNumber]
            FROM OPENJSON(t.[JSON], '$.ProjectEnvironments')) [JSON]
        ORDER BY ROW_NUMBER() OVER (PARTITION BY [JSON].[key] COLLATE database_default ORDER BY [JSON].[RowNumber] DESC)
    ) AS p;

CREATE INDEX IX_TenantProjectEnvironments_ProjectId ON [dbo].[TenantProjectEnvironments] ([ProjectId]);
GO
PRINT 'Normalization - Tenant: Populating TenantTag table from TenantTags column'

INSERT INTO [dbo].[TenantTag] ([TenantId], [TagId])
SELECT DISTINCT [Id], value FROM [dbo].[Tenant]
CROSS APPLY STRING_SPLIT([TenantTags], '|')
WHERE value <> '';

CREATE INDEX IX_TenantTag_TagId ON [dbo].[TenantTag] ([TagId]);
GO
PRINT 'Normalization - Tenant: Cleaning up'

ALTER TABLE [dbo].[Tenant] ALTER COLUMN [Description] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Tenant] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[Tenant] DROP COLUMN [JSON], [ProjectIds], [TenantTags];
GO
ALTER FUNCTION [dbo].[fnAreTagRulesSatisfied]
(
	@tags NVARCHAR(MAX)
)
RETURNS TABLE
AS
RETURN (
	SELECT * FROM Tenant
	WHERE EXISTS (
		SELECT * FROM
		(
			SELECT COUNT(*) TagSetCount, SUM(HasTag) TagSetsPresent
			FROM (
				SELECT DISTINCT SUBSTRING(Value, 0, CHARINDEX('/', Value, 0)) AS TagSetId
				FROM [fnSplitReferenceCollectionAsTable](@tags)
			) TagSets
			LEFT JOIN (
				SELECT DISTINCT TagSetId, 1 AS HasTag
				FROM (
					SELECT TT.TagId, SUBSTRING(TT.TagId, 0, CHARINDEX('/', TT. TagId, 0)) as TagSetId
					FROM TenantTag AS TT
                    WHERE TT.TenantId = Tenant.Id
				) AS F
				WHERE TagId IN (
					SELECT Value
					FROM [fnSplitReferenceCollectionAsTable](@tags)
				)
				GROUP BY TagSetId
			) T ON T.TagSetId =  TagSets.TagSetId
		) X
		WHERE TagSetCount = TagSetsPresent
	)
)
GO
PRINT 'Normalization - Artifact: Adding new columns to Artifact table'

ALTER TABLE [dbo].[Artifact] ADD
    [Source] NVARCHAR(MAX) NULL,
    [LogCorrelationId] NVARCHAR(MAX) NULL,
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - Artifact: Cleaning up'

ALTER TABLE [dbo].[Artifact] ALTER COLUMN [LastModified] datetimeoffset(7) not null;
ALTER TABLE [dbo].[Artifact] DROP COLUMN [JSON];
GO
PRINT 'Normalization - ApiKey: Adding new columns to ApiKey table'

ALTER TABLE [dbo].[ApiKey] ADD
    [Purpose] NVARCHAR(MAX) NULL, -- Set to non-nullable later
    [ApiKeyHint] NVARCHAR(MAX) NULL, -- Set to non-nullable later
    [LastModified] [datetimeoffset](7) NULL; -- Set to non-nullable later
GO
PRINT 'Normalization - ApiKey: Cleaning up'

ALTER TABLE [dbo].[ApiKey] ALTER COLUMN [Purpose] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[ApiKey] ALTER COLUMN [ApiKeyHint] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[ApiKey] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[ApiKey] DROP COLUMN [JSON];
GO
EXEC sp_rename N'[dbo].[ScriptExecution].[exitCode]', N'ExitCode', N'COLUMN';
GO
CREATE TABLE [dbo].[ExecutionTargetDetails] (
    [MachineExecutionId] nvarchar(450) NOT NULL,
    [OperatingSystemMajorVersion] int NULL,
    [OperatingSystemMinorVersion] int NULL,
    [OperatingSystemName] nvarchar(max) NULL,
    [Architecture] nvarchar(max) NULL,
    [SupportsSetSid] bit NOT NULL,
    [BootstrapperName] nvarchar(max) NULL,
    CONSTRAINT [PK_ExecutionTargetDetails] PRIMARY KEY ([MachineExecutionId]),
    CONSTRAINT [FK_ExecutionTargetDetails_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [dbo].[MachineExecution] ([Id]) ON DELETE CASCADE
);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[MachineExecution]') AND [c].[name] = N'ExecutionTargetDetails');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[MachineExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [dbo].[MachineExecution] DROP COLUMN [ExecutionTargetDetails];
GO
PRINT 'Normalization - Blob: Adding new columns to Blob table'

ALTER TABLE [dbo].[Blob] ADD
    [DataVersion] ROWVERSION NOT NULL,
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - Blob: Cleaning up'

ALTER TABLE [dbo].[Blob] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[Blob] DROP COLUMN [JSON];
GO
CREATE TABLE [dbo].[ServiceMessage] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [ScriptExecutionId] nvarchar(450) NULL,
    CONSTRAINT [PK_ServiceMessage] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [dbo].[ScriptExecution] ([Id])
);
GO
CREATE TABLE [dbo].[ServiceMessageProperty] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Value] nvarchar(max) NOT NULL,
    [ServiceMessageId] uniqueidentifier NULL,
    CONSTRAINT [PK_ServiceMessageProperty] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [dbo].[ServiceMessage] ([Id])
);
GO
CREATE INDEX [IX_ServiceMessage_ScriptExecutionId] ON [dbo].[ServiceMessage] ([ScriptExecutionId]);
GO
CREATE INDEX [IX_ServiceMessageProperty_ServiceMessageId] ON [dbo].[ServiceMessageProperty] ([ServiceMessageId]);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[ScriptExecution]') AND [c].[name] = N'ServiceMessages');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [dbo].[ScriptExecution] DROP COLUMN [ServiceMessages];
GO
PRINT 'Normalization - SampleProject: Updating schema'

ALTER TABLE [dbo].[SampleProject] ADD [Name] NVARCHAR(MAX) NULL
GO
PRINT 'Normalization - SampleProject: Removing nullability from columns'

ALTER TABLE [dbo].[SampleProject] ALTER COLUMN [Name] NVARCHAR(MAX) NOT NULL
GO
PRINT 'Normalization - SampleProject: Dropping JSON column'

ALTER TABLE [dbo].[SampleProject] DROP COLUMN [JSON]
GO
PRINT 'Normalization - DeletedSpace: Adding new columns to DeletedSpace table'

ALTER TABLE [dbo].[DeletedSpace] ADD
    [LogoAttachmentKey] NVARCHAR(MAX) NULL, -- Does not need to be MAX, but we didn't determine an upper bound. Could be improved later
    [LogoAttachmentMimeType] NVARCHAR(MAX) NULL -- As above, does not need to be MAX
GO
PRINT 'Normalization - DeletedSpace: Cleaning up'

ALTER TABLE [dbo].[DeletedSpace] DROP COLUMN [JSON];
GO
PRINT 'Normalization - OctopusServerInstallationHistory: Drop JSON column'

ALTER TABLE [dbo].[OctopusServerInstallationHistory] DROP COLUMN [JSON];
GO
ALTER TABLE [dbo].[UserOnboarding] ADD [TargetTagNewConceptCalloutDismissedDate] [datetimeoffset](7) NULL;
GO
PRINT 'Normalization - ProjectGroup: Adding new column to ProjectGroup table'

ALTER TABLE [dbo].[ProjectGroup] ADD
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - ProjectGroup: Setting column to non-nullable'

ALTER TABLE [dbo].[ProjectGroup] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
GO
ALTER TABLE [dbo].[UserExternalProviderSecurityGroup]
ADD CONSTRAINT [PK_UserExternalProviderSec] PRIMARY KEY CLUSTERED ([Id])
GO
CREATE NONCLUSTERED INDEX [IX_UserExternalSecurityGroup_UserExternalProviderId]
ON [dbo].[UserExternalProviderSecurityGroup] ([UserExternalProviderId])
GO
CREATE TABLE [dbo].[BuildInformationDedupeMigrationState] ([Id] [nvarchar](50) NOT NULL,
                              [SizeInBytes] [bigint] NOT NULL,
                              [HasFinished] [bit] NOT NULL,
                              [HasErrored] [bit] NOT NULL,
                        CONSTRAINT [PK_BuildInformationDedupeMigrationState] PRIMARY KEY ([Id]))
GO
CREATE INDEX IX_BuildInformationDedupeMigrationState_SizeInBytes ON [dbo].[BuildInformationDedupeMigrationState] ([SizeInBytes])
GO
CREATE INDEX IX_BuildInformationDedupeMigrationState_HasFinished ON [dbo].[BuildInformationDedupeMigrationState] ([HasFinished])
GO
PRINT 'Normalization - EventRetentionRun: Adding new columns'

ALTER TABLE [dbo].[EventRetentionRun] ADD
    [NextRunTime] DATETIMEOFFSET(7) NULL, -- set to non-null later
    [RunResult] NVARCHAR(50) NULL -- Holds a programmatic enum value
GO
PRINT 'Normalization - EventRetentionRun: Cleaning up'

ALTER TABLE [dbo].[EventRetentionRun] ALTER COLUMN [NextRunTime] DATETIMEOFFSET(7) NOT NULL;
ALTER TABLE [dbo].[EventRetentionRun] DROP COLUMN [JSON];
GO
PRINT(N'Normalization - DeploymentTargetMetadataInspection: Cleaning up')
ALTER TABLE [dbo].[DeploymentTargetMetadataInspection] ALTER COLUMN [DeploymentTargetMetadata] NVARCHAR(MAX) NOT NULL;
GO
ALTER TABLE [dbo].[DeploymentFreezeOverride] ADD FreezeOverrideType [nvarchar](50) NULL
GO
ALTER TABLE [dbo].[DeploymentFreezeOverride] ALTER COLUMN FreezeOverrideType [nvarchar](50) NOT NULL
GO
ALTER TABLE [dbo].[DeploymentFreezeOverride] WITH CHECK ADD CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId] FOREIGN KEY ([DeploymentId]) REFERENCES [dbo].[Deployment](Id) ON DELETE CASCADE
GO
PRINT 'Normalization - OctopusServerNode: Adding new columns to OctopusServerNode table'

ALTER TABLE [dbo].[OctopusServerNode] ADD
    [DataVersion] ROWVERSION NOT NULL,
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - OctopusServerNode: Cleaning up'

ALTER TABLE [dbo].[OctopusServerNode] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[OctopusServerNode] DROP COLUMN [JSON];
GO
if exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA = 'dbo' and TABLE_NAME = 'GitEntityStash') drop table [dbo].[GitEntityStash]
GO
PRINT 'Normalization - DynamicInfrastructureLifecycle: Adding new columns to table'

ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ADD
    [DeploymentTargetId] NVARCHAR(50) NULL, -- Set to non-nullable later
    [Name] NVARCHAR(200) NULL, -- Set to non-nullable later
    [LastCheckQueuedTime] [DATETIMEOFFSET](7) NULL,
    [UnhealthyCheckCount] INT NULL, -- Set to non-nullable later
    [Settings_HealthyCheckInterval] NVARCHAR(MAX) NULL,
    [Settings_UnhealthyCheckInterval] NVARCHAR(MAX) NULL,
    [Settings_MaxUnhealthyCount] INT NULL;
GO
PRINT 'Normalization - DynamicInfrastructureLifecycle: Cleaning up'

ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ALTER COLUMN [DeploymentTargetId] NVARCHAR(50) NOT NULL;
ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ALTER COLUMN [Name] NVARCHAR(200) NOT NULL;
ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] ALTER COLUMN [UnhealthyCheckCount] INT NOT NULL;
ALTER TABLE [dbo].[DynamicInfrastructureLifecycle] DROP COLUMN [JSON];
GO
ALTER TABLE [KubernetesTaskResourceStatus] DROP COLUMN [JSON]
GO
PRINT 'Normalization - DatabaseMaintenance: Adding LastModified column to DatabaseMaintenance table'

ALTER TABLE [dbo].[DatabaseMaintenance] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - DatabaseMaintenance: Cleaning up'

ALTER TABLE [dbo].[DatabaseMaintenance] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
GO
ALTER TABLE [dbo].[ServerTask] ADD Weight [int] NOT NULL CONSTRAINT DF_ServerTask_Weight DEFAULT(0)
GO
ALTER VIEW [dbo].[Dashboard] AS
SELECT
   d.Id AS Id,
   d.Created AS Created,
   d.ProjectId AS ProjectId,
   d.EnvironmentId AS EnvironmentId,
   d.ReleaseId AS ReleaseId,
   d.TaskId AS TaskId,
   d.ChannelId AS ChannelId,
   d.SpaceId AS SpaceId,
   CurrentOrPrevious,
   t.[State] AS [State],
   ISNULL(COALESCE((
       SELECT TOP 1 CONVERT(bit, 1)
       FROM Interruption I
       WHERE I.TaskId = t.Id AND I.[Status] = 'Pending'
   ), CONVERT(bit, 0)), 0) AS HasPendingInterruptions,
   t.HasWarningsOrErrors AS HasWarningsOrErrors,
   t.ErrorMessage AS ErrorMessage,
   t.QueueTime AS QueueTime,
   t.StartTime AS StartTime,
   t.CompletedTime AS CompletedTime,
   r.[Version] AS [Version]
FROM
(
   SELECT
       'C' AS CurrentOrPrevious,
       d.Id AS Id,
       d.Created AS Created,
       d.ProjectId AS ProjectId,
       d.EnvironmentId AS EnvironmentId,
       d.ReleaseId AS ReleaseId,
       d.TaskId AS TaskId,
       d.ChannelId AS ChannelId,
       d.SpaceId AS SpaceId,
       ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId ORDER BY Created DESC) AS [Rank]
   FROM [Deployment] d
   INNER JOIN [ServerTask] t
   ON t.Id = d.TaskId
       AND t.SpaceId = d.SpaceId
   WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
   UNION
   SELECT
       'P' AS CurrentOrPrevious,
       d.Id AS Id,
       d.Created AS Created,
       d.ProjectId AS ProjectId,
       d.EnvironmentId AS EnvironmentId,
       d.ReleaseId AS ReleaseId,
       d.TaskId AS TaskId,
       d.ChannelId AS ChannelId,
       d.SpaceId AS SpaceId,
       ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId ORDER BY Created DESC) AS [Rank]
   FROM [Deployment] d
   INNER JOIN [ServerTask] t
   ON t.Id = d.TaskId
       AND t.SpaceId = d.SpaceId
   LEFT HASH JOIN
   (
       SELECT
           Id,
           SpaceId
       FROM
       (
           SELECT
               d.Id AS Id,
               d.SpaceId AS SpaceId,
               ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId ORDER BY Created DESC) AS [Rank]
           FROM [Deployment] d
           INNER JOIN [ServerTask] t
           ON t.Id = d.TaskId
               AND t.SpaceId = d.SpaceId
           WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
       ) AS LatestDeployment
       WHERE [Rank] = 1
   ) AS l
   ON d.Id = l.Id
       AND d.SpaceId = l.SpaceId
   WHERE t.State = 'Success'
       AND l.Id IS NULL
) AS d
INNER JOIN [ServerTask] t
ON t.Id = d.TaskId
   AND t.SpaceId = d.SpaceId
INNER JOIN [Release] r
ON r.Id = d.ReleaseId
   AND r.SpaceId = d.SpaceId
WHERE ([Rank] = 1 AND CurrentOrPrevious = 'P') OR ([Rank] = 1 AND CurrentOrPrevious = 'C')
GO
ALTER VIEW [dbo].[MultiTenancyDashboard] AS
SELECT
   d.Id AS Id,
   d.Created AS Created,
   d.ProjectId AS ProjectId,
   d.EnvironmentId AS EnvironmentId,
   d.ReleaseId AS ReleaseId,
   d.TenantId AS TenantId,
   d.TaskId AS TaskId,
   d.ChannelId AS ChannelId,
   d.SpaceId AS SpaceId,
   CurrentOrPrevious,
   t.[State] AS [State],
   ISNULL(COALESCE((
    	SELECT TOP 1 CONVERT(bit, 1)
    	FROM Interruption I
    	WHERE I.TaskId = t.Id AND I.[Status] = 'Pending'
   ), CONVERT(bit, 0)), 0) AS HasPendingInterruptions,
   t.HasWarningsOrErrors AS HasWarningsOrErrors,
   t.ErrorMessage AS ErrorMessage,
   t.QueueTime AS QueueTime,
   t.StartTime AS StartTime,
   t.CompletedTime AS CompletedTime,
   r.[Version] AS [Version]
FROM
(
   SELECT
    	'C' AS CurrentOrPrevious,
    	d.Id AS Id,
    	d.Created AS Created,
    	d.ProjectId AS ProjectId,
    	d.EnvironmentId AS EnvironmentId,
    	d.ReleaseId AS ReleaseId,
    	d.TenantId AS TenantId,
    	d.TaskId AS TaskId,
    	d.ChannelId AS ChannelId,
    	d.SpaceId AS SpaceId,
    	ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId, d.TenantId ORDER BY Created DESC) AS [Rank]
   FROM [Deployment] d
   INNER JOIN [ServerTask] t
   ON t.Id = d.TaskId
   WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
   UNION
   SELECT
    	'P' AS CurrentOrPrevious,
    	d.Id AS Id,
    	d.Created AS Created,
    	d.ProjectId AS ProjectId,
    	d.EnvironmentId AS EnvironmentId,
    	d.ReleaseId AS ReleaseId,
    	d.TenantId AS TenantId,
    	d.TaskId AS TaskId,
    	d.ChannelId AS ChannelId,
    	d.SpaceId AS SpaceId,
    	ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId, d.TenantId ORDER BY Created DESC) AS [Rank]
   FROM [Deployment] d
   INNER JOIN [ServerTask] t
   ON t.Id = d.TaskId
   WHERE t.State = 'Success'
    	AND d.Id NOT IN
   (
    	SELECT Id
    	FROM
    	(
    		SELECT
    			d.Id AS Id,
    			ROW_NUMBER() OVER (PARTITION BY d.EnvironmentId, d.ProjectId, d.TenantId ORDER BY Created DESC) AS [Rank]
    		FROM [Deployment] d
    		INNER JOIN [ServerTask] t
    		ON t.Id = d .TaskId
    		WHERE NOT ((t.State = 'Canceled' OR t.State = 'Cancelling') AND t.StartTime IS NULL)
    	) LatestDeployment
    	WHERE [Rank] = 1
   )
) d
INNER JOIN [ServerTask] t
ON t.Id = d.TaskId
INNER JOIN [Release] r
ON r.Id = d.ReleaseId
WHERE ([Rank] = 1 AND CurrentOrPrevious = 'P') OR ([Rank] = 1 AND CurrentOrPrevious = 'C')
GO
PRINT(N'ServerTask - Drop IX_ServerTask_Common index')

DROP INDEX [IX_ServerTask_Common] ON [dbo].[ServerTask]

PRINT(N'ServerTask - Create IX_ServerTask_Common INDEX')

CREATE NONCLUSTERED INDEX [IX_ServerTask_Common] ON [dbo].[ServerTask]
(
    [State] ASC,
    [Name] ASC,
    [ProjectId] ASC,
    [EnvironmentId] ASC,
    [TenantId] ASC,
    [Id] ASC
)
INCLUDE([Description],[QueueTime],[StartTime],[CompletedTime],[ConcurrencyTag],[HasWarningsOrErrors],[DurationSeconds],[ServerNodeId]) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
PRINT(N'ServerTask - Drop IX_ServerTask_TaskQueue_PopTask index')

DROP INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask]

PRINT(N'ServerTask - Create IX_ServerTask_TaskQueue_PopTask INDEX')

CREATE NONCLUSTERED INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask]
(
    [QueueTime] ASC,
    [State] ASC,
    [ConcurrencyTag] ASC,
    [ServerNodeId] ASC
)
INCLUDE([Name],[Description],[StartTime],[CompletedTime],[ErrorMessage],[HasWarningsOrErrors],[ProjectId],[EnvironmentId],[TenantId],[DurationSeconds],[JSON]) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
PRINT(N'ServerTask - Drop IX_ServerTask_SpaceIdName index')

DROP INDEX [IX_ServerTask_SpaceIdName] ON [dbo].[ServerTask]

PRINT(N'ServerTask - Create IX_ServerTask_SpaceIdName INDEX')

CREATE NONCLUSTERED INDEX [IX_ServerTask_SpaceIdName] ON [dbo].[ServerTask]
(
	[SpaceId] ASC,
	[Name] ASC
)
INCLUDE([State]) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
GO
PRINT(N'ServerTask - Drop HasPendingInterruptions column')

ALTER TABLE [dbo].[ServerTask] DROP COLUMN [HasPendingInterruptions]
GO
EXEC sp_rename 'ToggleSegment.Segment', 'Key', 'COLUMN';

ALTER TABLE [dbo].[ToggleSegment]
ADD [Value] nvarchar(200);
GO
ALTER TABLE [dbo].[ToggleSegment]
ALTER COLUMN [Value] nvarchar(200) NOT NULL;
GO
ALTER TABLE [dbo].[ToggleSegment]
DROP CONSTRAINT [PK_ToggleSegment];

ALTER TABLE [dbo].[ToggleSegment]
ADD CONSTRAINT [PK_ToggleSegment] PRIMARY KEY NONCLUSTERED ([FeatureId], [DeploymentEnvironmentId], [Key], [Value]);
GO
ALTER TABLE [dbo].[ExecutionTargetDetails] DROP CONSTRAINT [FK_ExecutionTargetDetails_MachineExecution_MachineExecutionId];
GO
EXEC sp_rename N'[dbo].[ExecutionTargetDetails].[MachineExecutionId]', N'CalamariExecutionId', N'COLUMN';
GO
CREATE TABLE [dbo].[CalamariExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [CalamariExecutionParameters] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [HasPassedPrecheck] bit NOT NULL,
    [RunningToolInstallation] bit NOT NULL,
    [RunningPackageCheckFragment] bit NOT NULL,
    [ToolInstallationAttempts] int NOT NULL,
    [ToolExecutionAttempts] int NOT NULL,
    [CurrentScriptExecutionId] nvarchar(450) NULL,
    [Error] int NOT NULL,
    [ToolFlavourIdsRequired] nvarchar(max) NOT NULL,
    [Platform] nvarchar(max) NULL,
    [BootstrapperScriptGeneratorName] nvarchar(max) NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_CalamariExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_CalamariExecution_DeploymentExecution_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [dbo].[DeploymentExecution] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_CalamariExecution_ScriptExecution_CurrentScriptExecutionId] FOREIGN KEY ([CurrentScriptExecutionId]) REFERENCES [dbo].[ScriptExecution] ([Id])
);
GO
CREATE INDEX [IX_CalamariExecution_CurrentScriptExecutionId] ON [dbo].[CalamariExecution] ([CurrentScriptExecutionId]);
GO
CREATE INDEX [IX_CalamariExecution_DeploymentExecutionId] ON [dbo].[CalamariExecution] ([DeploymentExecutionId]);
GO
ALTER TABLE [dbo].[ExecutionTargetDetails] ADD CONSTRAINT [FK_ExecutionTargetDetails_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [dbo].[CalamariExecution] ([Id]) ON DELETE CASCADE;
GO
DROP TABLE [dbo].[MachineExecution];
GO
ALTER TABLE [dbo].[KeyAllocation] ALTER COLUMN [Allocated] bigint not null;

-- CREATE PROCEDURE must be the first thing in any batch, drop the old proc here
IF EXISTS (SELECT NULL FROM sys.procedures WHERE name = 'GetNextKeyBlock' AND SCHEMA_NAME(schema_id) = 'dbo')
	DROP PROCEDURE dbo.GetNextKeyBlock
GO
CREATE PROCEDURE dbo.GetNextKeyBlock
(
	@collectionName nvarchar(50),
	@blockSize int
)
AS
BEGIN
	SET NOCOUNT ON
	DECLARE @result bigint

	UPDATE KeyAllocation
		SET @result = Allocated = (Allocated + @blockSize)
		WHERE CollectionName = @collectionName

	if (@@ROWCOUNT = 0)
	begin
		INSERT INTO KeyAllocation (CollectionName, Allocated) values (@collectionName, @blockSize)
		SELECT CAST(@blockSize as bigint) -- type must be the same as @result
	end

	SELECT @result
END
GO
IF SCHEMA_ID(N'Executions') IS NULL EXEC(N'CREATE SCHEMA [Executions];');
GO
ALTER SCHEMA [Executions] TRANSFER [dbo].[ServiceMessageProperty];
GO
ALTER SCHEMA [Executions] TRANSFER [dbo].[ServiceMessage];
GO
ALTER SCHEMA [Executions] TRANSFER [dbo].[ScriptExecution];
GO
ALTER SCHEMA [Executions] TRANSFER [dbo].[ExecutionTargetDetails];
GO
ALTER SCHEMA [Executions] TRANSFER [dbo].[DeploymentExecution];
GO
ALTER SCHEMA [Executions] TRANSFER [dbo].[CalamariExecution];
GO
PRINT 'Normalization - DashboardConfiguration: Setting IncludedTenantIds and IncludedTenantTags to NOT NULL'

ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedTenantIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedTenantTags] NVARCHAR(MAX) NOT NULL;
GO
PRINT 'Normalization - DataMigrationState: Setting JSON to NOT NULL'
ALTER TABLE [dbo].[DataMigrationState] ALTER COLUMN [JSON] NVARCHAR(MAX) NOT NULL;
GO
PRINT 'Normalization - DeploymentFreezeOverride: Adding LastModified column to DeploymentFreezeOverride table'

ALTER TABLE [dbo].[DeploymentFreezeOverride] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - DeploymentFreezeOverride: Cleaning up'

ALTER TABLE [dbo].[DeploymentFreezeOverride] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
GO
PRINT 'Normalization - Certificate: Setting Scopes to NOT NULL'
ALTER TABLE [dbo].[Certificate] ALTER COLUMN [EnvironmentIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Certificate] ALTER COLUMN [TenantIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Certificate] ALTER COLUMN [TenantTags] NVARCHAR(MAX) NOT NULL;
GO
IF NOT EXISTS (SELECT NULL FROM sys.table_types WHERE name = 'RelatedDocumentTableValuedParameter')
    CREATE TYPE dbo.RelatedDocumentTableValuedParameter AS TABLE ([DocumentId] NVARCHAR(400), [DocumentTable] NVARCHAR(400), [ReferenceId] NVARCHAR(400), [ReferenceTable] NVARCHAR(400))
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP CONSTRAINT [FK_DeploymentTargetTagMachine_DeploymentTargetTag_TargetTagId];
GO
ALTER TABLE [dbo].[DeploymentTargetTag] DROP CONSTRAINT [PK_DeploymentTargetTag];
GO
ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [Id];
GO
ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [Slug];
GO
EXEC sp_rename 'DeploymentTargetTag.Name', 'Tag', 'COLUMN';
GO
ALTER TABLE [dbo].[DeploymentTargetTag] ADD CONSTRAINT [PK_DeploymentTargetTag] PRIMARY KEY CLUSTERED ([Tag], [SpaceId]);
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP CONSTRAINT [PK_DeploymentTargetTagMachine];
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP COLUMN [TargetTagId];
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD [TargetTag] [nvarchar](200) NOT NULL;
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD [SpaceId] [nvarchar](50) NOT NULL;
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [FK_DeploymentTargetTagMachine_DeploymentTargetTag_TargetTag_SpaceId] FOREIGN KEY ([TargetTag], [SpaceId]) REFERENCES [dbo].[DeploymentTargetTag] ([Tag], [SpaceId]) ON DELETE CASCADE;
GO
ALTER TABLE [dbo].[Project] ADD AllowIgnoreChannelRules [bit] NOT NULL CONSTRAINT DF_Project_AllowIgnoreChannelRules DEFAULT(1)
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [ScriptOutputFilterStateId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [TaskLogStateId] nvarchar(450) NULL;
GO
CREATE TABLE [Executions].[ScriptOutputFilterState] (
    [Id] nvarchar(450) NOT NULL,
    [Debug] int NULL,
    [Error] int NULL,
    [Output] int NULL,
    [OutputState_BufferString] nvarchar(max) NOT NULL,
    [OutputState_State] int NOT NULL,
    [DebugState_BufferString] nvarchar(max) NOT NULL,
    [DebugState_State] int NOT NULL,
    [ErrorState_BufferString] nvarchar(max) NOT NULL,
    [ErrorState_State] int NOT NULL,
    CONSTRAINT [PK_ScriptOutputFilterState] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>] (
    [Id] nvarchar(450) NOT NULL,
    [LastSearchPath] nvarchar(max) NULL,
    CONSTRAINT [PK_SensitiveDataMaskState<WriteEventArgs>] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (
    [Id] nvarchar(450) NOT NULL,
    [SensitiveValues] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_SensitiveValueMaskerState<WriteEventArgs>] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[WriteEventArgs] (
    [Id] nvarchar(450) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [Category] int NOT NULL,
    [ProgressPercentage] int NOT NULL,
    CONSTRAINT [PK_WriteEventArgs] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[TaskLogState] (
    [Id] nvarchar(450) NOT NULL,
    [SensitiveValueMaskerStateId] nvarchar(450) NULL,
    CONSTRAINT [PK_TaskLogState] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId] FOREIGN KEY ([SensitiveValueMaskerStateId]) REFERENCES [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([Id])
);
GO
CREATE TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] (
    [Id] nvarchar(450) NOT NULL,
    [SerialisedText] nvarchar(max) NOT NULL,
    [ActionArgsId] nvarchar(450) NULL,
    [Order] int NOT NULL,
    [SensitiveDataMaskState<WriteEventArgs>Id] nvarchar(450) NULL,
    [SensitiveValueMaskerState<WriteEventArgs>Id] nvarchar(450) NULL,
    CONSTRAINT [PK_DeferredActionArgs<WriteEventArgs>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]),
    CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveValueMaskerState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([Id]),
    CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id])
);
GO
CREATE INDEX [IX_ScriptExecution_ScriptOutputFilterStateId] ON [Executions].[ScriptExecution] ([ScriptOutputFilterStateId]);
GO
CREATE INDEX [IX_CalamariExecution_TaskLogStateId] ON [Executions].[CalamariExecution] ([TaskLogStateId]);
GO
CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_ActionArgsId] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([ActionArgsId]);
GO
CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([SensitiveDataMaskState<WriteEventArgs>Id]);
GO
CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([SensitiveValueMaskerState<WriteEventArgs>Id]);
GO
CREATE INDEX [IX_TaskLogState_SensitiveValueMaskerStateId] ON [Executions].[TaskLogState] ([SensitiveValueMaskerStateId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_TaskLogState_TaskLogStateId] FOREIGN KEY ([TaskLogStateId]) REFERENCES [Executions].[TaskLogState] ([Id]);
GO
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_ScriptOutputFilterState_ScriptOutputFilterStateId] FOREIGN KEY ([ScriptOutputFilterStateId]) REFERENCES [Executions].[ScriptOutputFilterState] ([Id]);
GO
CREATE TABLE [dbo].[ExcludedToggleTenant] (
    [FeatureId] [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId] [nvarchar](50) NOT NULL,
    [TenantId] [nvarchar](50) NOT NULL,
    CONSTRAINT [PK_ExcludedToggleTenant] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId], [TenantId]),
    CONSTRAINT [FK_ExcludedToggleTenant_Toggle] FOREIGN KEY ([FeatureId], [DeploymentEnvironmentId]) REFERENCES [dbo].[Toggle] ([FeatureId], [DeploymentEnvironmentId]) ON DELETE CASCADE,
    CONSTRAINT [FK_ExcludedToggleTenant_Tenant] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id])
)
GO
DROP PROCEDURE IF EXISTS [dbo].[UpdateDeploymentHistory]
GO
DROP PROCEDURE IF EXISTS [dbo].[UpdateRunbookRunHistory]
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id];
GO
DROP INDEX [IX_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id] ON [Executions].[DeferredActionArgs<WriteEventArgs>];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[DeferredActionArgs<WriteEventArgs>]') AND [c].[name] = N'SensitiveValueMaskerState<WriteEventArgs>Id');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP COLUMN [SensitiveValueMaskerState<WriteEventArgs>Id];
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD [SensitiveDataMaskStateId] nvarchar(450) NULL;
GO
CREATE INDEX [IX_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskStateId] ON [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([SensitiveDataMaskStateId]);
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]);
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_DeploymentExecution_DeploymentExecutionId];
GO
ALTER TABLE [Executions].[DeploymentExecution] DROP CONSTRAINT [PK_DeploymentExecution];
GO
EXEC sp_rename N'[Executions].[DeploymentExecution]', N'DeploymentExecutions';
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_Architecture] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_BootstrapperName] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_OperatingSystemMajorVersion] int NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_OperatingSystemMinorVersion] int NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_OperatingSystemName] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_SupportsSetSid] bit NULL;
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD CONSTRAINT [PK_DeploymentExecutions] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE;
GO
DROP TABLE [Executions].[ExecutionTargetDetails];
GO
CREATE TABLE [Executions].[PackageAcquisitionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [HasCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageAcquisitionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PackageAcquisitionExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE
);
GO
CREATE UNIQUE INDEX [IX_PackageAcquisitionExecution_DeploymentExecutionId] ON [Executions].[PackageAcquisitionExecution] ([DeploymentExecutionId]);
GO
ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [DataVersion];
GO
ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [LastModified];
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP COLUMN [Id];
GO
ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [PK_DeploymentTargetTagMachine] PRIMARY KEY CLUSTERED ([MachineId], [TargetTag], [SpaceId]);
GO
CREATE INDEX [IX_DeploymentTargetTagMachine_TargetTag] ON [dbo].[DeploymentTargetTagMachine] ([TargetTag]);
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_DeploymentExecutions_DeploymentExecutionId];
GO
DROP INDEX [IX_CalamariExecution_DeploymentExecutionId] ON [Executions].[CalamariExecution];
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [MachineExecutionId] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_MachineExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [StepExecutionId] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_StepExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [DeploymentTaskController] nvarchar(max) NOT NULL CONSTRAINT DF_DeploymentExecutions_DeploymentTaskController DEFAULT N'';
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'DeploymentExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [DeploymentExecutionId] nvarchar(max) NOT NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [MachineExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_CalamariExecution_MachineExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [StepExecutionId] nvarchar(max) NOT NULL CONSTRAINT DF_CalamariExecution_StepExecutionId DEFAULT N'';
GO
CREATE TABLE [Executions].[StepExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_StepExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_StepExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [Executions].[MachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(max) NOT NULL,
    [StepExecutionId] nvarchar(450) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_MachineExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineExecution_StepExecution_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecution] ([Id]) ON DELETE CASCADE
);
GO
CREATE INDEX [IX_CalamariExecution_MachineExecutionId] ON [Executions].[CalamariExecution] ([MachineExecutionId]);
GO
CREATE INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution] ([StepExecutionId]);
GO
CREATE INDEX [IX_StepExecution_DeploymentExecutionId] ON [Executions].[StepExecution] ([DeploymentExecutionId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER AUTHORIZATION ON SCHEMA::Executions TO dbo
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[PackageAcquisitionExecution]') AND [c].[name] = N'HasCompleted');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[PackageAcquisitionExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[PackageAcquisitionExecution] DROP COLUMN [HasCompleted];
GO
ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [CurrentPhase] int NOT NULL CONSTRAINT DF_PackageAcquisitionExecution_CurrentPhase DEFAULT 0;
GO
CREATE NONCLUSTERED INDEX [IX_ServerTask_Name_State_ConcurrencyTag_DurationSeconds] ON [dbo].[ServerTask] ([Name], [State], [ConcurrencyTag], [DurationSeconds])
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_TaskLogState_TaskLogStateId];
GO
ALTER TABLE [Executions].[StepExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_StepExecution_LogCorrelationId DEFAULT N'';
GO
ALTER TABLE [Executions].[MachineExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_MachineExecution_LogCorrelationId DEFAULT N'';
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [TaskLogStateId] nvarchar(450) NULL;
GO
SELECT Id, NEWID() as NewId INTO #calamari_entries
FROM [Executions].[CalamariExecution]
WHERE TaskLogStateId IS NULL;

DECLARE @NewSensitiveDataMask TABLE (Id nvarchar(450));
INSERT INTO [Executions].[SensitiveDataMaskState<WriteEventArgs>] (Id, LastSearchPath)
OUTPUT inserted.Id INTO @NewSensitiveDataMask
SELECT a.NewId, ''
FROM #calamari_entries a;

DECLARE @NewSensitiveValueMaskerState TABLE (Id nvarchar(450), SensitiveDataMaskStateId nvarchar(450));
INSERT INTO [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (Id, SensitiveValues, SensitiveDataMaskStateId)
OUTPUT inserted.Id, inserted.SensitiveDataMaskStateId INTO @NewSensitiveValueMaskerState
SELECT NEWID(), '', a.Id
FROM @NewSensitiveDataMask a;

DECLARE @NewTaskLogState TABLE (Id nvarchar(450), SensitiveValueMaskerStateId nvarchar(450));
INSERT INTO [Executions].[TaskLogState] (Id, SensitiveValueMaskerStateId)
OUTPUT inserted.Id, inserted.SensitiveValueMaskerStateId INTO @NewTaskLogState
SELECT NEWID(), a.Id
FROM @NewSensitiveValueMaskerState a;

UPDATE [Executions].[CalamariExecution]
SET TaskLogStateId = tls.Id
FROM [Executions].[CalamariExecution] ce
JOIN #calamari_entries ceEntries ON ceEntries.Id = ce.Id
JOIN @NewSensitiveValueMaskerState svm ON svm.SensitiveDataMaskStateId = ceEntries.NewId
JOIN @NewTaskLogState tls ON tls.SensitiveValueMaskerStateId = svm.Id

DROP TABLE #calamari_entries;
GO
SELECT Id, NEWID() as NewId INTO #deployment_entries
FROM [Executions].[DeploymentExecutions]
WHERE TaskLogStateId IS NULL;

DECLARE @NewSensitiveDataMask TABLE (Id nvarchar(450));
INSERT INTO [Executions].[SensitiveDataMaskState<WriteEventArgs>] (Id, LastSearchPath)
OUTPUT inserted.Id INTO @NewSensitiveDataMask
SELECT a.NewId, ''
FROM #deployment_entries a;

DECLARE @NewSensitiveValueMaskerState TABLE (Id nvarchar(450), SensitiveDataMaskStateId nvarchar(450));
INSERT INTO [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (Id, SensitiveValues, SensitiveDataMaskStateId)
OUTPUT inserted.Id, inserted.SensitiveDataMaskStateId INTO @NewSensitiveValueMaskerState
SELECT NEWID(), '', a.Id
FROM @NewSensitiveDataMask a;

DECLARE @NewTaskLogState TABLE (Id nvarchar(450), SensitiveValueMaskerStateId nvarchar(450));
INSERT INTO [Executions].[TaskLogState] (Id, SensitiveValueMaskerStateId)
OUTPUT inserted.Id, inserted.SensitiveValueMaskerStateId INTO @NewTaskLogState
SELECT NEWID(), a.Id
FROM @NewSensitiveValueMaskerState a;

UPDATE [Executions].[DeploymentExecutions]
SET TaskLogStateId = tls.Id
FROM [Executions].[DeploymentExecutions] de
JOIN #deployment_entries deEntries ON deEntries.Id = de.Id
JOIN @NewSensitiveValueMaskerState svm ON svm.SensitiveDataMaskStateId = deEntries.NewId
JOIN @NewTaskLogState tls ON tls.SensitiveValueMaskerStateId = svm.Id

DROP TABLE #deployment_entries;
GO
DROP INDEX [IX_CalamariExecution_TaskLogStateId] ON [Executions].[CalamariExecution];
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'TaskLogStateId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
UPDATE [Executions].[CalamariExecution] SET [TaskLogStateId] = N'' WHERE [TaskLogStateId] IS NULL;
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [TaskLogStateId] nvarchar(450) NOT NULL;
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT DF_CalamariExecution_TaskLogStateId DEFAULT N'' FOR [TaskLogStateId];
CREATE INDEX [IX_CalamariExecution_TaskLogStateId] ON [Executions].[CalamariExecution] ([TaskLogStateId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_CalamariExecution_LogCorrelationId DEFAULT N'';
GO
CREATE INDEX [IX_DeploymentExecutions_TaskLogStateId] ON [Executions].[DeploymentExecutions] ([TaskLogStateId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_TaskLogState_TaskLogStateId] FOREIGN KEY ([TaskLogStateId]) REFERENCES [Executions].[TaskLogState] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD CONSTRAINT [FK_DeploymentExecutions_TaskLogState_TaskLogStateId] FOREIGN KEY ([TaskLogStateId]) REFERENCES [Executions].[TaskLogState] ([Id]);
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [FinalStepCompletedAt] datetimeoffset NULL;
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [PackageLocksExist] bit NOT NULL CONSTRAINT DF_DeploymentExecutions_PackageLocksExist DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [WorkersToRelease] bit NOT NULL CONSTRAINT DF_DeploymentExecutions_WorkersToRelease DEFAULT CAST(0 AS bit);
GO
SELECT Id, NEWID() as NewId INTO #deployment_entries
FROM [Executions].[DeploymentExecutions]
WHERE TaskLogStateId IS NULL;

DECLARE @NewSensitiveDataMask TABLE (Id nvarchar(450));
INSERT INTO [Executions].[SensitiveDataMaskState<WriteEventArgs>] (Id, LastSearchPath)
OUTPUT inserted.Id INTO @NewSensitiveDataMask
SELECT a.NewId, ''
FROM #deployment_entries a;

DECLARE @NewSensitiveValueMaskerState TABLE (Id nvarchar(450), SensitiveDataMaskStateId nvarchar(450));
INSERT INTO [Executions].[SensitiveValueMaskerState<WriteEventArgs>] (Id, SensitiveValues, SensitiveDataMaskStateId)
OUTPUT inserted.Id, inserted.SensitiveDataMaskStateId INTO @NewSensitiveValueMaskerState
SELECT NEWID(), '', a.Id
FROM @NewSensitiveDataMask a;

DECLARE @NewTaskLogState TABLE (Id nvarchar(450), SensitiveValueMaskerStateId nvarchar(450));
INSERT INTO [Executions].[TaskLogState] (Id, SensitiveValueMaskerStateId)
OUTPUT inserted.Id, inserted.SensitiveValueMaskerStateId INTO @NewTaskLogState
SELECT NEWID(), a.Id
FROM @NewSensitiveValueMaskerState a;

UPDATE [Executions].[DeploymentExecutions]
SET TaskLogStateId = tls.Id
FROM [Executions].[DeploymentExecutions] de
JOIN #deployment_entries deEntries ON deEntries.Id = de.Id
JOIN @NewSensitiveValueMaskerState svm ON svm.SensitiveDataMaskStateId = deEntries.NewId
JOIN @NewTaskLogState tls ON tls.SensitiveValueMaskerStateId = svm.Id

DROP TABLE #deployment_entries;
GO
PRINT 'Normalization - Channel: Adding LastModified column to Channel table'

ALTER TABLE [dbo].[Channel] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - Channel: Changing columns to NOT NULL'

ALTER TABLE [dbo].[Channel] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
ALTER TABLE [dbo].[Channel] ALTER COLUMN [TenantTags] NVARCHAR(MAX) NOT NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'MachineId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[MachineExecution] DROP COLUMN [MachineId];
GO
ALTER TABLE [Executions].[StepExecution] ADD [HasIFailed] bit NOT NULL CONSTRAINT DF_StepExecution_HasIFailed DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[MachineExecution] ADD [HasIFailed] bit NOT NULL CONSTRAINT DF_MachineExecution_HasIFailed DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[MachineExecution] ADD [WorkerLeasingExecution] nvarchar(max) NULL;
GO
PRINT 'Normalization - Account: Setting Scopes to NOT NULL'
ALTER TABLE [dbo].[Account] ALTER COLUMN [TenantIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Account] ALTER COLUMN [TenantTags] NVARCHAR(MAX) NOT NULL;
GO
ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [PackageFeedId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [PackageId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [PackageVersion] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [WorkerPoolId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [WorkerLeases] nvarchar(max) NOT NULL CONSTRAINT DF_DeploymentExecutions_WorkerLeases DEFAULT N'';
GO
IF EXISTS(SELECT [name] FROM sys.tables WHERE [name] = 'Script0383_RelatedDocuments_backup' AND [schema_id] = SCHEMA_ID('dbo'))
BEGIN
  DROP TABLE [dbo].[Script0383_RelatedDocuments_backup]
END
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [Worker] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [Worker] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [FK_MachineExecution_StepExecution_StepExecutionId];
GO
ALTER TABLE [Executions].[StepExecution] DROP CONSTRAINT [FK_StepExecution_DeploymentExecutions_DeploymentExecutionId];
GO
DROP TABLE [Executions].[PackageAcquisitionExecution];
GO
ALTER TABLE [Executions].[StepExecution] DROP CONSTRAINT [PK_StepExecution];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[DeploymentExecutions]') AND [c].[name] = N'PackageLocksExist');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[DeploymentExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[DeploymentExecutions] DROP COLUMN [PackageLocksExist];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[DeploymentExecutions]') AND [c].[name] = N'WorkersToRelease');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[DeploymentExecutions] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[DeploymentExecutions] DROP COLUMN [WorkersToRelease];
GO
EXEC sp_rename N'[Executions].[StepExecution]', N'StepExecutionBase';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[HasIFailed]', N'FailureOccurredAtStepLevel', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[IX_StepExecution_DeploymentExecutionId]', N'IX_StepExecutionBase_DeploymentExecutionId', N'INDEX';
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ServerTaskCorrelationId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [ServerTaskCorrelationId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [CurrentPhase] int NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [DataVersion] rowversion NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [Discriminator] nvarchar(34) NOT NULL CONSTRAINT DF_StepExecutionBase_Discriminator DEFAULT N'';
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageAcquisitionHasSucceeded] bit NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageFeedId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageVersion] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ReleasePackageLocksHasSucceeded] bit NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [WorkerPoolId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [PK_StepExecutionBase] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[MachineExecution] ADD CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [FirstActionId] nvarchar(max) NULL;
GO
PRINT 'Normalization - DeploymentFreeze: Adding LastModified column to DeploymentFreeze table'

ALTER TABLE [dbo].[DeploymentFreeze] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - DeploymentFreeze: Cleaning up'

ALTER TABLE [dbo].[DeploymentFreeze] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
GO
CREATE TABLE [dbo].[ObservabilityAgent] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_ObservabilityAgent_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [Name]              [nvarchar](200) NOT NULL,
    [InstallationId]    UNIQUEIDENTIFIER NOT NULL,
    [Thumbprint]        [nvarchar](128) NOT NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL
)
ALTER TABLE [dbo].[ObservabilityAgent] ADD CONSTRAINT [UQ_ObservabilityAgentInstallationIdUniquePerSpace] UNIQUE
(
    [SpaceId],
    [InstallationId]
)
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PackageFeedId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [PackageFeedId];
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[WorkerPoolId]', N'Step', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[PackageVersion]', N'DependenciesRequiredByAction', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[PackageId]', N'AcquisitionTaskPlans', N'COLUMN';
GO
PRINT 'Normalization - Release: Adding new column to Release table'

ALTER TABLE [dbo].[Release] ADD
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - Release: Setting column to non-nullable'

ALTER TABLE [dbo].[Release] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
GO
UPDATE [dbo].[InsightsReport] SET [ProjectIds] = '||' WHERE [ProjectIds] IS NULL;
ALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [ProjectIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[InsightsReport] SET [TenantTagIds] = '||' WHERE [TenantTagIds] IS NULL;
ALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [TenantTagIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[InsightsReport] SET [TenantIds] = '||' WHERE [TenantIds] IS NULL;
ALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [TenantIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[InsightsReport] SET [ProjectGroupIds] = '||' WHERE [ProjectGroupIds] IS NULL;
ALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [ProjectGroupIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[InsightsReport] SET [ChannelIds] = '||' WHERE [ChannelIds] IS NULL;
ALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [ChannelIds] nvarchar(max) NOT NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'FirstActionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [FirstActionId];
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [LastModified] datetimeoffset NOT NULL CONSTRAINT DF_DeploymentExecutions_LastModified DEFAULT '0001-01-01T00:00:00.0000000+00:00';
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId];
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ScriptExecution_CurrentScriptExecutionId];
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [StagedPackages] nvarchar(max) NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'MachineExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [MachineExecutionId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [CalamariExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_ScriptExecution_CalamariExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [IsolationMutexName] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_IsolationMutexName DEFAULT N'';
GO
EXEC sp_rename N'[Executions].[CalamariExecution].[CurrentScriptExecutionId]', N'PackageAcquisitionExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[CalamariExecution].[IX_CalamariExecution_CurrentScriptExecutionId]', N'IX_CalamariExecution_PackageAcquisitionExecutionId', N'INDEX';
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'MachineExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [MachineExecutionId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ActionId] nvarchar(max) NULL;
GO
CREATE UNIQUE INDEX [IX_ScriptExecution_CalamariExecutionId] ON [Executions].[ScriptExecution] ([CalamariExecutionId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]) ON DELETE CASCADE;
GO
DROP INDEX [IX_ServerTask_Name_State_ConcurrencyTag_DurationSeconds] ON [dbo].[ServerTask]
GO
CREATE NONCLUSTERED INDEX [IX_ServerTask_Name_State_ConcurrencyTag_DurationSeconds] ON [dbo].[ServerTask] ([Name], [State], [ConcurrencyTag], [DurationSeconds]) INCLUDE ([CompletedTime])
GO
PRINT 'Normalization - RunbookSnapshot: Adding LastModified column to RunbookSnapshot table'

ALTER TABLE [dbo].[RunbookSnapshot] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
GO
PRINT 'Normalization - RunbookSnapshot: Cleaning up'

ALTER TABLE [dbo].[RunbookSnapshot] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'TenantId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [TenantId] nvarchar(50) NULL;
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'SpaceId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [SpaceId] nvarchar(50) NOT NULL;
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'ProjectId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [ProjectId] nvarchar(50) NOT NULL;
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'EnvironmentId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [EnvironmentId] nvarchar(50) NOT NULL;
GO
CREATE UNIQUE INDEX [IX_ApplicationInstances_SpaceId_ProjectId_TenantId_EnvironmentId]
    ON [Observability].[ApplicationInstances] ([SpaceId], [ProjectId], [TenantId], [EnvironmentId]);
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[DesiredResources]') AND [c].[name] = N'MachineId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[DesiredResources] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [MachineId] nvarchar(50) NOT NULL;
GO
CREATE UNIQUE INDEX [IX_DesiredResources_ApplicationInstanceId_Name_KubernetesNamespace_Group_Version_Kind_MachineId_MachineId]
    ON [Observability].[DesiredResources] ([ApplicationInstanceId], [Name], [KubernetesNamespace], [GroupVersionKind_Group], [GroupVersionKind_Version], [GroupVersionKind_Kind], [MachineId])
GO
DELETE FROM [dbo].[ObservabilityAgent];
                ALTER TABLE [dbo].[ObservabilityAgent] ADD [MachineId] nvarchar(50) NOT NULL,
                    CONSTRAINT [FK_ObservabilityAgent_MachineId] FOREIGN KEY ([MachineId]) REFERENCES [dbo].[Machine] ([Id]) ON DELETE CASCADE;
                CREATE INDEX [IX_ObservabilityAgent_MachineId] ON [dbo].[ObservabilityAgent] ([MachineId]);
GO
-- Update null values
UPDATE [dbo].[Machine] SET [TenantIds] = '||' WHERE [TenantIds] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [TenantIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[Machine] SET [TenantTags] = '||' WHERE [TenantTags] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [TenantTags] nvarchar(max) NOT NULL;

UPDATE [dbo].[Worker] SET [WorkerPoolIds] = '||' WHERE [WorkerPoolIds] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [WorkerPoolIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[Machine] SET [OperatingSystem] = 'Unknown' WHERE [OperatingSystem] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [OperatingSystem] nvarchar(400) NOT NULL;

UPDATE [dbo].[Machine] SET [ShellName] = 'Unknown' WHERE [ShellName] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [ShellName] nvarchar(400) NOT NULL;

UPDATE [dbo].[Machine] SET [ShellVersion] = 'Unknown' WHERE [ShellVersion] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [ShellVersion] nvarchar(400) NOT NULL;

UPDATE [dbo].[Worker] SET [OperatingSystem] = 'Unknown' WHERE [OperatingSystem] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [OperatingSystem] nvarchar(400) NOT NULL;

UPDATE [dbo].[Worker] SET [ShellName] = 'Unknown' WHERE [ShellName] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [ShellName] nvarchar(400) NOT NULL;

UPDATE [dbo].[Worker] SET [ShellVersion] = 'Unknown' WHERE [ShellVersion] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [ShellVersion] nvarchar(400) NOT NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_StepExecutionBase_PackageAcquisitionExecutionId];
GO
DROP INDEX [IX_CalamariExecution_PackageAcquisitionExecutionId] ON [Executions].[CalamariExecution];
GO
CREATE TABLE [Executions].[AcquisitionTaskPlanExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(max) NOT NULL,
    [StepExecutionId] nvarchar(max) NOT NULL,
    [AcquisitionTaskPlan] nvarchar(max) NOT NULL,
    [CalamariExecutionForRegisteringPackageId] nvarchar(450) NULL,
    [StagedPackage] nvarchar(max) NULL,
    [IsDownloadingOnAgent] bit NOT NULL,
    [OutputVariableProgressTracked] bit NOT NULL,
    [PackageHasBeenRegisteredSuccessfully] bit NOT NULL,
    [FailureOccurred] bit NOT NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    CONSTRAINT [PK_AcquisitionTaskPlanExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_AcquisitionTaskPlanExecution_CalamariExecution_CalamariExecutionForRegisteringPackageId] FOREIGN KEY ([CalamariExecutionForRegisteringPackageId]) REFERENCES [Executions].[CalamariExecution] ([Id]),
    CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE INDEX [IX_AcquisitionTaskPlanExecution_CalamariExecutionForRegisteringPackageId] ON [Executions].[AcquisitionTaskPlanExecution] ([CalamariExecutionForRegisteringPackageId]);
GO
CREATE INDEX [IX_AcquisitionTaskPlanExecution_PackageAcquisitionExecutionId] ON [Executions].[AcquisitionTaskPlanExecution] ([PackageAcquisitionExecutionId]);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'AcquisitionTaskPlans');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [AcquisitionTaskPlans];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'IsDownloadingOnAgentDictionary');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [IsDownloadingOnAgentDictionary];
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'OutputVariableProgressTrackerDictionary');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [OutputVariableProgressTrackerDictionary];
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'StagedPackages');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [StagedPackages];
GO
DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'PackageAcquisitionExecutionId');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [PackageAcquisitionExecutionId];
GO
ALTER TABLE [dbo].[MessageBusEvent] DROP CONSTRAINT IF EXISTS [PK_MessageBusEvent_Id];

CREATE TABLE [dbo].[MessageBusEvent2] (
	[SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
	[JSON] [nvarchar](max) NOT NULL,
	[PayloadType] [varchar](400) NULL,
	[Created] [datetimeoffset](7) NOT NULL,

    CONSTRAINT [PK_MessageBusEvent_SequenceNumber] PRIMARY KEY CLUSTERED ([SequenceNumber] ASC)
);

SET IDENTITY_INSERT [dbo].[MessageBusEvent2] ON;

INSERT INTO [dbo].[MessageBusEvent2] ([SequenceNumber], [JSON], [PayloadType], [Created])
SELECT [SequenceNumber], [JSON], [PayloadType], [Created]
FROM [dbo].[MessageBusEvent]
ORDER BY [SequenceNumber];

SET IDENTITY_INSERT [dbo].[MessageBusEvent2] OFF;

DROP TABLE [dbo].[MessageBusEvent];

EXEC sp_rename 'MessageBusEvent2', 'MessageBusEvent';
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[DesiredResources]') AND [c].[name] = N'ServerTaskId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[DesiredResources] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[DesiredResources] DROP COLUMN [ServerTaskId];
GO
ALTER TABLE [Observability].[DesiredResources] ADD [DeploymentId] nvarchar(50) NOT NULL
GO
CREATE INDEX [IX_DesiredResources_DeploymentId] ON [Observability].[DesiredResources] ([DeploymentId]);
GO
ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [PK_LiveResources];
GO
DROP INDEX [IX_LiveResources_ApplicationInstanceId] ON [Observability].[LiveResources];
GO
ALTER TABLE [Observability].[LiveResources] ADD CONSTRAINT [PK_LiveResources] PRIMARY KEY ([ApplicationInstanceId], [MachineId], [Id]);
GO
ALTER TABLE [dbo].[ServerTask] ADD [BatchId] [nvarchar](50) NULL
GO
ALTER TABLE [dbo].[TenantVariable] ADD [EnvironmentIds] [nvarchar](max) NOT NULL CONSTRAINT DF_TenantVariable_EnvironmentIds DEFAULT '[]'
GO
CREATE NONCLUSTERED INDEX [IX_Machine_SpaceId_DataVersion] ON [dbo].[Machine]([SpaceId] ASC) INCLUDE ([DataVersion])
GO
CREATE INDEX [IX_Deployment_ProjectIdSpaceId] ON [dbo].[Deployment] (
    [ProjectId],
    [SpaceId]
) INCLUDE (
    [EnvironmentId],
    [TenantId],
    [Name],
    [ReleaseId]
);

CREATE INDEX [IX_DeploymentCompletion_State] ON [dbo].[DeploymentCompletion] (
    [State]
)
INCLUDE (
    [DeploymentId],
    [CompletedTime]
);
GO
UPDATE [dbo].[Project] SET [VariableSetId] = CONCAT('variableset-', [Id]) WHERE [VariableSetId] IS NULL;
ALTER TABLE [dbo].[Project] ALTER COLUMN [VariableSetId] nvarchar(150) NOT NULL;

UPDATE [dbo].[Project] SET [DeploymentProcessId] = CONCAT('deploymentprocess-', [Id]) WHERE [DeploymentProcessId] IS NULL;
ALTER TABLE [dbo].[Project] ALTER COLUMN [DeploymentProcessId] nvarchar(50) NOT NULL;

UPDATE [dbo].[Project] SET [IncludedLibraryVariableSetIds] = '||' WHERE [IncludedLibraryVariableSetIds] IS NULL;
ALTER TABLE [dbo].[Project] ALTER COLUMN [IncludedLibraryVariableSetIds] nvarchar(max) NOT NULL;
GO
UPDATE [dbo].[Deployment] SET [DeployedToMachineIds] = '||' WHERE [DeployedToMachineIds] IS NULL;
ALTER TABLE [dbo].[Deployment] ALTER COLUMN [DeployedToMachineIds] nvarchar(max) NOT NULL;
GO
ALTER TABLE [dbo].TenantVariable DROP CONSTRAINT [UQ_TenantVariable]
GO
ALTER TABLE [dbo].TenantVariable DROP COLUMN [EnvironmentId]
GO
DELETE FROM [dbo].[ObservabilityAgent];
ALTER TABLE [dbo].[ObservabilityAgent] DROP COLUMN Thumbprint;
ALTER TABLE [dbo].[ObservabilityAgent] ADD AuthenticationTokenHashed NVARCHAR(200) NOT NULL;
GO
ALTER TABLE [dbo].[ObservabilityAgent] ADD CONSTRAINT [UQ_ObservabilityAgentAuthenticationTokenUnique] UNIQUE
(
    [AuthenticationTokenHashed]
);
GO
CREATE VIEW [dbo].[ScopedUserRoles_Environments]
AS
-- scoped by environment
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], e.[DeploymentEnvironmentId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleDeploymentEnvironment] AS e ON sur.[Id] = e.[ScopedUserRoleId]

UNION

-- unscoped environments
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleDeploymentEnvironment]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )
GO
CREATE VIEW [dbo].[ScopedUserRoles_ProjectGroups]
AS
-- scoped by environment
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], pg.[ProjectGroupId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleProjectGroup] AS pg ON sur.[Id] = pg.[ScopedUserRoleId]

UNION ALL

-- unscoped environments
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleProjectGroup]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )
GO
CREATE VIEW [dbo].[ScopedUserRoles_Projects]
AS
-- scoped by project
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], p.[ProjectId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleProject] AS p ON sur.[Id] = p.[ScopedUserRoleId]

UNION

-- expand project groups
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), p.[Id]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleProjectGroup] AS pg ON sur.[Id] = pg.[ScopedUserRoleId]
INNER JOIN  [dbo].[Project] AS p ON pg.[ProjectGroupId] = p.[ProjectGroupId]

UNION ALL

-- unscoped projects
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleProject]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )
GO
CREATE VIEW [dbo].[ScopedUserRoles_Tenants]
AS
-- scoped by environment
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], t.[TenantId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleTenant] AS t ON sur.[Id] = t.[ScopedUserRoleId]

UNION ALL

-- unscoped tenants
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleTenant]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )
GO
CREATE VIEW [dbo].[ExpandedScopedUserRole]
AS
SELECT      p.[Id], p.[TeamId], p.[UserRoleId], p.[SpaceId], p.[ProjectId], e.[DeploymentEnvironmentId], t.[TenantId], pg.[ProjectGroupId]
FROM        [dbo].[ScopedUserRoles_Projects] AS p
INNER JOIN  [dbo].[ScopedUserRoles_Environments] AS e ON p.[Id] = e.[Id] AND p.[TeamId] = e.[TeamId] AND p.[UserRoleId] = e.[UserRoleId] AND p.[SpaceId] = e.[SpaceId]
INNER JOIN  [dbo].[ScopedUserRoles_Tenants] AS t ON p.[Id] = t.[Id] AND p.[TeamId] = t.[TeamId] AND p.[UserRoleId] = t.[UserRoleId] AND p.[SpaceId] = t.[SpaceId]
INNER JOIN  [dbo].[ScopedUserRoles_ProjectGroups] AS pg ON p.[Id] = pg.[Id] AND p.[TeamId] = pg.[TeamId] AND p.[UserRoleId] = pg.[UserRoleId] AND p.[SpaceId] = pg.[SpaceId]
GO
-- ==================================================
-- Returns a row for each permutation of @ProjectId,
-- @EnvironmentId, and @TenantId (maintaining order),
-- with @Token substituted for zero or more values.
-- Always returns eight rows:
--
-- 1: ProjectId, EnvironmentId, TenantId
-- 2: ProjectId, EnvironmentId, Token
-- 3: ProjectId, Token, TenantId
-- 4: ProjectId, Token, Token
-- 5: Token, EnvironmentId, TenantId
-- 6: Token, EnvironmentId, Token
-- 7: Token, Token, TenantId
-- 8: Token, Token, Token
-- ==================================================
CREATE FUNCTION [dbo].[SubstituteAndPermutate]
(
    @ProjectId nvarchar(4000),
    @EnvironmentId nvarchar(4000),
    @TenantId nvarchar(4000),
    @Token nvarchar(4000)
)
RETURNS TABLE
AS
RETURN
(
    SELECT    [ProjectId], [EnvironmentId], [TenantId]
    FROM      (VALUES
        (@Token, @Token, @Token),
        (@Token, @Token, @TenantId),
        (@Token, @EnvironmentId, @Token),
        (@Token, @EnvironmentId, @TenantId),
        (@ProjectId, @Token, @Token),
        (@ProjectId, @Token, @TenantId),
        (@ProjectId, @EnvironmentId, @Token),
        (@ProjectId, @EnvironmentId, @TenantId)
    ) AS x ([ProjectId], [EnvironmentId], [TenantId])
)
GO
CREATE VIEW [dbo].[AllTeamMemberships]
AS
SELECT  t.[TeamId], t.[UserId]
FROM    [dbo].[TeamMember] AS t

UNION

SELECT      t.[TeamId], p.[UserId]
FROM        [dbo].[TeamExternalSecurityGroup] AS t
INNER JOIN  [dbo].[UserExternalProviderSecurityGroup] AS sg ON t.[GroupId] = sg.[GroupId]
INNER JOIN  [dbo].[UserExternalProvider] AS p ON sg.[UserExternalProviderId] = p.[Id]
GO
CREATE VIEW [dbo].[UserPermissionScopes]
AS
SELECT      tm.[UserId], perms.[Permission], sur.[SpaceId], x.[ProjectId], x.[EnvironmentId], x.[TenantId], sur.[ProjectGroupId]
FROM        [dbo].[AllTeamMemberships] AS tm
INNER JOIN  [dbo].[ExpandedScopedUserRole] AS sur ON tm.[TeamId] = sur.[TeamId]
INNER JOIN  (
                SELECT [UserRoleId], [Permission] FROM [dbo].[UserRoleSpacePermission]
                UNION ALL
                SELECT [UserRoleId], [Permission] FROM [dbo].[UserRoleSystemPermission]
            ) AS perms ON sur.[UserRoleId] = perms.[UserRoleId]
-- Create scope permutations to match entities without a project/environment/tenant
CROSS APPLY [dbo].[SubstituteAndPermutate](sur.[ProjectId], sur.[DeploymentEnvironmentId], sur.[TenantId], '<SCOPE_NOT_APPLICABLE>') AS x
GO
CREATE VIEW [dbo].[EventScopePermutations]
AS
SELECT      e.[Id], ISNULL(e.[SpaceId], '<SYSTEM>') AS [SpaceId], x.[ProjectId], x.[EnvironmentId], x.[TenantId]
FROM        [dbo].[Event] AS e
LEFT JOIN   [dbo].[EventRelatedDocument] AS erdp ON e.[Id] = erdp.[EventId] AND erdp.[RelatedDocumentIdPrefix] = 'Projects'
LEFT JOIN   [dbo].[EventRelatedDocument] AS erde ON e.[Id] = erde.[EventId] AND erde.[RelatedDocumentIdPrefix] = 'Environments'
LEFT JOIN   [dbo].[EventRelatedDocument] AS erdt ON e.[Id] = erdt.[EventId] AND erdt.[RelatedDocumentIdPrefix] = 'Tenants'
CROSS APPLY [dbo].[SubstituteAndPermutate](ISNULL(erdp.[RelatedDocumentId], '<SCOPE_NOT_APPLICABLE>'), ISNULL(erde.[RelatedDocumentId], '<SCOPE_NOT_APPLICABLE>'), ISNULL(erdt.[RelatedDocumentId], '<SCOPE_NOT_APPLICABLE>'), '<PERMISSION_UNSCOPED>') AS x
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId];
GO
DROP INDEX [IX_CalamariExecution_MachineExecutionId] ON [Executions].[CalamariExecution];
GO
EXEC sp_rename N'[Executions].[MachineExecution].[WorkerLeasingExecution]', N'MachineId', N'COLUMN';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [ActionExecutionId] nvarchar(max) NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'MachineExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [MachineExecutionId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ActionExecutionId] nvarchar(450) NULL;
GO
CREATE TABLE [Executions].[ActionExecution] (
[Id] nvarchar(450) NOT NULL,
[MachineExecutionId] nvarchar(450) NOT NULL,
[DeploymentExecutionId] nvarchar(max) NOT NULL,
[StepExecutionId] nvarchar(max) NOT NULL,
[ServerTaskCorrelationId] nvarchar(max) NOT NULL,
[WorkerLeasingExecution] nvarchar(max) NULL,
[ActionExecutionOrder] int NOT NULL,
[HasIFailed] bit NOT NULL,
CONSTRAINT [PK_ActionExecution] PRIMARY KEY ([Id]),
CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE
);
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'HasIFailed');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[MachineExecution] DROP COLUMN [HasIFailed];
GO
CREATE UNIQUE INDEX [IX_CalamariExecution_ActionExecutionId] ON [Executions].[CalamariExecution] ([ActionExecutionId]) WHERE [ActionExecutionId] IS NOT NULL;
GO
CREATE INDEX [IX_ActionExecution_MachineExecutionId] ON [Executions].[ActionExecution] ([MachineExecutionId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_ActionExecution_ActionExecutionId] FOREIGN KEY ([ActionExecutionId]) REFERENCES [Executions].[ActionExecution] ([Id]);
GO
ALTER TABLE [dbo].[Tenant] ADD [IsDisabled] BIT NOT NULL CONSTRAINT DF_Tenant_IsDisabled DEFAULT CAST(0 AS bit);
GO
CREATE TABLE [dbo].[TenantVariableScope] (
    [TenantVariableId]      NVARCHAR (50)      NOT NULL,
    [TenantId]              NVARCHAR (50)      NOT NULL,
    [OwnerId]               NVARCHAR (50)      NOT NULL,
    [VariableTemplateId]    NVARCHAR (50)      NOT NULL,
    [EnvironmentId]         NVARCHAR (50)      NOT NULL
    CONSTRAINT PK_TenantVariableEnvironments PRIMARY KEY CLUSTERED ([TenantId], [OwnerId], [VariableTemplateId], [EnvironmentId]),
    CONSTRAINT [FK_TenantVariableEnvironment_TenantVariableId] FOREIGN KEY ([TenantVariableId]) REFERENCES [dbo].[TenantVariable] ([Id]) ON DELETE CASCADE
)
GO
ALTER TABLE [dbo].[TenantVariable] DROP CONSTRAINT [DF_TenantVariable_EnvironmentIds]
GO
ALTER TABLE [dbo].[TenantVariable] DROP COLUMN [EnvironmentIds]
GO
UPDATE [dbo].[VariableSet] SET [RelatedDocumentIds] = '||' WHERE [RelatedDocumentIds] IS NULL;
ALTER TABLE [dbo].[VariableSet] ALTER COLUMN [RelatedDocumentIds] nvarchar(MAX) NOT NULL;
GO
EXEC sp_rename N'[Executions].[MachineExecution].[MachineId]', N'DeploymentTargetId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[ServerTaskCorrelationId]', N'PlannedActionId', N'COLUMN';
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [OnTaskFailure] int NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [Parallelism] int NULL;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [CollectedArtifacts] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_CollectedArtifacts DEFAULT N'';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [OutputVariables] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_OutputVariables DEFAULT N'';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [ResultMessage] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [ScriptOutputActions] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_ScriptOutputActions DEFAULT N'';
GO
ALTER TABLE [Executions].[ActionExecution] ADD [DeploymentTargetId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ActionExecution] ADD [ExecuteOnDeploymentTarget] bit NOT NULL CONSTRAINT DF_ActionExecution_ExecuteOnDeploymentTarget DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[ActionExecution] ADD [HasCompleted] bit NOT NULL CONSTRAINT DF_ActionExecution_HasCompleted DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[ActionExecution] ADD [LogCorrelationId] nvarchar(max) NOT NULL CONSTRAINT DF_ActionExecution_LogCorrelationId DEFAULT N'';
GO
ALTER TABLE [Executions].[ActionExecution] ADD [PlanForRetentionPolicyPlanning] bit NOT NULL CONSTRAINT DF_ActionExecution_PlanForRetentionPolicyPlanning DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[ActionExecution] ADD [WorkerName] nvarchar(max) NULL;
GO
CREATE NONCLUSTERED INDEX IX_Project_IsDisabled_SpaceId
                ON dbo.Project (IsDisabled, SpaceId)
GO
DROP INDEX IF EXISTS [IX_Feed_DataVersion] ON [dbo].[Feed]
DROP INDEX IF EXISTS [IX_Feed_SpaceId_DataVersion] ON [dbo].[Feed]
CREATE INDEX [IX_Feed_SpaceId_DataVersion] ON [dbo].[Feed] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Certificate_DataVersion] ON [dbo].[Certificate]
DROP INDEX IF EXISTS [IX_Certificate_SpaceId_DataVersion] ON [dbo].[Certificate]
CREATE INDEX [IX_Certificate_SpaceId_DataVersion] ON [dbo].[Certificate] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Account_DataVersion] ON [dbo].[Account]
DROP INDEX IF EXISTS [IX_Account_SpaceId_DataVersion] ON [dbo].[Account]
CREATE INDEX [IX_Account_SpaceId_DataVersion] ON [dbo].[Account] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_DeploymentEnvironment_DataVersion] ON [dbo].[DeploymentEnvironment]
DROP INDEX IF EXISTS [IX_DeploymentEnvironment_SpaceId_DataVersion] ON [dbo].[DeploymentEnvironment]
CREATE INDEX [IX_DeploymentEnvironment_SpaceId_DataVersion] ON [dbo].[DeploymentEnvironment] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_GitCredential_SpaceId_DataVersion] ON [dbo].[GitCredential]
CREATE INDEX [IX_GitCredential_SpaceId_DataVersion] ON [dbo].[GitCredential] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Lifecycle_DataVersion] ON [dbo].[Lifecycle]
DROP INDEX IF EXISTS [IX_Lifecycle_SpaceId_DataVersion] ON [dbo].[Lifecycle]
CREATE INDEX [IX_Lifecycle_SpaceId_DataVersion] ON [dbo].[Lifecycle] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Machine_DataVersion] ON [dbo].[Machine]
DROP INDEX IF EXISTS [IX_Machine_SpaceId_DataVersion] ON [dbo].[Machine]
CREATE INDEX [IX_Machine_SpaceId_DataVersion] ON [dbo].[Machine] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Worker_DataVersion] ON [dbo].[Worker]
DROP INDEX IF EXISTS [IX_Worker_SpaceId_DataVersion] ON [dbo].[Worker]
CREATE INDEX [IX_Worker_SpaceId_DataVersion] ON [dbo].[Worker] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Proxy_DataVersion] ON [dbo].[Proxy]
DROP INDEX IF EXISTS [IX_Proxy_SpaceId_DataVersion] ON [dbo].[Proxy]
CREATE INDEX [IX_Proxy_SpaceId_DataVersion] ON [dbo].[Proxy] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_MachinePolicy_DataVersion] ON [dbo].[MachinePolicy]
DROP INDEX IF EXISTS [IX_MachinePolicy_SpaceId_DataVersion] ON [dbo].[MachinePolicy]
CREATE INDEX [IX_MachinePolicy_SpaceId_DataVersion] ON [dbo].[MachinePolicy] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Channel_DataVersion] ON [dbo].[Channel]
GO
DROP INDEX IF EXISTS [IX_DeploymentSettings_DataVersion] ON [dbo].[DeploymentSettings]
DROP INDEX IF EXISTS [IX_DeploymentSettings_SpaceId_DataVersion] ON [dbo].[DeploymentSettings]
CREATE INDEX [IX_DeploymentSettings_SpaceId_DataVersion] ON [dbo].[DeploymentSettings] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Project_DataVersion] ON [dbo].[Project]
DROP INDEX IF EXISTS [IX_Project_SpaceId_DataVersion] ON [dbo].[Project]
CREATE INDEX [IX_Project_SpaceId_DataVersion] ON [dbo].[Project] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_ProjectGroup_DataVersion] ON [dbo].[ProjectGroup]
DROP INDEX IF EXISTS [IX_ProjectGroup_SpaceId_DataVersion] ON [dbo].[ProjectGroup]
CREATE INDEX [IX_ProjectGroup_SpaceId_DataVersion] ON [dbo].[ProjectGroup] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Subscription_DataVersion] ON [dbo].[Subscription]
DROP INDEX IF EXISTS [IX_Subscription_SpaceId_DataVersion] ON [dbo].[Subscription]
CREATE INDEX [IX_Subscription_SpaceId_DataVersion] ON [dbo].[Subscription] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_TagSet_DataVersion] ON [dbo].[TagSet]
DROP INDEX IF EXISTS [IX_TagSet_SpaceId_DataVersion] ON [dbo].[TagSet]
CREATE INDEX [IX_TagSet_SpaceId_DataVersion] ON [dbo].[TagSet] ([SpaceId], [DataVersion])
GO
DROP INDEX IF EXISTS [IX_Tenant_DataVersion] ON [dbo].[Tenant]
GO
DROP INDEX IF EXISTS [IX_WorkerPool_DataVersion] ON [dbo].[WorkerPool]
DROP INDEX IF EXISTS [IX_WorkerPool_SpaceId_DataVersion] ON [dbo].[WorkerPool]
CREATE INDEX [IX_WorkerPool_SpaceId_DataVersion] ON [dbo].[WorkerPool] ([SpaceId], [DataVersion])
GO
ALTER TABLE [Observability].[LiveResources] ADD [SyncStatus_Message] nvarchar(max) NULL;
GO
ALTER TABLE [Observability].[LiveResources] ADD [SyncStatus_SyncStatusCode] int NULL
GO
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [SyncStatus_Message] nvarchar(max) NOT NULL
GO
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [SyncStatus_SyncStatusCode] int NOT NULL
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'Step');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [Step];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PlannedStep');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
UPDATE [Executions].[StepExecutionBase] SET [PlannedStep] = N'' WHERE [PlannedStep] IS NULL;
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [PlannedStep] nvarchar(max) NOT NULL;
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT DF_StepExecutionBase_PlannedStep DEFAULT N'' FOR [PlannedStep];
GO
CREATE TABLE [dbo].[KubernetesResourceManifest] (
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
)
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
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
                       ) AS BINARY(32)) PERSISTED;
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD CONSTRAINT
    [UQ_KubernetesResourceManifestUniqueHashColumn] UNIQUE ([HashColumn])
GO
ALTER TABLE [dbo].[Release] ADD [GitRef] nvarchar(500) null;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ActionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [ActionId];
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [ErrorMessage] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [HasFailed] bit NOT NULL CONSTRAINT DF_ScriptExecution_HasFailed DEFAULT CAST(0 AS bit);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecution]') AND [c].[name] = N'HasIFailed');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ActionExecution] DROP COLUMN [HasIFailed];
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [KnownExecutionErrorId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[ActionExecution] ADD [InContextTargetName] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ActionExecution] ADD [KnownExecutionErrorId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[KnownExecutionError] (
    [Id] uniqueidentifier NOT NULL,
    [Message] nvarchar(max) NOT NULL,
    [StackTrace] nvarchar(max) NULL,
    [ExceptionTypeFullName] nvarchar(max) NULL,
    [OriginalErrorAsString] nvarchar(max) NOT NULL,
    [ErrorType] int NOT NULL,
    [InnerErrorId] uniqueidentifier NULL,
    CONSTRAINT [PK_KnownExecutionError] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId] FOREIGN KEY ([InnerErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id])
);
GO
CREATE INDEX [IX_StepExecutionBase_KnownExecutionErrorId] ON [Executions].[StepExecutionBase] ([KnownExecutionErrorId]);
GO
CREATE INDEX [IX_ActionExecution_KnownExecutionErrorId] ON [Executions].[ActionExecution] ([KnownExecutionErrorId]);
GO
CREATE INDEX [IX_KnownExecutionError_InnerErrorId] ON [Executions].[KnownExecutionError] ([InnerErrorId]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_KnownExecutionError_KnownExecutionErrorId] FOREIGN KEY ([KnownExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_KnownExecutionErrorId] FOREIGN KEY ([KnownExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [FailureReason] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageWorkerLeasingExecution] nvarchar(max) NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'WorkerNameResolver');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [WorkerNameResolver];
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[DependenciesRequiredByAction]', N'DependenciesRequiredByActionBeforeLeasing', N'COLUMN';
GO
ALTER TABLE [dbo].[KubernetesResourceManifest] DROP CONSTRAINT [UQ_KubernetesResourceManifestUniqueHashColumn]
GO
ALTER TABLE [dbo].[KubernetesResourceManifest] DROP COLUMN [HashColumn]
GO
EXEC sp_rename N'[dbo].[KubernetesResourceManifest].[DeploymentActionSlug]', N'DeploymentActionId', N'COLUMN';
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD [HashColumn] AS CAST(HASHBYTES('SHA2_256',
                                 CONCAT(
                                         [SpaceId], '|',
                                         [DeploymentId], '|',
                                         [MachineId], '|',
                                         [DeploymentActionId], '|',
                                         [Name], '|',
                                         [KubernetesNamespace], '|',
                                         [GroupVersionKind_Group], '|',
                                         [GroupVersionKind_Version], '|',
                                         [GroupVersionKind_Kind], '|'
                                 )
                       ) AS BINARY(32)) PERSISTED;
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD CONSTRAINT
    [UQ_KubernetesResourceManifestUniqueHashColumn] UNIQUE ([HashColumn])
GO
CREATE TABLE [dbo].[DetectedServerTaskAnomaly] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DetectedServerTaskAnomaly_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [DetectedAnomalies] [nvarchar](max) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [ServerTaskName] [nvarchar](50) NOT NULL,
    [ServerTaskId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [FK_DetectedServerTaskAnomaly_ProjectId] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE
)
GO
ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [PK_LiveResources];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'Name');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [Name] varchar(253) NOT NULL;
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'KubernetesNamespace');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [KubernetesNamespace] varchar(253) NULL;
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'GroupVersionKind_Version');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [GroupVersionKind_Version] varchar(253) NOT NULL;
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'GroupVersionKind_Kind');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [GroupVersionKind_Kind] varchar(253) NOT NULL;
GO
DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'GroupVersionKind_Group');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [GroupVersionKind_Group] varchar(253) NOT NULL;
GO
DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'Id');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [Id] uniqueidentifier NULL;
GO
DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'MachineId');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [MachineId] nvarchar(50) NOT NULL;
GO
ALTER TABLE [Observability].[LiveResources] ADD [SqlResourceKey] varchar(1015) NOT NULL;
GO
ALTER TABLE [Observability].[LiveResources] ADD CONSTRAINT [PK_LiveResources] PRIMARY KEY NONCLUSTERED ([ApplicationInstanceId], [MachineId], [SqlResourceKey]);
GO
CREATE CLUSTERED INDEX [IX_LiveResources_ApplicationInstanceId_MachineId] ON [Observability].[LiveResources] ([ApplicationInstanceId], [MachineId]);
GO
DROP INDEX [IX_DesiredResources_ApplicationInstanceId_Name_KubernetesNamespace_Group_Version_Kind_MachineId_MachineId] ON [Observability].[DesiredResources]
GO
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [Name] varchar(253) NOT NULL;
GO
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [KubernetesNamespace] varchar(253) NULL;
GO
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [GroupVersionKind_Version] varchar(253) NOT NULL;
GO
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [GroupVersionKind_Kind] varchar(253) NOT NULL;
GO
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [GroupVersionKind_Group] varchar(253) NOT NULL;
GO
CREATE UNIQUE INDEX [IX_DesiredResources_ApplicationInstanceId_MachineId_Name_KubernetesNamespace_Group_Kind]
    ON [Observability].[DesiredResources] ([ApplicationInstanceId], [MachineId], [Name], [KubernetesNamespace], [GroupVersionKind_Group], [GroupVersionKind_Kind])
GO
ALTER TABLE [Observability].[ApplicationInstances] DROP COLUMN [Status]
GO
-- Rename the Feature table to FeatureToggle
exec sp_rename 'dbo.Feature', 'FeatureToggle';
exec sp_rename 'dbo.PK_Feature_Id', 'PK_FeatureToggle';
exec sp_rename 'dbo.FK_Feature_Project', 'FK_FeatureToggle_Project';
exec sp_rename 'dbo.FK_Feature_Space', 'FK_FeatureToggle_Space';

-- Rename the Toggle table to FeatureToggleEnvironment
exec sp_rename 'dbo.Toggle', 'FeatureToggleEnvironment';
exec sp_rename 'dbo.FeatureToggleEnvironment.FeatureId', 'FeatureToggleId';
exec sp_rename 'dbo.PK_Toggle', 'PK_FeatureToggleEnvironment';
exec sp_rename 'dbo.FK_Toggle_DeploymentEnvironment', 'FK_FeatureToggleEnvironment_DeploymentEnvironment';
exec sp_rename 'dbo.FK_Toggle_Feature', 'FK_FeatureToggleEnvironment_FeatureToggle';

-- Rename the ToggleSegment table to FeatureToggleSegment
exec sp_rename 'dbo.ToggleSegment', 'FeatureToggleSegment';
exec sp_rename 'dbo.FeatureToggleSegment.FeatureId', 'FeatureToggleId';
exec sp_rename 'dbo.PK_ToggleSegment', 'PK_FeatureToggleSegment';
exec sp_rename 'dbo.FK_ToggleSegment_Toggle', 'FK_FeatureToggleSegment_FeatureToggleEnvironment';

-- Rename the ToggleTenant table to FeatureToggleTenant
exec sp_rename 'dbo.ToggleTenant', 'FeatureToggleTenant';
exec sp_rename 'dbo.FeatureToggleTenant.FeatureId', 'FeatureToggleId';
exec sp_rename 'dbo.PK_ToggleTenant', 'PK_FeatureToggleTenant';
exec sp_rename 'dbo.FK_ToggleTenant_Tenant', 'FK_FeatureToggleTenant_Tenant';
exec sp_rename 'dbo.FK_ToggleTenant_Toggle', 'FK_FeatureToggleTenant_FeatureToggleEnvironment';

-- Rename the ExcludedToggleTenant table to ExcludedFeatureToggleTenant
exec sp_rename 'dbo.ExcludedToggleTenant', 'ExcludedFeatureToggleTenant';
exec sp_rename 'dbo.ExcludedFeatureToggleTenant.FeatureId', 'FeatureToggleId';
exec sp_rename 'dbo.FK_ExcludedToggleTenant_Tenant', 'FK_ExcludedFeatureToggleTenant_Tenant';
exec sp_rename 'dbo.FK_ExcludedToggleTenant_Toggle', 'FK_ExcludedFeatureToggleTenant_Environment';
GO
ALTER TABLE [dbo].[ServerTask] ADD [ExecutionPipeline] NVARCHAR(50)
GO
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_KnownExecutionError_KnownExecutionErrorId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_KnownExecutionErrorId];
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[KnownExecutionErrorId]', N'ErrorId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[IX_StepExecutionBase_KnownExecutionErrorId]', N'IX_StepExecutionBase_ErrorId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[KnownExecutionErrorId]', N'ErrorId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[IX_ActionExecution_KnownExecutionErrorId]', N'IX_ActionExecution_ErrorId', N'INDEX';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [ErrorId] uniqueidentifier NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ErrorType');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[KnownExecutionError] ALTER COLUMN [ErrorType] nvarchar(max) NOT NULL;
GO
SELECT Id AS ScriptExecutionId, NEWID() as KnownExecutionErrorId INTO #temp_entries
FROM [Executions].[ScriptExecution]
WHERE ErrorMessage IS NOT NULL;

INSERT INTO [Executions].[KnownExecutionError](Id, Message, StackTrace, ExceptionTypeFullName, OriginalErrorAsString, ErrorType, InnerErrorId)
SELECT
    temp.KnownExecutionErrorId AS Id,
    ErrorMessage AS Message,
    NULL AS StackTrace,
    NULL AS ExceptionTypeFullName,
    ErrorMessage AS OriginalErrorAsString,
    'GeneralError' AS ErrorType,
    NULL AS InnerErrorId
FROM [Executions].[ScriptExecution] AS se
JOIN #temp_entries temp ON se.Id = temp.ScriptExecutionId

UPDATE [Executions].[ScriptExecution]
SET ErrorId = temp.KnownExecutionErrorId
FROM [Executions].[ScriptExecution] as se
JOIN #temp_entries temp ON se.Id = temp.ScriptExecutionId

DROP TABLE #temp_entries;
GO
CREATE INDEX [IX_ScriptExecution_ErrorId] ON [Executions].[ScriptExecution] ([ErrorId]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD [TransientErrorDetected] bit NOT NULL CONSTRAINT DF_ActionExecution_TransientErrorDetected DEFAULT CAST(0 AS bit);
GO
DROP INDEX IF EXISTS [IX_Release_DataVersion] ON [dbo].[Release]
GO
DROP INDEX IF EXISTS [IX_Release_ProjectId_ChannelId_Assembled] ON [dbo].[Release]
GO
DROP INDEX IF EXISTS [IX_Release_SpaceId] ON [dbo].[Release]
GO
ALTER TABLE [Executions].[CalamariExecution] ADD [ErrorId] uniqueidentifier NULL;
GO
SELECT Id as CalamariExecutionId, NEWID() as ErrorId INTO #temp_entries
FROM [Executions].[CalamariExecution]
WHERE Error <> 0;

INSERT INTO [Executions].[KnownExecutionError](Id, Message, StackTrace, ExceptionTypeFullName, OriginalErrorAsString, ErrorType, InnerErrorId)
SELECT
    temp.ErrorId AS Id,
    CASE
        WHEN ce.Error <> 0 THEN 'Script execution error'
        ELSE NULL
    END AS Message,
    NULL AS StackTrace,
    NULL AS ExceptionTypeFullName,
    CASE
        WHEN ce.Error <> 0 THEN 'Script execution error'
        ELSE NULL
    END AS OriginalErrorAsString,
    'GeneralError' AS ErrorType,
    NULL AS InnerErrorId
FROM [Executions].[CalamariExecution] AS ce
JOIN #temp_entries temp ON ce.Id = temp.CalamariExecutionId

UPDATE [Executions].[CalamariExecution]
SET ErrorId = temp.ErrorId
FROM [Executions].[CalamariExecution] as ce
JOIN #temp_entries temp ON ce.Id = temp.CalamariExecutionId

DROP TABLE #temp_entries;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'FailureReason');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [FailureReason];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ErrorMessage');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [ErrorMessage];
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'HasFailed');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [HasFailed];
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'Error');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [Error];
GO
CREATE INDEX [IX_CalamariExecution_ErrorId] ON [Executions].[CalamariExecution] ([ErrorId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [dbo].[FeatureToggle] DROP CONSTRAINT [FK_FeatureToggle_Project]
ALTER TABLE [dbo].[FeatureToggle] ADD CONSTRAINT [FK_FeatureToggle_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE
GO
CREATE TABLE [dbo].[ProcessTemplateSpace]
(
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateSpace_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [ProcessTemplateSlug] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [ProcessTemplateSpace] ADD CONSTRAINT [UQ_ProcessTemplateSpaceUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplateSlug],[SpaceId])
GO
DROP INDEX IF EXISTS [IX_Release_ProjectId_Version_Assembled] ON [dbo].[Release]
GO
CREATE NONCLUSTERED INDEX IX_Release_SpaceId_ProjectId_Version_Assembled ON Release
(
 	[SpaceId],
	[ProjectId],
	[Version],
	[Assembled] DESC
)
INCLUDE
(
	[ChannelId],
	[ProjectVariableSetSnapshotId],
	[ProjectDeploymentProcessSnapshotId]
)
GO
DROP INDEX IF EXISTS [IX_Release_SpaceId_ProjectId_ChannelId_Assembled] ON [dbo].[Release]
GO
CREATE NONCLUSTERED INDEX IX_Release_SpaceId_ProjectId_ChannelId_Assembled ON Release
(
	[SpaceId],
	[ProjectId],
	[ChannelId],
	[Assembled] DESC
)
INCLUDE
(
	[Version],
	[ProjectVariableSetSnapshotId],
	[ProjectDeploymentProcessSnapshotId],
	[GitRef]
)
GO
ALTER TABLE dbo.Project ADD
    [PrimaryFeatureToggleClientIdentifierSigningKey] varchar(1000) NULL,
    [ExpiringFeatureToggleClientIdentifierSigningKey] varchar(1000) NULL
GO
CREATE SCHEMA PlatformHub AUTHORIZATION dbo
GO
CREATE TABLE [PlatformHub].[Account](
    [Id] [nvarchar](210) NOT NULL,
    [AccountType] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](200) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [Slug] [nvarchar](210) NOT NULL,
    CONSTRAINT [PK_PlatformHubAccount_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [UQ_PlatformHubAccountSlugUnique] UNIQUE NONCLUSTERED ([Slug] ASC),
    CONSTRAINT [UQ_PlatformHubAccountNameUnique] UNIQUE NONCLUSTERED ([Name] ASC)
)
GO
DROP TABLE [Observability].[LiveResources];
GO
CREATE TABLE [Observability].[ChildKubernetesMonitoredResources] (
    [ApplicationInstanceId] uniqueidentifier NOT NULL,
    [MachineId] nvarchar(50) NOT NULL,
    [SqlResourceKey] varchar(1015) NOT NULL,
    [Id] uniqueidentifier NOT NULL,
    [Status_StatusCode] int NOT NULL,
    [Status_Message] nvarchar(max) NOT NULL,
    [Name] varchar(253) NOT NULL,
    [KubernetesNamespace] varchar(253) NULL,
    [GroupVersionKind_Group] varchar(253) NOT NULL,
    [GroupVersionKind_Version] varchar(253) NOT NULL,
    [GroupVersionKind_Kind] varchar(253) NOT NULL,
    [ParentResourceId] uniqueidentifier NULL,
    [LastUpdated] datetimeoffset NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_ChildKubernetesMonitoredResources] PRIMARY KEY NONCLUSTERED ([ApplicationInstanceId], [MachineId], [SqlResourceKey]),
    CONSTRAINT [FK_ChildKubernetesMonitoredResources_ApplicationInstances_ApplicationInstanceId] FOREIGN KEY ([ApplicationInstanceId]) REFERENCES [Observability].[ApplicationInstances] ([Id]) ON DELETE NO ACTION
);
GO
CREATE TABLE [Observability].[AppliedKubernetesMonitoredResources] (
    [DesiredResourceId] uniqueidentifier NOT NULL,
    [ApplicationInstanceId] uniqueidentifier NOT NULL,
    [MachineId] nvarchar(50) NOT NULL,
    [SyncStatus_SyncStatusCode] int NOT NULL,
    [SyncStatus_Message] nvarchar(max) NOT NULL,
    [Status_StatusCode] int NOT NULL,
    [Status_Message] nvarchar(max) NOT NULL,
    [LastUpdated] datetimeoffset NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [AppliedKubernetesMonitoredResourceType] int NOT NULL,
    [Name] varchar(253) NULL,
    [KubernetesNamespace] varchar(253) NULL,
    [GroupVersionKind_Group] varchar(253) NULL,
    [GroupVersionKind_Version] varchar(253) NULL,
    [GroupVersionKind_Kind] varchar(253) NULL,
    [Id] uniqueidentifier NULL,
    CONSTRAINT [PK_AppliedKubernetesMonitoredResources] PRIMARY KEY ([DesiredResourceId]),
    CONSTRAINT [FK_AppliedKubernetesMonitoredResources_ApplicationInstances_ApplicationInstanceId] FOREIGN KEY ([ApplicationInstanceId]) REFERENCES [Observability].[ApplicationInstances] ([Id]) ON DELETE NO ACTION,
    CONSTRAINT [FK_AppliedKubernetesMonitoredResources_DesiredResources_DesiredResourceId] FOREIGN KEY ([DesiredResourceId]) REFERENCES [Observability].[DesiredResources] ([Id]) ON DELETE NO ACTION
);
GO
CREATE CLUSTERED INDEX [IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId] ON [Observability].[ChildKubernetesMonitoredResources] ([ApplicationInstanceId], [MachineId]);
GO
CREATE INDEX [IX_AppliedKubernetesMonitoredResources_ApplicationInstanceId] ON [Observability].[AppliedKubernetesMonitoredResources] ([ApplicationInstanceId]);
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [CancelledTime] datetimeoffset NULL;
GO
ALTER TABLE [Executions].[DeploymentExecutions] ADD [IsCancelling] bit NOT NULL CONSTRAINT DF_DeploymentExecutions_IsCancelling DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[MachineExecution] ADD [HasStarted] bit NOT NULL CONSTRAINT DF_MachineExecution_HasStarted DEFAULT CAST(0 AS bit);
GO
CREATE NONCLUSTERED INDEX [IX_Interruption_TaskId] ON [dbo].[Interruption] ([TaskId] ASC)
INCLUDE ([BlockConcurrentTasks], [Status])
WITH (DROP_EXISTING = ON);
GO
CREATE VIEW [dbo].[TeamReadModelMember]
AS
    SELECT [m].[TeamId], [m].[UserId]
        FROM [dbo].[TeamMember] [m]
        WHERE [m].[TeamId] <> N'teams-everyone'
    UNION ALL
        SELECT
            N'teams-everyone' AS [TeamId],
            [u].[Id] AS [UserId]
        FROM [dbo].[User] [u];
GO
ALTER VIEW [dbo].[AllTeamMemberships]
AS
SELECT  t.[TeamId], t.[UserId]
FROM    [dbo].[TeamReadModelMember] AS t

UNION

SELECT      t.[TeamId], p.[UserId]
FROM        [dbo].[TeamExternalSecurityGroup] AS t
INNER JOIN  [dbo].[UserExternalProviderSecurityGroup] AS sg ON t.[GroupId] = sg.[GroupId]
INNER JOIN  [dbo].[UserExternalProvider] AS p ON sg.[UserExternalProviderId] = p.[Id]
GO
CREATE INDEX [IX_ServerTask_ListServerTasks] ON [dbo].[ServerTask] (
    [StateOrder] ASC,
    [CompletedTime] DESC,
    [StartTime] DESC,
    [Weight] DESC,
    [QueueTime] ASC
) INCLUDE (
    [SpaceId],
    [ProjectId],
    [TenantId],
    [EnvironmentId]
)
GO
DROP TABLE [DynamicEnvironments].[ProjectDeploymentReadModel]
GO
DROP SCHEMA DynamicEnvironments
GO
ALTER TABLE [dbo].[Release] DROP COLUMN [ProvisioningRunbookProcessId]
GO
ALTER TABLE [dbo].[Release] DROP COLUMN [DeprovisioningRunbookProcessId]
GO
CREATE TABLE [dbo].[ProcessTemplateShare]
(
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateShare_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [ProcessTemplateSlug] [nvarchar](50) NOT NULL,
    [SharedToAllSpaces] bit NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [ProcessTemplateShare] ADD CONSTRAINT [UQ_ProcessTemplateShareUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplateSlug])
GO
CREATE TABLE [dbo].[ProcessTemplateShareSpace] (
                [ProcessTemplateShareId] NVARCHAR(50) NOT NULL,
                [SpaceId] NVARCHAR(50) NOT NULL,
                CONSTRAINT [PK_ProcessTemplateShareSpace] PRIMARY KEY ([ProcessTemplateShareId], [SpaceId]),
                CONSTRAINT [FK_ProcessTemplateShare_ProcessTemplateShareId] FOREIGN KEY ([ProcessTemplateShareId]) REFERENCES [dbo].[ProcessTemplateShare] ([Id]) ON DELETE CASCADE
            )
GO
DROP TABLE IF EXISTS [ProcessTemplateSpace]
GO
CREATE TABLE [dbo].[ClientIdentifierCache] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_ClientIdentifierCache_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [EnvironmentId]     [nvarchar](50) NOT NULL,
    [TenantId]          [nvarchar](50) NULL,
    [ClientIdentifier]  [nvarchar](max) NOT NULL,
    [Created]           [datetimeoffset](7) NOT NULL,
    CONSTRAINT [FK_ClientIdentifierCache_Space] FOREIGN KEY ([SpaceId]) REFERENCES [dbo].[Space] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ClientIdentifierCache_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ClientIdentifierCache_Environment] FOREIGN KEY ([EnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ClientIdentifierCache_Tenant] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id]) ON DELETE CASCADE
)

CREATE UNIQUE INDEX [IX_ClientIdentifierCache_Space_Project_Environment_Tenant] ON [dbo].[ClientIdentifierCache] (
    [SpaceId],
    [ProjectId],
    [EnvironmentId],
    [TenantId]
)
GO
ALTER TABLE [dbo].[Space] DROP CONSTRAINT [UQ_SpaceNameUnique]
GO
ALTER TABLE [dbo].[Space] DROP CONSTRAINT [UQ_SpaceSlugUnique]
GO
ALTER TABLE [dbo].[Space]
    ALTER COLUMN [Name] nvarchar(20) not null
GO
ALTER TABLE [dbo].[Space]
    ALTER COLUMN [Slug] nvarchar(20) not null
GO
ALTER TABLE [dbo].[Space]
ADD CONSTRAINT [UQ_SpaceNameUnique] UNIQUE NONCLUSTERED
(
	[Name]
)
GO
ALTER TABLE [dbo].[Space]
ADD CONSTRAINT [UQ_SpaceSlugUnique] UNIQUE NONCLUSTERED
(
	[Slug]
)
GO
DROP VIEW IF EXISTS [dbo].[RunbookSnapshot_WithRunbookProcess];
GO
CREATE TABLE [PlatformHub].[GitCredential](
   [Id] [nvarchar](50) NOT NULL,
   [Name] [nvarchar](200) NOT NULL,
   [JSON] [nvarchar](max) NOT NULL,
   [DataVersion] [timestamp] NOT NULL,
   CONSTRAINT [PK_PlatformHubGitCredential_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
   CONSTRAINT [UQ_PlatformHubGitCredentialUniqueName] UNIQUE NONCLUSTERED ([Name] ASC)
)
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'LastLogLine');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [LastLogLine];
GO
DROP VIEW IF EXISTS [dbo].[Release_WithDeploymentProcess];
GO
ALTER TABLE [dbo].[KubernetesResourceManifest] DROP CONSTRAINT [UQ_KubernetesResourceManifestUniqueHashColumn]
GO
ALTER TABLE [dbo].[KubernetesResourceManifest] DROP COLUMN [HashColumn]
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD [RunbookRunId] NVARCHAR(50) NULL,
[ExecutionType] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ALTER COLUMN [DeploymentId] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
    ALTER COLUMN [ExecutionType] NVARCHAR(50) NOT NULL
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD [HashColumn] AS CAST(HASHBYTES('SHA2_256',
                                 CONCAT(
                                         [SpaceId], '|',
                                         [ExecutionType], '|',
                                         [DeploymentId], '|',
                                         [RunbookRunId], '|',
                                         [MachineId], '|',
                                         [DeploymentActionId], '|',
                                         [Name], '|',
                                         [KubernetesNamespace], '|',
                                         [GroupVersionKind_Group], '|',
                                         [GroupVersionKind_Version], '|',
                                         [GroupVersionKind_Kind], '|'
                                 )
                       ) AS BINARY(32)) PERSISTED;
GO
ALTER TABLE [dbo].[KubernetesResourceManifest]
ADD CONSTRAINT
    [UQ_KubernetesResourceManifestUniqueHashColumn] UNIQUE ([HashColumn])
GO
ALTER TABLE [Observability].[ApplicationInstances] ADD [DeploymentStatus] int NULL;
GO
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [DeploymentStatus] int NOT NULL
GO
ALTER TABLE Channel ADD ProvisioningRunbookId nvarchar(50) NULL;
ALTER TABLE Channel ADD DeprovisioningRunbookId nvarchar(50) NULL;
GO
ALTER TABLE [dbo].[ServerTask] ADD [ResilientStatus] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[ObservabilityAgent] DROP CONSTRAINT [FK_ObservabilityAgent_MachineId]
GO
EXEC sp_rename '[dbo].[ObservabilityAgent].[PK_ObservabilityAgent_Id]', 'PK_KubernetesMonitor_Id'
GO
EXEC sp_rename '[dbo].[ObservabilityAgent].[UQ_ObservabilityAgentAuthenticationTokenUnique]', 'UQ_KubernetesMonitorAuthenticationTokenUnique'
GO
EXEC sp_rename '[dbo].[ObservabilityAgent].[UQ_ObservabilityAgentInstallationIdUniquePerSpace]', 'UQ_KubernetesMonitorInstallationIdUniquePerSpace'
GO
EXEC sp_rename '[dbo].[ObservabilityAgent].[IX_ObservabilityAgent_MachineId]', 'IX_KubernetesMonitor_MachineId'
GO
EXEC sp_rename '[dbo].[ObservabilityAgent]', 'KubernetesMonitor'
GO
ALTER TABLE [dbo].[KubernetesTaskResourceStatus]
ALTER COLUMN [Namespace] NVARCHAR(63) NULL
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [StepCompleted] bit NULL;
GO
CREATE TABLE [dbo].[ProcessTemplateUsageConstraint] (
        [ProcessTemplateShareId] NVARCHAR(50) NOT NULL,
        [SpaceId] NVARCHAR(50) NOT NULL,
        CONSTRAINT [PK_ProcessTemplateUsageConstraint] PRIMARY KEY ([ProcessTemplateShareId], [SpaceId]),
        CONSTRAINT [FK_ProcessTemplateUsageConstraint_ProcessTemplateShareId] FOREIGN KEY ([ProcessTemplateShareId]) REFERENCES [dbo].[ProcessTemplateShare] ([Id]) ON DELETE CASCADE,
    )
GO
EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[Status_Message]', N'HealthStatus_Message', N'COLUMN';
GO
EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[Status_StatusCode]', N'HealthStatus_Code', N'COLUMN';
GO
EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[Status_Message]', N'HealthStatus_Message', N'COLUMN'
GO
EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[SyncStatus_SyncStatusCode]', N'SyncStatus_Code', N'COLUMN';
GO
EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[Status_StatusCode]', N'HealthStatus_Code', N'COLUMN';
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ActionExecution_ActionExecutionId];
GO
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId];
GO
DROP TABLE [Executions].[ActionExecution];
GO
DROP INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'OnTaskFailure');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [OnTaskFailure];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'Parallelism');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [Parallelism];
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ServerTaskCorrelationId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ServerTaskCorrelationId];
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'StepExecutionId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[MachineExecution] DROP COLUMN [StepExecutionId];
GO
EXEC sp_rename N'[Executions].[MachineExecution].[ServerTaskCorrelationId]', N'RootCorrelationId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[MachineExecution].[LogCorrelationId]', N'MachineName', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[MachineExecution].[HasStarted]', N'IsCompleted', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[MachineExecution].[DeploymentTargetId]', N'InContextDeploymentTargetId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[MachineExecution].[DeploymentExecutionId]', N'InContextCorrelationId', N'COLUMN';
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [HasFinalisedCompletedStep] bit NOT NULL CONSTRAINT DF_StepExecutionBase_HasFinalisedCompletedStep DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD [ParallelMachineExecutionId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[ActionExecutionBase] (
    [Id] nvarchar(450) NOT NULL,
    [ExecutionOrder] int NOT NULL,
    [Discriminator] nvarchar(21) NOT NULL,
    [MachineExecutionId] nvarchar(450) NULL,
    [WorkerLeasingExecution] nvarchar(max) NULL,
    [ExecuteOnDeploymentTarget] bit NULL,
    [PlanForRetentionPolicyPlanning] bit NULL,
    [DeploymentTargetId] nvarchar(max) NULL,
    [PlannedActionId] nvarchar(max) NULL,
    [LogCorrelationId] nvarchar(max) NULL,
    [WorkerName] nvarchar(max) NULL,
    [InContextTargetName] nvarchar(max) NULL,
    [TransientErrorDetected] bit NULL,
    [ErrorId] uniqueidentifier NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionExecutionBase] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]),
    CONSTRAINT [FK_ActionExecutionBase_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id])
);
GO
CREATE TABLE [Executions].[ParallelMachineExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [OnTaskFailure] int NOT NULL,
    [ShortCircuitOctoParallelExecution] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    CONSTRAINT [PK_ParallelMachineExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[PlannedExecution<MachineExecution>] (
    [Id] uniqueidentifier NOT NULL,
    [WorkItemId] nvarchar(450) NULL,
    [Name] nvarchar(max) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [ParallelMachineExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_PlannedExecution<MachineExecution>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id])
);
GO
CREATE TABLE [Executions].[ProcessStepExecution] (
    [Id] nvarchar(450) NOT NULL,
    [PlannedStep] nvarchar(max) NOT NULL,
    [ParallelMachineExecutionId] uniqueidentifier NULL,
    [HasFinalisedCompletedStep] bit NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ProcessStepExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ProcessStepExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]),
    CONSTRAINT [FK_ProcessStepExecution_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id])
);
GO
CREATE TABLE [Executions].[MachineExecutionParallelSlot] (
    [Id] uniqueidentifier NOT NULL,
    [ParallelMachineExecutionId] uniqueidentifier NULL,
    [CurrentExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_MachineExecutionParallelSlot] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]),
    CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineExecution>] ([Id])
);
GO
CREATE INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError] ([ParallelMachineExecutionId]);
GO
CREATE INDEX [IX_ActionExecutionBase_ErrorId] ON [Executions].[ActionExecutionBase] ([ErrorId]);
GO
CREATE INDEX [IX_ActionExecutionBase_MachineExecutionId] ON [Executions].[ActionExecutionBase] ([MachineExecutionId]);
GO
CREATE INDEX [IX_MachineExecutionParallelSlot_CurrentExecutionId] ON [Executions].[MachineExecutionParallelSlot] ([CurrentExecutionId]);
GO
CREATE INDEX [IX_MachineExecutionParallelSlot_ParallelMachineExecutionId] ON [Executions].[MachineExecutionParallelSlot] ([ParallelMachineExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<MachineExecution>_ParallelMachineExecutionId] ON [Executions].[PlannedExecution<MachineExecution>] ([ParallelMachineExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<MachineExecution>_WorkItemId] ON [Executions].[PlannedExecution<MachineExecution>] ([WorkItemId]);
GO
CREATE INDEX [IX_ProcessStepExecution_DeploymentExecutionId] ON [Executions].[ProcessStepExecution] ([DeploymentExecutionId]);
GO
CREATE INDEX [IX_ProcessStepExecution_ParallelMachineExecutionId] ON [Executions].[ProcessStepExecution] ([ParallelMachineExecutionId]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_ActionExecutionBase_ActionExecutionId] FOREIGN KEY ([ActionExecutionId]) REFERENCES [Executions].[ActionExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [DeploymentStatus] nvarchar(20) NOT NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [SyncStatus_Code] nvarchar(20) NOT NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [HealthStatus_Code] nvarchar(20) NOT NULL;
GO
ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ALTER COLUMN [HealthStatus_Code] nvarchar(20) NOT NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [AppliedKubernetesMonitoredResourceType] nvarchar(20) NOT NULL;
GO
-- CREATE PROCEDURE must be the first thing in any batch, drop the old proc here
IF EXISTS (SELECT NULL FROM sys.procedures WHERE name = 'GetNextKeyBlock' AND SCHEMA_NAME(schema_id) = 'dbo')
    DROP PROCEDURE dbo.GetNextKeyBlock
GO
CREATE PROCEDURE dbo.GetNextKeyBlock
(
    @collectionName nvarchar(50),
    @blockSize int
)
AS
BEGIN
    BEGIN TRANSACTION

    SET NOCOUNT ON
    DECLARE @result bigint

    UPDATE KeyAllocation WITH (UPDLOCK, SERIALIZABLE)
        SET @result = Allocated = (Allocated + @blockSize)
        WHERE CollectionName = @collectionName

    if (@@ROWCOUNT = 0)
    begin
        INSERT INTO KeyAllocation (CollectionName, Allocated) values (@collectionName, @blockSize)
        SELECT CAST(@blockSize as bigint) -- type must be the same as @result
    end

    SELECT @result

    COMMIT TRANSACTION
END
GO
CREATE TABLE [dbo].[KubernetesExecutionSensitiveValues] (
[Id] nvarchar(50) NOT NULL CONSTRAINT [PK_KubernetesExecutionSensitiveValues_Id] PRIMARY KEY CLUSTERED,
[SpaceId] nvarchar(50) NOT NULL,
[ExecutionType] NVARCHAR(50) NOT NULL,
[SensitiveValues] nvarchar(max) NOT NULL,
[DeploymentId] NVARCHAR(50) NULL,
[RunbookRunId] NVARCHAR(50) NULL,
CONSTRAINT [FK_KubernetesExecutionSensitiveValues_DeploymentId]
                                                        FOREIGN KEY ([DeploymentId]) REFERENCES [dbo].[Deployment]([Id]) ON DELETE CASCADE,
CONSTRAINT [FK_KubernetesExecutionSensitiveValues_RunbookRunId]
                                                        FOREIGN KEY ([RunbookRunId]) REFERENCES [dbo].[RunbookRun]([Id]) ON DELETE CASCADE
)
GO
ALTER TABLE [dbo].[KubernetesExecutionSensitiveValues]
ADD CONSTRAINT
    [UQ_KubernetesExecutionSensitiveValuesUniqueExecution] UNIQUE ([SpaceId], [ExecutionType], [DeploymentId], [RunbookRunId])
GO
CREATE NONCLUSTERED INDEX [IX_KubernetesExecutionSensitiveValues_DeploymentId] ON [dbo].[KubernetesExecutionSensitiveValues] ([DeploymentId])
GO
CREATE NONCLUSTERED INDEX [IX_KubernetesExecutionSensitiveValues_RunbookRunId] ON [dbo].[KubernetesExecutionSensitiveValues] ([RunbookRunId])
GO
ALTER TABLE [dbo].[FeatureToggle]
ADD [DefaultIsEnabled] BIT CONSTRAINT [DF_FeatureToggle_DefaultIsEnabled] DEFAULT 0 NOT NULL
GO
alter table [dbo].[Space]
    ALTER COLUMN [Name] nvarchar(50) not null
GO
alter table [dbo].[Space]
    ALTER COLUMN [Slug] nvarchar(50) not null
GO
alter table [dbo].[KubernetesTaskResourceStatus]
    ADD [Group] nvarchar(253) null
GO
alter table [dbo].[TenantVariable] ADD [IsScoped] bit not null constraint [DF_TenantVariable_IsScoped] default 0
GO
CREATE UNIQUE NONCLUSTERED INDEX FI_TenantVariable ON [dbo].[TenantVariable] (TenantId, VariableTemplateId) WHERE IsScoped = 0
GO
ALTER TABLE Project ADD ProvisioningRunbookId nvarchar(50) NULL;
                ALTER TABLE Project ADD DeprovisioningRunbookId nvarchar(50) NULL;
GO
ALTER TABLE dbo.Channel
ADD [Type] nvarchar(50) NOT NULL CONSTRAINT DF_Channel_Type DEFAULT 'Lifecycle'

ALTER TABLE dbo.Channel DROP CONSTRAINT DF_Channel_Type
GO
ALTER TABLE [dbo].[DeploymentFreeze] ADD [OwnerId] [nvarchar](50) NULL;
GO
ALTER TABLE [dbo].[Machine] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Machine_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE [dbo].[Worker] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Worker_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ADD [RootParentResourceId] uniqueidentifier NOT NULL;
GO
ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ALTER COLUMN [ParentResourceId] uniqueidentifier NOT NULL;
GO
ALTER TABLE [Executions].[ProcessStepExecution] DROP CONSTRAINT [FK_ProcessStepExecution_DeploymentExecutions_DeploymentExecutionId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_DeploymentExecutions_DeploymentExecutionId];
GO
ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_DeploymentExecutions_DeploymentExecutionId];
GO
CREATE TABLE [Executions].[ProcessExecutions] (
    [Id] nvarchar(450) NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Created] datetimeoffset NOT NULL,
    [CancelledTime] datetimeoffset NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [SpaceId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    [IsCancelling] bit NOT NULL,
    [FinalStepCompletedAt] datetimeoffset NULL,
    [DataVersion] rowversion NOT NULL,
    [WorkerLeases] nvarchar(max) NOT NULL,
    [DeploymentPlanning] nvarchar(max) NOT NULL,
    [LastModified] datetimeoffset NOT NULL,
    CONSTRAINT [PK_ProcessExecutions] PRIMARY KEY ([Id])
);
GO
DROP TABLE [Executions].[DeploymentExecutions];
GO
EXEC sp_rename N'[Executions].[TaskLogState].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[TaskLogState].[IX_TaskLogState_DeploymentExecutionId]', N'IX_TaskLogState_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[IX_StepExecutionBase_DeploymentExecutionId]', N'IX_StepExecutionBase_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[ProcessStepExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ProcessStepExecution].[IX_ProcessStepExecution_DeploymentExecutionId]', N'IX_ProcessStepExecution_ProcessExecutionId', N'INDEX';
GO
ALTER TABLE [Executions].[ProcessStepExecution] ADD CONSTRAINT [FK_ProcessStepExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [AppliedKubernetesMonitoredResourceType] nvarchar(34) NOT NULL;
GO
ALTER TABLE [Observability].[ApplicationInstances] ADD [IsDeleting] bit NOT NULL CONSTRAINT [DF_ApplicationInstance_IsDeleting] DEFAULT 0;
GO
EXEC sp_rename N'[Executions].[ProcessExecutions].[DeploymentPlanning]', N'WorkerPools', N'COLUMN';
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [Plan] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_Plan DEFAULT N'';
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [Tags] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_Tags DEFAULT N'';
GO
alter table [dbo].[KubernetesResourceManifest]
    ADD [MachineName] nvarchar(200) NULL
GO
alter table [dbo].[KubernetesResourceManifest]
    alter column [MachineName] nvarchar(200) NOT NULL
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [IsolationMutexTimeout] time NULL;
GO
ALTER TABLE [DetectedServerTaskAnomaly] Add [RunbookId] [nvarchar](50) NULL
GO
ALTER TABLE Channel DROP COLUMN ProvisioningRunbookId;
                ALTER TABLE Channel DROP COLUMN DeprovisioningRunbookId;
GO
EXEC sp_rename N'[Executions].[ScriptExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[CalamariExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[AcquisitionTaskPlanExecution].[DeploymentExecutionId]', N'ProcessExecutionId', N'COLUMN';
GO
ALTER TABLE [dbo].[Team] ADD [TeamType] nvarchar(50)
GO
ALTER TABLE [dbo].[Team] ALTER COLUMN [TeamType] nvarchar(50) NOT NULL
GO
CREATE TABLE [dbo].[CertificateUsagesReadModel] (
    [Id] NVARCHAR(210) NOT NULL,
    CONSTRAINT [PK_CertificateUsagesReadModel] PRIMARY KEY CLUSTERED ([Id])
)

CREATE TABLE [dbo].[CertificateUsagesReadModelRecord] (
    [CertificateId] NVARCHAR(210) NOT NULL,
    [ReferrerType] NVARCHAR(50) NOT NULL,
    [ReferrerId] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_CertificateUsagesReadModelRecord] PRIMARY KEY CLUSTERED ([CertificateId], [ReferrerType], [ReferrerId]),
    CONSTRAINT [FK_CertificateUsagesReadModelRecord_CertificateId] FOREIGN KEY ([CertificateId]) REFERENCES [dbo].[CertificateUsagesReadModel] ([Id])
)
GO
ALTER TABLE [dbo].[TenantVariable] ADD [DataVersion] ROWVERSION NOT NULL
GO
CREATE NONCLUSTERED INDEX IX_TenantVariable_SpaceDataVersion ON [dbo].[TenantVariable] ([SpaceId], [DataVersion])
GO
ALTER TABLE [dbo].[TenantVariable] ADD [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
GO
ALTER TABLE [dbo].[TenantVariable] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
GO
ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [FK_ActionExecutionBase_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [FK_ActionExecutionBase_MachineExecution_MachineExecutionId];
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ActionExecutionBase_ActionExecutionId];
GO
DROP INDEX [IX_CalamariExecution_ActionExecutionId] ON [Executions].[CalamariExecution];
GO
ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [PK_ActionExecutionBase];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'DeploymentTargetId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [DeploymentTargetId];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'Discriminator');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [Discriminator];
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'ExecuteOnDeploymentTarget');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [ExecuteOnDeploymentTarget];
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'InContextTargetName');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [InContextTargetName];
GO
DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'PlanForRetentionPolicyPlanning');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [PlanForRetentionPolicyPlanning];
GO
DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecutionBase]') AND [c].[name] = N'TransientErrorDetected');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecutionBase] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[ActionExecutionBase] DROP COLUMN [TransientErrorDetected];
GO
EXEC sp_rename N'[Executions].[ActionExecutionBase]', N'ActionExecution';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[WorkerLeasingExecution]', N'TaskLogForActionAndTargetCorrelationId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[LogCorrelationId]', N'DeploymentTargetOnBehalfOf', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[ErrorId]', N'TransientErrorDetectionExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[IX_ActionExecutionBase_MachineExecutionId]', N'IX_ActionExecution_MachineExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[ActionExecution].[IX_ActionExecutionBase_ErrorId]', N'IX_ActionExecution_TransientErrorDetectionExecutionId', N'INDEX';
GO
ALTER TABLE [Executions].[ProcessStepExecution] ADD [DataVersion] rowversion NOT NULL;
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD [DataVersion] rowversion NOT NULL;
GO
ALTER TABLE [Executions].[ParallelMachineExecution] ADD [DataVersion] rowversion NOT NULL;
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD [DataVersion] rowversion NOT NULL;
GO
ALTER TABLE [Executions].[MachineExecution] ADD [DataVersion] rowversion NOT NULL;
GO
DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ActionExecutionId');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ActionExecutionId] nvarchar(max) NULL;
GO
DECLARE @var7 sysname;
SELECT @var7 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecution]') AND [c].[name] = N'PlannedActionId');
IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [' + @var7 + '];');
UPDATE [Executions].[ActionExecution] SET [PlannedActionId] = N'' WHERE [PlannedActionId] IS NULL;
ALTER TABLE [Executions].[ActionExecution] ALTER COLUMN [PlannedActionId] nvarchar(max) NOT NULL;
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT DF_ActionExecution_PlannedActionId DEFAULT N'' FOR [PlannedActionId];
GO
ALTER TABLE [Executions].[ActionExecution] ADD [DataVersion] rowversion NOT NULL;
GO
ALTER TABLE [Executions].[ActionExecution] ADD [UseDeploymentTargetOnBehalfOf] bit NOT NULL CONSTRAINT DF_ActionExecution_UseDeploymentTargetOnBehalfOf DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [PK_ActionExecution] PRIMARY KEY ([Id]);
GO
CREATE TABLE [Executions].[BaseActionExecutorExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [CalamariExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseActionExecutorExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseActionExecutorExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id])
);
GO
CREATE TABLE [Executions].[BaseInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ExecutionErrorId] uniqueidentifier NOT NULL,
    [IsInterruptionOutcomeRetryExecution] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseInterruptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseInterruptionExecution_KnownExecutionError_ExecutionErrorId] FOREIGN KEY ([ExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [Executions].[BaseWorkerLeasingExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsUsingPackageWorker] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [WorkerLeasedDetails_WorkerId] nvarchar(max) NULL,
    [WorkerLeasedDetails_WorkerTaskLeaseId] nvarchar(max) NULL,
    [WorkerLeasedDetails_WorkerTaskLeaseName] nvarchar(max) NULL,
    [Worker] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWorkerLeasingExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[BaseWorkerReleasingExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [WorkerLeasedDetails_WorkerId] nvarchar(max) NULL,
    [WorkerLeasedDetails_WorkerTaskLeaseId] nvarchar(max) NULL,
    [WorkerLeasedDetails_WorkerTaskLeaseName] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWorkerReleasingExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[BaseDispatcherExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsExecutingOnDeploymentTarget] bit NULL,
    [RequiresRetentionPolicyPlanning] bit NULL,
    [ActionExecutorExecutionId] uniqueidentifier NULL,
    [WorkerLeasingExecutionId] uniqueidentifier NULL,
    [WorkerReleasingExecutionId] uniqueidentifier NULL,
    [ErrorDetectedId] uniqueidentifier NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseDispatcherExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseDispatcherExecution_BaseActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[BaseActionExecutorExecution] ([Id]),
    CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId] FOREIGN KEY ([WorkerLeasingExecutionId]) REFERENCES [Executions].[BaseWorkerLeasingExecution] ([Id]),
    CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId] FOREIGN KEY ([WorkerReleasingExecutionId]) REFERENCES [Executions].[BaseWorkerReleasingExecution] ([Id]),
    CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId] FOREIGN KEY ([ErrorDetectedId]) REFERENCES [Executions].[KnownExecutionError] ([Id])
);
GO
CREATE TABLE [Executions].[GuidanceForActionDispatcherExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_GuidanceForActionDispatcherExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id])
);
GO
CREATE TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForActionDispatcherExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionDispatcherExecution] ([Id])
);
GO
CREATE INDEX [IX_BaseActionExecutorExecution_CalamariExecutionId] ON [Executions].[BaseActionExecutorExecution] ([CalamariExecutionId]);
GO
CREATE INDEX [IX_BaseDispatcherExecution_ActionExecutorExecutionId] ON [Executions].[BaseDispatcherExecution] ([ActionExecutorExecutionId]);
GO
CREATE INDEX [IX_BaseDispatcherExecution_ErrorDetectedId] ON [Executions].[BaseDispatcherExecution] ([ErrorDetectedId]);
GO
CREATE INDEX [IX_BaseDispatcherExecution_WorkerLeasingExecutionId] ON [Executions].[BaseDispatcherExecution] ([WorkerLeasingExecutionId]);
GO
CREATE INDEX [IX_BaseDispatcherExecution_WorkerReleasingExecutionId] ON [Executions].[BaseDispatcherExecution] ([WorkerReleasingExecutionId]);
GO
CREATE INDEX [IX_BaseInterruptionExecution_ExecutionErrorId] ON [Executions].[BaseInterruptionExecution] ([ExecutionErrorId]);
GO
CREATE INDEX [IX_GuidanceForActionDispatcherExecution_ExecutionId] ON [Executions].[GuidanceForActionDispatcherExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_GuidanceForActionDispatcherExecution_InterruptionExecutionId] ON [Executions].[GuidanceForActionDispatcherExecution] ([InterruptionExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForActionDispatcherExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([ExecutionId]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([Id]);
GO
ALTER TABLE [dbo].[VariableSet] ADD
  [DataVersion] ROWVERSION NOT NULL,
  [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_VariableSet_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE [dbo].[VariableSet] DROP CONSTRAINT [DF_VariableSet_LastModified]
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'WorkerLeases');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] ALTER COLUMN [WorkerLeases] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[FeatureToggle] DROP CONSTRAINT [FK_FeatureToggle_Space]
GO
EXEC sp_rename N'[Executions].[ProcessExecutions].[HasCompleted]', N'IsCompleted', N'COLUMN';
GO
DROP TABLE [Executions].[ProcessStepExecution];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'StepCompleted');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [StepCompleted];
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[FailureOccurredAtStepLevel]', N'IsCompleted', N'COLUMN';
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ParallelMachineExecutionId] uniqueidentifier NULL;
GO
CREATE INDEX [IX_StepExecutionBase_ParallelMachineExecutionId] ON [Executions].[StepExecutionBase] ([ParallelMachineExecutionId]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId];
GO
DROP INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'HasFinalisedCompletedStep');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [HasFinalisedCompletedStep];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ProcessExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ProcessExecutionId];
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[CurrentlyExecutingStepsExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [OnTaskFailure] int NOT NULL,
    [ShortCircuitOctoParallelExecution] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_CurrentlyExecutingStepsExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[PlannedExecution<StepExecutionBase>] (
    [Id] uniqueidentifier NOT NULL,
    [WorkItemId] nvarchar(450) NULL,
    [Name] nvarchar(max) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_PlannedExecution<StepExecutionBase>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]),
    CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE TABLE [Executions].[StepsExecutionParallelSlot] (
    [Id] uniqueidentifier NOT NULL,
    [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL,
    [CurrentExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_StepsExecutionParallelSlot] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]),
    CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<StepExecutionBase>] ([Id])
);
GO
CREATE INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions] ([CurrentlyExecutingStepsExecutionId]);
GO
CREATE INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError] ([CurrentlyExecutingStepsExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecutionId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([CurrentlyExecutingStepsExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_WorkItemId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([WorkItemId]);
GO
CREATE INDEX [IX_StepsExecutionParallelSlot_CurrentExecutionId] ON [Executions].[StepsExecutionParallelSlot] ([CurrentExecutionId]);
GO
CREATE INDEX [IX_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecutionId] ON [Executions].[StepsExecutionParallelSlot] ([CurrentlyExecutingStepsExecutionId]);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);
GO
ALTER TABLE dbo.Lifecycle
ADD [Type] nvarchar(50) NOT NULL CONSTRAINT DF_Lifecycle_Type DEFAULT 'Progression'
ALTER TABLE dbo.Lifecycle DROP CONSTRAINT DF_Lifecycle_Type
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelMachineExecution]') AND [c].[name] = N'IsCancelled');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ParallelMachineExecution] DROP COLUMN [IsCancelled];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'IsCancelled');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP COLUMN [IsCancelled];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseActionExecutorExecution_ActionExecutorExecutionId];
GO
EXEC sp_rename N'[Executions].[BaseDispatcherExecution].[ActionExecutorExecutionId]', N'GuidanceForNewActionDispatcherExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[BaseDispatcherExecution].[IX_BaseDispatcherExecution_ActionExecutorExecutionId]', N'IX_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecutionId', N'INDEX';
GO
ALTER TABLE [Executions].[BaseActionExecutorExecution] ADD [ActionHandlerName] nvarchar(max) NULL;
GO
CREATE TABLE [Executions].[ActionRetryExecution] (
    [Id] uniqueidentifier NOT NULL,
    [MaximumRetries] int NOT NULL,
    [MinimumBackOffInSeconds] int NOT NULL,
    [ActionExecutorExecutionId] uniqueidentifier NULL,
    [RetryAttempts] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionRetryExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionRetryExecution_BaseActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[BaseActionExecutorExecution] ([Id])
);
GO
CREATE TABLE [Executions].[GuidanceForNewActionDispatcherExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_GuidanceForNewActionDispatcherExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionRetryExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id])
);
GO
SELECT GuidanceForNewActionDispatcherExecutionId, NEWID() as NewId INTO #temp_entries
FROM [Executions].[BaseDispatcherExecution]
WHERE GuidanceForNewActionDispatcherExecutionId IS NOT NULL

DECLARE @ActionRetryExecutionEntries TABLE (Id uniqueidentifier)
INSERT INTO [Executions].[ActionRetryExecution] (Id, MaximumRetries, MinimumBackOffInSeconds, ActionExecutorExecutionId, RetryAttempts, IsCompleted)
OUTPUT inserted.Id INTO @ActionRetryExecutionEntries
SELECT a.NewId, 3, 3, a.GuidanceForNewActionDispatcherExecutionId, 0, 1
FROM #temp_entries a

DECLARE @GuidanceForNewActionDispatcherExecutionEntries TABLE (Id uniqueidentifier, ExecutionId uniqueidentifier);
INSERT INTO [Executions].[GuidanceForNewActionDispatcherExecution] (Id, IsCompleted, ActionName, ActionIsRequiredToRun, ExecutionId, IsGuidanceEnabled, ServerTaskId, TaskLogCorrelationId, RelatedDocumentIds, InterruptionExecutionId, RetryCount)
OUTPUT inserted.Id, inserted.ExecutionId INTO @GuidanceForNewActionDispatcherExecutionEntries
SELECT NEWID(), 1, 'data-migration', 0, a.Id, 0, '', '', '', NULL, 0
FROM @ActionRetryExecutionEntries a

UPDATE [Executions].[BaseDispatcherExecution]
SET GuidanceForNewActionDispatcherExecutionId = ge.Id
FROM [Executions].[BaseDispatcherExecution] bde
JOIN #temp_entries te ON te.GuidanceForNewActionDispatcherExecutionId = bde.GuidanceForNewActionDispatcherExecutionId
JOIN @GuidanceForNewActionDispatcherExecutionEntries ge ON ge.ExecutionId = te.NewId

DROP TABLE #temp_entries;
GO
CREATE INDEX [IX_ActionRetryExecution_ActionExecutorExecutionId] ON [Executions].[ActionRetryExecution] ([ActionExecutorExecutionId]);
GO
CREATE INDEX [IX_GuidanceForNewActionDispatcherExecution_ExecutionId] ON [Executions].[GuidanceForNewActionDispatcherExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_GuidanceForNewActionDispatcherExecution_InterruptionExecutionId] ON [Executions].[GuidanceForNewActionDispatcherExecution] ([InterruptionExecutionId]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId] FOREIGN KEY ([GuidanceForNewActionDispatcherExecutionId]) REFERENCES [Executions].[GuidanceForNewActionDispatcherExecution] ([Id]);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'CancelledTime');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [CancelledTime];
GO
ALTER TABLE [Executions].[BaseWorkerReleasingExecution] ADD [WorkerLeasedDetails_WorkerPoolId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD [WorkerLeasedDetails_WorkerPoolId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ParallelRetentionExecutionId] uniqueidentifier NULL;

ALTER TABLE [Executions].[KnownExecutionError] ADD [ParallelRetentionExecutionId] uniqueidentifier NULL;

CREATE TABLE [Executions].[ParallelRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [OnTaskFailure] int NOT NULL,
    [ShortCircuitOctoParallelExecution] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_ParallelRetentionExecution] PRIMARY KEY ([Id])
);

CREATE TABLE [Executions].[RetentionPolicyExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_RetentionPolicyExecution] PRIMARY KEY ([Id])
);

CREATE TABLE [Executions].[GuidanceForMachineRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [ExecutionId] nvarchar(450) NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_GuidanceForMachineRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[RetentionPolicyExecution] ([Id])
);

CREATE TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForMachineRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForMachineRetentionExecution] ([Id])
);

CREATE TABLE [Executions].[MachineRetentionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [RetentionPolicySets] nvarchar(max) NOT NULL,
    [CurrentRetentionPolicySetIndex] int NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [RetentionPeriodQuantityToKeep] int NOT NULL,
    [RetentionPeriodUnit] int NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NULL,
    [ChildBlockCorrelationId] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_MachineRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([Id])
);

CREATE TABLE [Executions].[PlannedExecution<MachineRetentionExecution>] (
    [Id] uniqueidentifier NOT NULL,
    [WorkItemId] nvarchar(450) NULL,
    [Name] nvarchar(max) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ParallelRetentionExecutionId] uniqueidentifier NULL,
    CONSTRAINT [PK_PlannedExecution<MachineRetentionExecution>] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineRetentionExecution>_MachineRetentionExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineRetentionExecution] ([Id]),
    CONSTRAINT [FK_PlannedExecution<MachineRetentionExecution>_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id])
);

CREATE TABLE [Executions].[RetentionParallelSlot] (
    [Id] uniqueidentifier NOT NULL,
    [ParallelRetentionExecutionId] uniqueidentifier NULL,
    [CurrentExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_RetentionParallelSlot] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_RetentionParallelSlot_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id]),
    CONSTRAINT [FK_RetentionParallelSlot_PlannedExecution<MachineRetentionExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineRetentionExecution>] ([Id])
);

CREATE INDEX [IX_StepExecutionBase_ParallelRetentionExecutionId] ON [Executions].[StepExecutionBase] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_KnownExecutionError_ParallelRetentionExecutionId] ON [Executions].[KnownExecutionError] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_GuidanceForMachineRetentionExecution_ExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([ExecutionId]);

CREATE INDEX [IX_GuidanceForMachineRetentionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([InterruptionExecutionId]);

CREATE INDEX [IX_MachineRetentionExecution_TransientErrorDetectionExecutionId] ON [Executions].[MachineRetentionExecution] ([TransientErrorDetectionExecutionId]);

CREATE INDEX [IX_PlannedExecution<MachineRetentionExecution>_ParallelRetentionExecutionId] ON [Executions].[PlannedExecution<MachineRetentionExecution>] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_PlannedExecution<MachineRetentionExecution>_WorkItemId] ON [Executions].[PlannedExecution<MachineRetentionExecution>] ([WorkItemId]);

CREATE INDEX [IX_RetentionParallelSlot_CurrentExecutionId] ON [Executions].[RetentionParallelSlot] ([CurrentExecutionId]);

CREATE INDEX [IX_RetentionParallelSlot_ParallelRetentionExecutionId] ON [Executions].[RetentionParallelSlot] ([ParallelRetentionExecutionId]);

CREATE INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([ExecutionId]);

ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id]);

ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelRetentionExecution_ParallelRetentionExecutionId] FOREIGN KEY ([ParallelRetentionExecutionId]) REFERENCES [Executions].[ParallelRetentionExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [TargetManifest] nvarchar(max) NULL;
GO
DROP TABLE IF EXISTS [dbo].[ProcessTemplateUsageConstraint]
GO
ALTER TABLE [dbo].[ProcessTemplateShare] DROP COLUMN [Name]
GO
ALTER TABLE [dbo].[Project] ADD [CombineHealthAndSyncStatusInDashboardLiveStatus] bit NOT NULL CONSTRAINT DF_Project_CombineHealthAndSyncStatusInDashboardLiveStatus DEFAULT 0;
GO
CREATE TABLE [dbo].[GrpcClient]
(
    [ClientId] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [PK_GrpcClient_ClientId] PRIMARY KEY CLUSTERED,
    [AuthenticationTokenHashed] NVARCHAR(200) NOT NULL,
    [ClientType] NVARCHAR(50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
GO
ALTER TABLE [dbo].[GrpcClient]
ADD CONSTRAINT
    [UQ_GrpcClient_ClientId] UNIQUE ([ClientId])
GO
EXEC sp_rename '[dbo].[KubernetesMonitor].[InstallationId]', 'GrpcClientId','COLUMN'
GO
ALTER TABLE [dbo].[KubernetesMonitor]
ADD CONSTRAINT [FK_KubernetesMonitor_GrpcClientId] FOREIGN KEY ([GrpcClientId]) REFERENCES [dbo].[GrpcClient]([ClientId])
GO
ALTER TABLE [dbo].[KubernetesMonitor]
DROP CONSTRAINT [UQ_KubernetesMonitorAuthenticationTokenUnique],
                [UQ_KubernetesMonitorInstallationIdUniquePerSpace]
GO
ALTER TABLE [dbo].[KubernetesMonitor]
DROP COLUMN [AuthenticationTokenHashed]
GO
ALTER TABLE [dbo].[KubernetesMonitor]
ADD CONSTRAINT [UQ_KubernetesMonitorGrpcClientIdUniquePerSpace] UNIQUE ([GrpcClientId],[SpaceId])
GO
CREATE NONCLUSTERED INDEX [IX_DeploymentHistory_SpaceId_ProjectId_TaskState_CompletedTime]
                ON [dbo].[DeploymentHistory] ([SpaceId], [ProjectId], [TaskState], [CompletedTime])
GO
CREATE NONCLUSTERED INDEX [IXRunbookRunHistory_SpaceId_ProjectId_RunbookId_TaskState_CompletedTime]
                ON [dbo].[RunbookRunHistory] ([SpaceId], [ProjectId], [RunbookId], [TaskState], [CompletedTime])
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [DeploymentActivityId] nvarchar(max) NULL;
GO
CREATE TABLE [dbo].[ArgoCDGateway]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_ArgoCDGateway_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] NVARCHAR(50) NOT NULL,
    [Name] NVARCHAR(200) NOT NULL,
    [GrpcClientId] UNIQUEIDENTIFIER NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
    CONSTRAINT [FK_ArgoCDGateway_GrpcClientId] FOREIGN KEY ([GrpcClientId]) REFERENCES [GrpcClient]([ClientId])
)
GO
CREATE TABLE [dbo].[ArgoCDGatewayEnvironment]
(
    [ArgoCDGatewayId] NVARCHAR(50) NOT NULL,
    [DeploymentEnvironmentId] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_ArgoCDGatewayEnvironment] PRIMARY KEY ([ArgoCDGatewayId], [DeploymentEnvironmentId]),
    CONSTRAINT [FK_ArgoCDGatewayEnvironment_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ArgoCDGatewayEnvironment_DeploymentEnvironmentId] FOREIGN KEY ([DeploymentEnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment]([Id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[ArgoCDGatewayTenant]
(
    [ArgoCDGatewayId] NVARCHAR(50) NOT NULL,
    [TenantId] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_ArgoCDGatewayTenant] PRIMARY KEY ([ArgoCDGatewayId], [TenantId]),
    CONSTRAINT [FK_ArgoCDGatewayTenant_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ArgoCDGatewayTenant_TenantId] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant]([Id]) ON DELETE CASCADE
)
GO
CREATE NONCLUSTERED INDEX [IX_ArgoCDGateway_GrpcClientId] ON [dbo].[ArgoCDGateway]([GrpcClientId])
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment] ADD [MinimumVersion] NVARCHAR(200) NULL
GO
ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseActionExecutorExecution_ActionExecutorExecutionId];
GO
DROP TABLE [Executions].[BaseActionExecutorExecution];
GO
CREATE TABLE [Executions].[BaseCalamariCommandExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [CalamariExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseCalamariCommandExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id])
);
GO
CREATE TABLE [Executions].[BaseScriptOutputActionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseScriptOutputActionExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[ActionExecutorExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ActionHandlerName] nvarchar(max) NOT NULL,
    [CalamariCommandExecutionId] uniqueidentifier NULL,
    [ScriptOutputActionExecutionId] uniqueidentifier NULL,
    [ExecutionTimeout] time NULL,
    [ActionExecutorTargetName] nvarchar(max) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionExecutorExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId] FOREIGN KEY ([CalamariCommandExecutionId]) REFERENCES [Executions].[BaseCalamariCommandExecution] ([Id]),
    CONSTRAINT [FK_ActionExecutorExecution_BaseScriptOutputActionExecution_ScriptOutputActionExecutionId] FOREIGN KEY ([ScriptOutputActionExecutionId]) REFERENCES [Executions].[BaseScriptOutputActionExecution] ([Id])
);
GO
CREATE INDEX [IX_ActionExecutorExecution_CalamariCommandExecutionId] ON [Executions].[ActionExecutorExecution] ([CalamariCommandExecutionId]);
GO
CREATE INDEX [IX_ActionExecutorExecution_ScriptOutputActionExecutionId] ON [Executions].[ActionExecutorExecution] ([ScriptOutputActionExecutionId]);
GO
CREATE INDEX [IX_BaseCalamariCommandExecution_CalamariExecutionId] ON [Executions].[BaseCalamariCommandExecution] ([CalamariExecutionId]);
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]);
GO
DROP TABLE IF EXISTS [dbo].[ClientIdentifierCache]
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'DeploymentActivityId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [DeploymentActivityId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [ServerActionHandlerExecutionId] uniqueidentifier NULL;

    CREATE TABLE [Executions].[HealthCheckExecution] (
        [Id] uniqueidentifier NOT NULL,
        [Discriminator] nvarchar(34) NOT NULL,
        [HealthCheckId] nvarchar(max) NULL,
        [IsCompleted] bit NOT NULL,
        CONSTRAINT [PK_HealthCheckExecution] PRIMARY KEY ([Id])
    );

    CREATE TABLE [Executions].[UpdateMachinesInDeploymentExecution] (
        [Id] uniqueidentifier NOT NULL,
        [Discriminator] nvarchar(55) NOT NULL,
        [IsCompleted] bit NOT NULL,
        CONSTRAINT [PK_UpdateMachinesInDeploymentExecution] PRIMARY KEY ([Id])
    );

    CREATE TABLE [Executions].[ServerActionHandlerExecution] (
        [Id] uniqueidentifier NOT NULL,
        [Discriminator] nvarchar(34) NOT NULL,
        [HealthCheckExecutionId] uniqueidentifier NULL,
        [UpdateMachinesInDeploymentExecutionId] uniqueidentifier NULL,
        [IsCompleted] bit NOT NULL,
        CONSTRAINT [PK_ServerActionHandlerExecution] PRIMARY KEY ([Id]),
        CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId] FOREIGN KEY ([HealthCheckExecutionId]) REFERENCES [Executions].[HealthCheckExecution] ([Id]) ON DELETE CASCADE,
        CONSTRAINT [FK_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecution_UpdateMachinesInDeploymentExecutionId] FOREIGN KEY ([UpdateMachinesInDeploymentExecutionId]) REFERENCES [Executions].[UpdateMachinesInDeploymentExecution] ([Id]) ON DELETE CASCADE
    );

    CREATE INDEX [IX_BaseDispatcherExecution_ServerActionHandlerExecutionId] ON [Executions].[BaseDispatcherExecution] ([ServerActionHandlerExecutionId]);

    CREATE INDEX [IX_ServerActionHandlerExecution_HealthCheckExecutionId] ON [Executions].[ServerActionHandlerExecution] ([HealthCheckExecutionId]);

    CREATE INDEX [IX_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecutionId] ON [Executions].[ServerActionHandlerExecution] ([UpdateMachinesInDeploymentExecutionId]);

    ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId] FOREIGN KEY ([ServerActionHandlerExecutionId]) REFERENCES [Executions].[ServerActionHandlerExecution] ([Id]);
GO
ALTER TABLE [dbo].[CertificateUsagesReadModel] ADD
    [DataVersion] ROWVERSION NOT NULL,
    [LastModified] datetimeoffset(7) NOT NULL CONSTRAINT DF_CertificateUsagesReadModel_LastModified DEFAULT '0001-01-01'
GO
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [FK_AcquisitionTaskPlanExecution_CalamariExecution_CalamariExecutionForRegisteringPackageId];
GO
DROP INDEX [IX_AcquisitionTaskPlanExecution_CalamariExecutionForRegisteringPackageId] ON [Executions].[AcquisitionTaskPlanExecution];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PackageWorkerLeasingExecution');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [PackageWorkerLeasingExecution];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'CalamariExecutionForRegisteringPackageId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [CalamariExecutionForRegisteringPackageId];
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'FailureOccurred');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [FailureOccurred];
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'IsDownloadingOnAgent');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [IsDownloadingOnAgent];
GO
DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'OutputVariableProgressTracked');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [OutputVariableProgressTracked];
GO
DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'PackageHasBeenRegisteredSuccessfully');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [PackageHasBeenRegisteredSuccessfully];
GO
DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'StagedPackage');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [StagedPackage];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[WriteEventArgs]') AND [c].[name] = N'Category');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[WriteEventArgs] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[WriteEventArgs] ALTER COLUMN [Category] nvarchar(max) NOT NULL;
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'CurrentPhase');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [CurrentPhase] nvarchar(max) NULL;
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'OutputState_State');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [OutputState_State] nvarchar(max) NOT NULL;
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'Output');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [Output] nvarchar(max) NULL;
GO
DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'ErrorState_State');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [ErrorState_State] nvarchar(max) NOT NULL;
GO
DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'Error');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [Error] nvarchar(max) NULL;
GO
DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'DebugState_State');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [DebugState_State] nvarchar(max) NOT NULL;
GO
DECLARE @var7 sysname;
SELECT @var7 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'Debug');
IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var7 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [Debug] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [CalamariExecutionPhase] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_CalamariExecutionPhase DEFAULT N'';
GO
DECLARE @var8 sysname;
SELECT @var8 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelRetentionExecution]') AND [c].[name] = N'OnTaskFailure');
IF @var8 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelRetentionExecution] DROP CONSTRAINT [' + @var8 + '];');
ALTER TABLE [Executions].[ParallelRetentionExecution] ALTER COLUMN [OnTaskFailure] nvarchar(max) NOT NULL;
GO
DECLARE @var9 sysname;
SELECT @var9 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelMachineExecution]') AND [c].[name] = N'OnTaskFailure');
IF @var9 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [' + @var9 + '];');
ALTER TABLE [Executions].[ParallelMachineExecution] ALTER COLUMN [OnTaskFailure] nvarchar(max) NOT NULL;
GO
DECLARE @var10 sysname;
SELECT @var10 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineRetentionExecution]') AND [c].[name] = N'RetentionPeriodUnit');
IF @var10 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [' + @var10 + '];');
ALTER TABLE [Executions].[MachineRetentionExecution] ALTER COLUMN [RetentionPeriodUnit] nvarchar(max) NOT NULL;
GO
DECLARE @var11 sysname;
SELECT @var11 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'OnTaskFailure');
IF @var11 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var11 + '];');
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ALTER COLUMN [OnTaskFailure] nvarchar(max) NOT NULL;
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[AtMostOnceExecutionsEndpoint]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[AtMostOnceExecutionsEndpoint]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[AtMostOnceExecutionsEndpoint] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_AtMostOnceExecutionsEndpoint_Row_Version] ON [NSB].[AtMostOnceExecutionsEndpoint]
    (
    	[RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_AtMostOnceExecutionsEndpoint_Expires] ON [NSB].[AtMostOnceExecutionsEndpoint]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[AtMostOnceExecutionsEndpoint.Delayed]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint.Delayed]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[AtMostOnceExecutionsEndpoint.Delayed]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint.Delayed]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[AtMostOnceExecutionsEndpoint.Delayed] (
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        Due datetime NOT NULL,
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_AtMostOnceExecutionsEndpointDelayed_Due] ON [NSB].[AtMostOnceExecutionsEndpoint.Delayed]
    (
        [Due]
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint.Delayed]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint.Delayed]_lock'
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelRetentionExecution_ParallelRetentionExecutionId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelRetentionExecution_ParallelRetentionExecutionId];
GO
DROP TABLE [Executions].[RetentionParallelSlot];
GO
DROP TABLE [Executions].[PlannedExecution<MachineRetentionExecution>];
GO
DROP TABLE [Executions].[ParallelRetentionExecution];
GO
DROP INDEX [IX_StepExecutionBase_ParallelRetentionExecutionId] ON [Executions].[StepExecutionBase];
GO
DROP INDEX [IX_KnownExecutionError_ParallelRetentionExecutionId] ON [Executions].[KnownExecutionError];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ParallelRetentionExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ParallelRetentionExecutionId];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ParallelRetentionExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [ParallelRetentionExecutionId];
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [OctoParallel] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD [ApplyRetentionStepExecutionId] nvarchar(450) NULL;
GO
CREATE INDEX [IX_MachineRetentionExecution_ApplyRetentionStepExecutionId] ON [Executions].[MachineRetentionExecution] ([ApplyRetentionStepExecutionId]);
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId] FOREIGN KEY ([ApplyRetentionStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD [ActionExecutorExecutionSpecification] nvarchar(max) NOT NULL CONSTRAINT DF_ActionRetryExecution_ActionExecutorExecutionSpecification DEFAULT N'';
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD [DelayExecutionId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[BaseDelayExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseDelayExecution] PRIMARY KEY ([Id])
);
GO
CREATE INDEX [IX_ActionRetryExecution_DelayExecutionId] ON [Executions].[ActionRetryExecution] ([DelayExecutionId]);
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId] FOREIGN KEY ([DelayExecutionId]) REFERENCES [Executions].[BaseDelayExecution] ([Id]);
GO
ALTER TABLE Channel ADD EphemeralEnvironmentNameTemplate nvarchar(1000) NULL;
GO
alter table [dbo].[DetectedServerTaskAnomaly] add [Created] datetimeoffset(7) null
GO
alter table [dbo].[DetectedServerTaskAnomaly] alter column [Created] datetimeoffset(7) not null
GO
ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ADD [ManifestId] uniqueidentifier NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ADD [JsonPatchId] uniqueidentifier NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ADD [ManifestId] uniqueidentifier NULL;
GO
CREATE TABLE [Observability].[KubernetesJsonPatches] (
[Id] uniqueidentifier NOT NULL,
[JsonPatch] varbinary(max) NOT NULL,
[DataVersion] rowversion NOT NULL,
CONSTRAINT [PK_KubernetesJsonPatches] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Observability].[KubernetesManifests] (
[Id] uniqueidentifier NOT NULL,
[Manifest] varbinary(max) NOT NULL,
[DataVersion] rowversion NOT NULL,
CONSTRAINT [PK_KubernetesManifests] PRIMARY KEY ([Id])
);
GO
create table NSB.[ExecutionsEndpoint_ProcessExecutionSaga](
            Id uniqueidentifier not null,
            Metadata nvarchar(max) not null,
            Data nvarchar(max) not null,
            PersistenceVersion varchar(23) not null,
            SagaTypeVersion varchar(23) not null,
            Concurrency int not null,
            Correlation_ProcessExecutionId nvarchar(50),
            CONSTRAINT [PK_Id] PRIMARY KEY ([Id])
        )
GO
create unique index IX_NSB_ExecutionsEndpoint_ProcessExecutionSaga_Correlation_ProcessExecutionId
on NSB.[ExecutionsEndpoint_ProcessExecutionSaga] (Correlation_ProcessExecutionId)
include ([Id]
,[Metadata]
,[Data]
,[PersistenceVersion]
,[SagaTypeVersion]
,[Concurrency]);
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [StartScriptAttemptCompleted] bit NOT NULL CONSTRAINT DF_ScriptExecution_StartScriptAttemptCompleted DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [dbo].[ArgoCDGateway]
ADD CONSTRAINT [UQ_ArgoCDGateway_NamePerSpace] UNIQUE ([SpaceId], [Name])
GO
CREATE TABLE [dbo].[ServerTaskProcessExecution] (
                    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ServerTaskProcessExecution_Id] PRIMARY KEY CLUSTERED,
                    [SpaceId] [nvarchar](50) NOT NULL,
                    [ServerTaskId] [nvarchar](50) NOT NULL,
                    [ProcessExecutionId] [nvarchar](50) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    [DataVersion] [timestamp] NOT NULL
                )
GO
CREATE unique index IX_ServerTaskProcessExecution_ServerTaskId on  [dbo].[ServerTaskProcessExecution] (ServerTaskId)
GO
CREATE unique index IX_ServerTaskProcessExecution_ProcessExecutionId on  [dbo].[ServerTaskProcessExecution] (ProcessExecutionId)
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LowDbUsageExecutionsEndpoint]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LowDbUsageExecutionsEndpoint]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[LowDbUsageExecutionsEndpoint] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_LowDbUsageExecutionsEndpoint_Row_Version] ON [NSB].[LowDbUsageExecutionsEndpoint]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_LowDbUsageExecutionsEndpoint_Expires] ON [NSB].[LowDbUsageExecutionsEndpoint]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LowDbUsageExecutionsEndpoint.Delayed]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint.Delayed]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LowDbUsageExecutionsEndpoint.Delayed]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint.Delayed]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[LowDbUsageExecutionsEndpoint.Delayed] (
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        Due datetime NOT NULL,
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_LowDbUsageExecutionsEndpointDelayed_Due] ON [NSB].[LowDbUsageExecutionsEndpoint.Delayed]
    (
        [Due]
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint.Delayed]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint.Delayed]_lock'
GO
CREATE TABLE [dbo].[FieldSet] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SpaceId] [nvarchar](50) NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [Description] [nvarchar](2000) NULL,
                    [Scopes] [nvarchar](200) NULL,
                    [Type] [nvarchar](50) NULL,
                    [SortOrder] [int] NOT NULL,
                    [TagSetId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_FieldSet] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE TABLE [dbo].[FieldSetValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [FieldSetId] [nvarchar](50) NOT NULL,
                    [Value] [nvarchar](200) NOT NULL,
                    [SortOrder] [int] NOT NULL,
                    [Color] [nvarchar](20) NULL,
                    [Description] [nvarchar](2000) NULL,
                    [CanonicalName] [nvarchar](410) NOT NULL,
                    CONSTRAINT [PK_FieldSetValue] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_FieldSetValue_FieldSet] FOREIGN KEY ([FieldSetId])
                        REFERENCES [dbo].[FieldSet] ([Id])
                )

                CREATE TABLE [dbo].[TenantFieldSetValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [FieldSetId] [nvarchar](50) NOT NULL,
                    [FieldSetValueId] [nvarchar](50) NULL,
                    [Value] [nvarchar](200) NULL,
                    [TenantId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_TenantFieldSetValue] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_TenantFieldSetValue_FieldSet] FOREIGN KEY ([FieldSetId])
                        REFERENCES [dbo].[FieldSet] ([Id]),
                    CONSTRAINT [FK_TenantFieldSetValue_FieldSetValue] FOREIGN KEY ([FieldSetValueId])
                        REFERENCES [dbo].[FieldSetValue] ([Id]),
                    CONSTRAINT [FK_TenantFieldSetValue_Tenant] FOREIGN KEY ([TenantId])
                        REFERENCES [dbo].[Tenant] ([Id])
                )
GO
CREATE INDEX [IX_FieldSet_SpaceId] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC
                )

                CREATE INDEX [IX_FieldSet_SpaceId_Scope_Type] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_FieldSet_SpaceId_Scope] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC
                )

                CREATE INDEX [IX_FieldSet_SpaceId_Type] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_FieldSetValue_FieldSetId] ON [dbo].[FieldSetValue]
                (
                    [FieldSetId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_FieldSetId] ON [dbo].[TenantFieldSetValue]
                (
                    [FieldSetId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_FieldSetValueId] ON [dbo].[TenantFieldSetValue]
                (
                    [FieldSetValueId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_TenantId] ON [dbo].[TenantFieldSetValue]
                (
                    [TenantId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_TenantId_FieldSetId] ON [dbo].[TenantFieldSetValue]
                (
                    [TenantId] ASC,
                    [FieldSetId] ASC
                )
GO
ALTER TABLE [dbo].[TenantFieldSetValue] DROP CONSTRAINT [FK_TenantFieldSetValue_FieldSet]
                ALTER TABLE [dbo].[TenantFieldSetValue] DROP CONSTRAINT [FK_TenantFieldSetValue_FieldSetValue]
                ALTER TABLE [dbo].[TenantFieldSetValue] DROP CONSTRAINT [FK_TenantFieldSetValue_Tenant]
	            ALTER TABLE [dbo].[FieldSetValue] DROP CONSTRAINT [PK_FieldSetValue]
	            ALTER TABLE [dbo].[FieldSetValue] DROP CONSTRAINT [FK_FieldSetValue_FieldSet]
	            ALTER TABLE [dbo].[FieldSet] DROP CONSTRAINT [PK_FieldSet]

                DROP INDEX [IX_FieldSet_SpaceId] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSet_SpaceId_Scope_Type] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSet_SpaceId_Scope] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSet_SpaceId_Type] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSetValue_FieldSetId] ON [dbo].[FieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_FieldSetId] ON [dbo].[TenantFieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_FieldSetValueId] ON [dbo].[TenantFieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_TenantId] ON [dbo].[TenantFieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_TenantId_FieldSetId] ON [dbo].[TenantFieldSetValue]
                DROP TABLE [dbo].[FieldSet]
                DROP TABLE [dbo].[FieldSetValue]
                DROP TABLE [dbo].[TenantFieldSetValue]
GO
CREATE TABLE [dbo].[CustomField] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SpaceId] [nvarchar](50) NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [Description] [nvarchar](max) NULL,
                    [Scopes] [nvarchar](200) NOT NULL,
                    [Type] [nvarchar](50) NULL,
                    [SortOrder] [int] NOT NULL,
                    [TagSetId] [nvarchar](50) NULL,
                    CONSTRAINT [PK_CustomField] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [UQ_CustomFieldNamePerSpace] UNIQUE NONCLUSTERED
                    (
	                    [Name] ASC,
	                    [SpaceId] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE TABLE [dbo].[CustomFieldValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [CustomFieldId] [nvarchar](50) NOT NULL,
                    [Value] [nvarchar](200) NOT NULL,
                    [SortOrder] [int] NOT NULL,
                    [Color] [nvarchar](20) NULL,
                    [Description] [nvarchar](max) NULL,
                    [CanonicalName] [nvarchar](410) NOT NULL,
                    [TagCanonicalId] [nvarchar](110) NULL,
                    CONSTRAINT [PK_CustomFieldValue] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_CustomFieldValue_CustomField] FOREIGN KEY ([CustomFieldId])
                        REFERENCES [dbo].[CustomField] ([Id])
                )

                CREATE TABLE [dbo].[TenantCustomFieldValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [CustomFieldId] [nvarchar](50) NOT NULL,
                    [CustomFieldValueId] [nvarchar](50) NULL,
                    [Value] [nvarchar](200) NULL,
                    [TenantId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_TenantCustomFieldValue] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_TenantCustomFieldValue_CustomField] FOREIGN KEY ([CustomFieldId])
                        REFERENCES [dbo].[CustomField] ([Id]),
                    CONSTRAINT [FK_TenantCustomFieldValue_CustomFieldValue] FOREIGN KEY ([CustomFieldValueId])
                        REFERENCES [dbo].[CustomFieldValue] ([Id]),
                    CONSTRAINT [FK_TenantCustomFieldValue_Tenant] FOREIGN KEY ([TenantId])
                        REFERENCES [dbo].[Tenant] ([Id])
                )
GO
CREATE INDEX [IX_CustomField_SpaceId] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC
                )

                CREATE INDEX [IX_CustomField_SpaceId_Scope_Type] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_CustomField_SpaceId_Scope] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC
                )

                CREATE INDEX [IX_CustomField_SpaceId_Type] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_CustomFieldValue_CustomFieldId] ON [dbo].[CustomFieldValue]
                (
                    [CustomFieldId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_CustomFieldId] ON [dbo].[TenantCustomFieldValue]
                (
                    [CustomFieldId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_CustomFieldValueId] ON [dbo].[TenantCustomFieldValue]
                (
                    [CustomFieldValueId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_TenantId] ON [dbo].[TenantCustomFieldValue]
                (
                    [TenantId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_TenantId_CustomFieldId] ON [dbo].[TenantCustomFieldValue]
                (
                    [TenantId] ASC,
                    [CustomFieldId] ASC
                )
GO
CREATE TABLE [dbo].[EnvironmentCustomFieldValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [CustomFieldId] [nvarchar](50) NOT NULL,
                    [CustomFieldValueId] [nvarchar](50) NULL,
                    [Value] [nvarchar](200) NULL,
                    [EnvironmentId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_EnvironmentCustomFieldValue] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_EnvironmentCustomFieldValue_CustomField] FOREIGN KEY ([CustomFieldId])
                        REFERENCES [dbo].[CustomField] ([Id]),
                    CONSTRAINT [FK_EnvironmentCustomFieldValue_CustomFieldValue] FOREIGN KEY ([CustomFieldValueId])
                        REFERENCES [dbo].[CustomFieldValue] ([Id]),
                    CONSTRAINT [FK_EnvironmentCustomFieldValue_DeploymentEnvironment] FOREIGN KEY ([EnvironmentId])
                        REFERENCES [dbo].[DeploymentEnvironment] ([Id])
                )
GO
CREATE INDEX [IX_EnvironmentCustomFieldValue_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [CustomFieldId] ASC
                )

                CREATE INDEX [IX_EnvironmentCustomFieldValue_CustomFieldValueId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [CustomFieldValueId] ASC
                )

                CREATE INDEX [IX_EnvironmentCustomFieldValue_EnvironmentId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [EnvironmentId] ASC
                )

                CREATE INDEX [IX_EnvironmentCustomFieldValue_EnvironmentId_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [EnvironmentId] ASC,
                    [CustomFieldId] ASC
                )
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PlannedStep');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [PlannedStep];
ALTER TABLE [Executions].[StepExecutionBase] ADD [PlannedStep] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[StepExecutionBase] ADD  CONSTRAINT [DF_StepExecutionBase_PlannedStep]  DEFAULT (0x) FOR [PlannedStep];

DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'OctoParallel');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [OctoParallel];
ALTER TABLE [Executions].[StepExecutionBase] ADD [OctoParallel] varbinary(max) NULL;


DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'DependenciesRequiredByActionBeforeLeasing');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [DependenciesRequiredByActionBeforeLeasing];
ALTER TABLE [Executions].[StepExecutionBase] ADD [DependenciesRequiredByActionBeforeLeasing] varbinary(max) NULL;


DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'Worker');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [Worker];
ALTER TABLE [Executions].[ScriptExecution] ADD [Worker] varbinary(max) NULL;



DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ScriptOutputActions');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [ScriptOutputActions];
ALTER TABLE [Executions].[ScriptExecution] ADD [ScriptOutputActions] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ScriptExecution] ADD  CONSTRAINT [DF_ScriptExecution_ScriptOutputActions]  DEFAULT (0x) FOR [ScriptOutputActions];


DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'OutputVariables');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [OutputVariables];
ALTER TABLE [Executions].[ScriptExecution] ADD [OutputVariables] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ScriptExecution] ADD  CONSTRAINT [DF_ScriptExecution_OutputVariables]  DEFAULT (0x) FOR [OutputVariables];


DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'CollectedArtifacts');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [CollectedArtifacts];
ALTER TABLE [Executions].[ScriptExecution] ADD [CollectedArtifacts] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ScriptExecution] ADD  CONSTRAINT [DF_ScriptExecution_CollectedArtifacts]  DEFAULT (0x) FOR [CollectedArtifacts];


DECLARE @var7 sysname;
SELECT @var7 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'WorkerPools');
IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var7 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [WorkerPools];
ALTER TABLE [Executions].[ProcessExecutions] ADD [WorkerPools] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ProcessExecutions] ADD  CONSTRAINT [DF_ProcessExecutions_WorkerPools]  DEFAULT (0x) FOR [WorkerPools];

DECLARE @var8 sysname;
SELECT @var8 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'WorkerLeases');
IF @var8 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var8 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [WorkerLeases];
ALTER TABLE [Executions].[ProcessExecutions] ADD [WorkerLeases] varbinary(max) NULL;


DECLARE @var9 sysname;
SELECT @var9 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'Tags');
IF @var9 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var9 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [Tags];
ALTER TABLE [Executions].[ProcessExecutions] ADD [Tags] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ProcessExecutions] ADD  CONSTRAINT [DF_ProcessExecutions_Tags]  DEFAULT (0x) FOR [Tags];


DECLARE @var10 sysname;
SELECT @var10 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'Plan');
IF @var10 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var10 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [Plan];
ALTER TABLE [Executions].[ProcessExecutions] ADD [Plan] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ProcessExecutions] ADD  CONSTRAINT [DF_ProcessExecutions_Plan]  DEFAULT (0x) FOR [Plan];


DECLARE @var11 sysname;
SELECT @var11 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineRetentionExecution]') AND [c].[name] = N'RetentionPolicySets');
IF @var11 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [' + @var11 + '];');
ALTER TABLE [Executions].[MachineRetentionExecution] DROP COLUMN [RetentionPolicySets];
ALTER TABLE [Executions].[MachineRetentionExecution] ADD [RetentionPolicySets] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[MachineRetentionExecution] ADD  CONSTRAINT [DF_MachineRetentionExecution_RetentionPolicySets]  DEFAULT (0x) FOR [RetentionPolicySets];


DECLARE @var12 sysname;
SELECT @var12 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'Worker');
IF @var12 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var12 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [Worker];
ALTER TABLE [Executions].[CalamariExecution] ADD [Worker] varbinary(max) NULL;


DECLARE @var13 sysname;
SELECT @var13 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'CalamariExecutionParameters');
IF @var13 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var13 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [CalamariExecutionParameters];
ALTER TABLE [Executions].[CalamariExecution] ADD [CalamariExecutionParameters] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[CalamariExecution] ADD  CONSTRAINT [DF_CalamariExecution_CalamariExecutionParameters]  DEFAULT (0x) FOR [CalamariExecutionParameters];


DECLARE @var14 sysname;
SELECT @var14 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseWorkerLeasingExecution]') AND [c].[name] = N'Worker');
IF @var14 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseWorkerLeasingExecution] DROP CONSTRAINT [' + @var14 + '];');
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] DROP COLUMN [Worker];
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD [Worker] varbinary(max) NULL;


DECLARE @var15 sysname;
SELECT @var15 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseDispatcherExecution]') AND [c].[name] = N'TargetManifest');
IF @var15 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [' + @var15 + '];');
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP COLUMN [TargetManifest];
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [TargetManifest] varbinary(max) NULL;


DECLARE @var16 sysname;
SELECT @var16 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionRetryExecution]') AND [c].[name] = N'ActionExecutorExecutionSpecification');
IF @var16 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [' + @var16 + '];');
ALTER TABLE [Executions].[ActionRetryExecution] DROP COLUMN [ActionExecutorExecutionSpecification];
ALTER TABLE [Executions].[ActionRetryExecution] ADD [ActionExecutorExecutionSpecification] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ActionRetryExecution] ADD  CONSTRAINT [DF_ActionRetryExecution_ActionExecutorExecutionSpecification]  DEFAULT (0x) FOR [ActionExecutorExecutionSpecification];


DECLARE @var17 sysname;
SELECT @var17 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecution]') AND [c].[name] = N'DeploymentTargetOnBehalfOf');
IF @var17 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [' + @var17 + '];');
ALTER TABLE [Executions].[ActionExecution] DROP COLUMN [DeploymentTargetOnBehalfOf];
ALTER TABLE [Executions].[ActionExecution] ADD [DeploymentTargetOnBehalfOf] varbinary(max) NULL;


DECLARE @var18 sysname;
SELECT @var18 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'AcquisitionTaskPlan');
IF @var18 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var18 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [AcquisitionTaskPlan];
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD [AcquisitionTaskPlan] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD  CONSTRAINT [DF_AcquisitionTaskPlanExecution_AcquisitionTaskPlan]  DEFAULT (0x) FOR [AcquisitionTaskPlan];
GO
CREATE TABLE [dbo].[ArgoCDApplication]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_ArgoCDApplication_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] NVARCHAR(50) NOT NULL,
    [Name] NVARCHAR(200) NOT NULL,
    [ArgoCDGatewayId] NVARCHAR(50) NOT NULL,
    [ProjectName] NVARCHAR(200) NOT NULL,
    [Annotations] NVARCHAR(MAX) NULL,
    [SyncStatusCode] NVARCHAR(50) NOT NULL,
    [HealthStatusCode] NVARCHAR(50) NOT NULL,
    [LastSyncTimestamp] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [FK_ArgoCDApplication_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[ArgoCDApplicationSource]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_ArgoCDApplicationSource_Id] PRIMARY KEY CLUSTERED,
    [ProjectId] NVARCHAR(50) NULL,
    [EnvironmentId] NVARCHAR(50) NULL,
    [TenantId] NVARCHAR(50) NULL,
    [Name] NVARCHAR(200) NOT NULL,
    [ArgoCDApplicationId] NVARCHAR(50) NOT NULL,
    [RepositoryUrl] NVARCHAR(200) NOT NULL,
    [Path] NVARCHAR(200) NOT NULL,
    [TargetRevision] NVARCHAR(200) NOT NULL,
    [Ref] NVARCHAR(200) NOT NULL,
    CONSTRAINT [FK_ArgoCDApplicationSource_ArgoCDApplicationId] FOREIGN KEY ([ArgoCDApplicationId]) REFERENCES [dbo].[ArgoCDApplication]([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ArgoCDApplicationSource_ProjectId] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project]([Id]) ON DELETE SET NULL,
    CONSTRAINT [FK_ArgoCDApplicationSource_EnvironmentId] FOREIGN KEY ([EnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment]([Id]) ON DELETE SET NULL,
    CONSTRAINT [FK_ArgoCDApplicationSource_TenantId] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant]([Id]) ON DELETE SET NULL,
)
GO
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId];
GO
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId];
GO
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId];
GO
ALTER TABLE [Executions].[ActionExecutorExecution] DROP CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId];
GO
ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId];
GO
ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId];
GO
ALTER TABLE [Executions].[BaseCalamariCommandExecution] DROP CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId];
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id];
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId];
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId];
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId];
GO
ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId];
GO
ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId];
GO
ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId];
GO
ALTER TABLE [Executions].[ServiceMessage] DROP CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId];
GO
ALTER TABLE [Executions].[ServiceMessageProperty] DROP CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId];
GO
ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId];
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId];
GO
DROP INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions];
GO
DROP INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError];
GO
DROP INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError];
GO
DECLARE @var0 sysname;
            SELECT @var0 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
            IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
            ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
GO
DECLARE @var1 sysname;
            SELECT @var1 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
            IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var1 + '];');
            ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
GO
DECLARE @var2 sysname;
            SELECT @var2 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ParallelMachineExecutionId');
            IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var2 + '];');
            ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_UpdateMachinesInDeploymentExecution_ProcessExecutionId DEFAULT N'';
GO
DROP INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution];
GO
DECLARE @var3 sysname;
            SELECT @var3 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[TransientErrorDetectionForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');
            IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [' + @var3 + '];');
            UPDATE [Executions].[TransientErrorDetectionForMachineRetentionExecution] SET [ExecutionId] = '00000000-0000-0000-0000-000000000000' WHERE [ExecutionId] IS NULL;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ALTER COLUMN [ExecutionId] uniqueidentifier NOT NULL;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD CONSTRAINT DF_TransientErrorDetectionForMachineRetentionExecution_ExecutionId DEFAULT '00000000-0000-0000-0000-000000000000' FOR [ExecutionId];
GO
CREATE INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([ExecutionId]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ProcessExecutionId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [StepExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_StepExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD [ErrorId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[ParallelMachineExecution] ADD [ProcessExecutionId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[MachineExecution] ADD [StepExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_MachineExecution_StepExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[HealthCheckExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_HealthCheckExecution_ProcessExecutionId DEFAULT N'';
GO
DROP INDEX [IX_GuidanceForMachineRetentionExecution_ExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution];
GO
DECLARE @var4 sysname;
            SELECT @var4 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[GuidanceForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');
            IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [' + @var4 + '];');
            UPDATE [Executions].[GuidanceForMachineRetentionExecution] SET [ExecutionId] = N'' WHERE [ExecutionId] IS NULL;
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ALTER COLUMN [ExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT DF_GuidanceForMachineRetentionExecution_ExecutionId DEFAULT N'' FOR [ExecutionId];
GO
CREATE INDEX [IX_GuidanceForMachineRetentionExecution_ExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([ExecutionId]);
GO
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_CurrentlyExecutingStepsExecution_ProcessExecutionId DEFAULT N'';
GO
DECLARE @var5 sysname;
            SELECT @var5 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ProcessExecutionId');
            IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var5 + '];');
            ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseWorkerReleasingExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseWorkerReleasingExecution_ProcessExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseWorkerLeasingExecution_ProcessExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[BaseScriptOutputActionExecution] ADD [StepExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseScriptOutputActionExecution_StepExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[BaseInterruptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseInterruptionExecution_ProcessExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_BaseDispatcherExecution_ProcessExecutionId DEFAULT N'';
GO
ALTER TABLE [Executions].[BaseDelayExecution] ADD [StepExecutionId] nvarchar(450) NULL;
GO
CREATE INDEX [IX_UpdateMachinesInDeploymentExecution_ProcessExecutionId] ON [Executions].[UpdateMachinesInDeploymentExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_RetentionPolicyExecution_StepExecutionId] ON [Executions].[RetentionPolicyExecution] ([StepExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_ErrorId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([ErrorId]);
GO
CREATE INDEX [IX_ParallelMachineExecution_ProcessExecutionId] ON [Executions].[ParallelMachineExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution] ([StepExecutionId]);
GO
CREATE INDEX [IX_HealthCheckExecution_ProcessExecutionId] ON [Executions].[HealthCheckExecution] ([ProcessExecutionId]);
GO
CREATE UNIQUE INDEX [IX_CurrentlyExecutingStepsExecution_ProcessExecutionId] ON [Executions].[CurrentlyExecutingStepsExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_CalamariExecution_ProcessExecutionId] ON [Executions].[CalamariExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseWorkerReleasingExecution_ProcessExecutionId] ON [Executions].[BaseWorkerReleasingExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseWorkerLeasingExecution_ProcessExecutionId] ON [Executions].[BaseWorkerLeasingExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseScriptOutputActionExecution_StepExecutionId] ON [Executions].[BaseScriptOutputActionExecution] ([StepExecutionId]);
GO
CREATE INDEX [IX_BaseInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseInterruptionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseDispatcherExecution_ProcessExecutionId] ON [Executions].[BaseDispatcherExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseDelayExecution_StepExecutionId] ON [Executions].[BaseDelayExecution] ([StepExecutionId]);
GO
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[ActionExecutorExecution] ADD CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId] FOREIGN KEY ([CalamariCommandExecutionId]) REFERENCES [Executions].[BaseCalamariCommandExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId] FOREIGN KEY ([DelayExecutionId]) REFERENCES [Executions].[BaseDelayExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[BaseCalamariCommandExecution] ADD CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[BaseDelayExecution] ADD CONSTRAINT [FK_BaseDelayExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId] FOREIGN KEY ([WorkerLeasingExecutionId]) REFERENCES [Executions].[BaseWorkerLeasingExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId] FOREIGN KEY ([WorkerReleasingExecutionId]) REFERENCES [Executions].[BaseWorkerReleasingExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId] FOREIGN KEY ([GuidanceForNewActionDispatcherExecutionId]) REFERENCES [Executions].[GuidanceForNewActionDispatcherExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId] FOREIGN KEY ([ErrorDetectedId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId] FOREIGN KEY ([ServerActionHandlerExecutionId]) REFERENCES [Executions].[ServerActionHandlerExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[BaseInterruptionExecution] ADD CONSTRAINT [FK_BaseInterruptionExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[BaseScriptOutputActionExecution] ADD CONSTRAINT [FK_BaseScriptOutputActionExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD CONSTRAINT [FK_BaseWorkerLeasingExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[BaseWorkerReleasingExecution] ADD CONSTRAINT [FK_BaseWorkerReleasingExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ADD CONSTRAINT [FK_CurrentlyExecutingStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[RetentionPolicyExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionRetryExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[HealthCheckExecution] ADD CONSTRAINT [FK_HealthCheckExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId] FOREIGN KEY ([InnerErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[MachineExecution] ADD CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineExecution>] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId] FOREIGN KEY ([ApplyRetentionStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[ParallelMachineExecution] ADD CONSTRAINT [FK_ParallelMachineExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD CONSTRAINT [FK_RetentionPolicyExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId] FOREIGN KEY ([HealthCheckExecutionId]) REFERENCES [Executions].[HealthCheckExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[ServiceMessage] ADD CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [Executions].[ScriptExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[ServiceMessageProperty] ADD CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [Executions].[ServiceMessage] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<StepExecutionBase>] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionDispatcherExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForMachineRetentionExecution] ([Id]) ON DELETE CASCADE;
GO
ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] ADD CONSTRAINT [FK_UpdateMachinesInDeploymentExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE;
GO
CREATE UNIQUE NONCLUSTERED INDEX FI_TenantVariable ON [dbo].[TenantVariable] (TenantId, OwnerId, VariableTemplateId) WHERE IsScoped = 0 WITH(DROP_EXISTING = ON)
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment]
DROP CONSTRAINT FK_FeatureToggleEnvironment_DeploymentEnvironment;

ALTER TABLE [dbo].[FeatureToggleEnvironment]
ADD CONSTRAINT FK_FeatureToggleEnvironment_DeploymentEnvironment
FOREIGN KEY (DeploymentEnvironmentID) REFERENCES dbo.DeploymentEnvironment(Id)
ON DELETE CASCADE;
GO
CREATE TABLE [dbo].[SupportRequest] (
                    [Id] [nvarchar](50) NOT NULL,
                    [Subject] [nvarchar](500) NOT NULL,
                    [Description] [nvarchar](max) NOT NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [UserName] [nvarchar](200) NOT NULL,
                    [UserEmail] [nvarchar](200) NOT NULL,
                    [CcRecipients] [nvarchar](max) NULL,
                    [AttachedFiles] [nvarchar](max) NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_SupportRequest_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
                )
GO
ALTER TABLE [dbo].[KubernetesTaskResourceStatus] ALTER COLUMN [ActionId] NVARCHAR(250) NOT NULL
GO
CREATE TABLE [dbo].[ProcessTemplateVersion]
(
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateVersion_Id] PRIMARY KEY CLUSTERED,
    [GitRef] [nvarchar](500) NOT NULL,
    [GitCommit] [nvarchar](100) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [IsPreRelease] BIT NOT NULL,
    [PublishedDate] [datetimeoffset](7) NOT NULL,
    [ProcessTemplate_Name] [nvarchar](200) NOT NULL,
    [ProcessTemplate_Slug] [nvarchar](210) NOT NULL,
    [ProcessTemplate_Description]   nvarchar(max) NULL,
    [ProcessTemplate_Icon_Id] NVARCHAR(50) NULL,
    [ProcessTemplate_Icon_Color] NVARCHAR(20) NULL,
    [ProcessTemplate_JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [ProcessTemplateVersion] ADD CONSTRAINT [UQ_ProcessTemplateVersionVersionUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplate_Slug],[Version])
GO
ALTER TABLE [dbo].[Feed] ADD [LastModified] DATETIMEOFFSET(7) NULL
GO
ALTER TABLE [dbo].[Feed] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL
GO
ALTER TABLE [dbo].[Account] ADD [LastModified] DATETIMEOFFSET(7) NULL
GO
ALTER TABLE [dbo].[Account] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL
GO
ALTER TABLE [dbo].[ActionTemplate] ADD [DataVersion] ROWVERSION NOT NULL
GO
ALTER TABLE [dbo].[ActionTemplate] ADD [LastModified] DATETIMEOFFSET(7) NULL
GO
ALTER TABLE [dbo].[ActionTemplate] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL
GO
ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId];
GO
EXEC sp_rename N'[Executions].[ActionRetryExecution].[ActionExecutorExecutionId]', N'ActionTimeoutExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionRetryExecution].[IX_ActionRetryExecution_ActionExecutorExecutionId]', N'IX_ActionRetryExecution_ActionTimeoutExecutionId', N'INDEX';
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD [ExecutionTimeout] time NULL;
GO
CREATE TABLE [Executions].[BaseActionTimeoutExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ExecutionTimeout] time NULL,
    [ActionExecutorExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [HasTimedOut] bit NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseActionTimeoutExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseActionTimeoutExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]) ON DELETE CASCADE
);
GO
CREATE INDEX [IX_BaseActionTimeoutExecution_ActionExecutorExecutionId] ON [Executions].[BaseActionTimeoutExecution] ([ActionExecutorExecutionId]);
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseActionTimeoutExecution_ActionTimeoutExecutionId] FOREIGN KEY ([ActionTimeoutExecutionId]) REFERENCES [Executions].[BaseActionTimeoutExecution] ([Id]) ON DELETE CASCADE;
GO
alter table [dbo].[ProjectGroup] add Slug nvarchar(210);
GO
alter table [dbo].[ProjectGroup] alter column Slug nvarchar(210) not null
GO
alter table [dbo].[ProjectGroup] add constraint UQ_ProjectGroupSlugUniquePerSpace unique nonclustered ([SpaceId], [Slug]);
GO
ALTER TABLE [dbo].[ArgoCDGateway]
ADD [HealthStatus] NVARCHAR(50) NULL,
    [HealthLastChecked] datetimeoffset NULL,
    [InstallDetails_GatewayVersion] NVARCHAR(50) NULL,
    [InstallDetails_HelmChartVersion] NVARCHAR(50) NULL,
    [InstallDetails_HelmReleaseName] NVARCHAR(50) NULL,
    [InstallDetails_KubernetesNamespace] NVARCHAR(50) NULL,
    [InstallDetails_ArgoCDVersion] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[ArgoCDGateway]
ALTER COLUMN [HealthStatus] NVARCHAR(50) NOT NULL
GO
CREATE TABLE [dbo].[RetentionDefault] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_RetentionDefault_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [RetentionType] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](200) NOT NULL,
    [Strategy] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7)  NOT NULL,
    [QuantityToKeep] [int],
    [RetentionUnit] [nvarchar](50),
    [QuantityOfPackagesToKeep] [int],
    [QuantityOfVersionsToKeep] [int],
    [PackageUnit] [nvarchar](50),
    [VersionUnit] [nvarchar](50),
    [DataVersion] [timestamp],
)

CREATE NONCLUSTERED INDEX [IX_RetentionDefault_SpaceId] ON [dbo].[RetentionDefault]
(
	[SpaceId] ASC
)

ALTER TABLE [dbo].[RetentionDefault] ADD  CONSTRAINT [UQ_RetentionDefaultUniqueRetentionTypePerSpace] UNIQUE NONCLUSTERED
(
	[RetentionType] ASC,
	[SpaceId] ASC
)
GO
ALTER TABLE [dbo].[ArgoCDGateway]
ADD [HealthCheckServerTaskId] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[TenantProjectEnvironments] DROP CONSTRAINT [FK_TenantProjectEnvironments_TenantId]
ALTER TABLE [dbo].[TenantTag] DROP CONSTRAINT [FK_TenantTag_TenantId]
GO
ALTER TABLE [dbo].[TenantProjectEnvironments] WITH CHECK ADD CONSTRAINT [FK_TenantProjectEnvironments_TenantId] FOREIGN KEY([TenantId])
REFERENCES [dbo].[Tenant] ([Id])

ALTER TABLE [dbo].[TenantTag] WITH CHECK ADD CONSTRAINT [FK_TenantTag_TenantId] FOREIGN KEY([TenantId])
REFERENCES [dbo].[Tenant] ([Id])
GO
ALTER TABLE [dbo].[ArgoCDGateway]
ADD [WebUIUri] NVARCHAR(512) NULL
GO
IF SCHEMA_ID(N'Space') IS NULL EXEC(N'CREATE SCHEMA Space');
GO
-- Crate new Space table and add columns to the Platform Hub one

CREATE TABLE Space.GitCredential (
    Id                     nvarchar(50) NOT NULL,
    SpaceId                nvarchar(50) NOT NULL,
    Name                   nvarchar(200) NOT NULL,
    Description            nvarchar(max) NULL,
    Details                nvarchar(max) NOT NULL,
    RepositoryRestrictions nvarchar(max) NOT NULL,
    LastModified           datetimeoffset(7) NOT NULL,
    DataVersion            timestamp NOT NULL,
    CONSTRAINT PK_SpaceGitCredential_Id PRIMARY KEY NONCLUSTERED (Id),
    CONSTRAINT UQ_SpaceGitCredentialUniqueNamePerSpace UNIQUE NONCLUSTERED (SpaceId, Name)
)

CREATE CLUSTERED INDEX IX_SpaceGitCredential_Space_Id ON Space.GitCredential (SpaceId, Id)
CREATE NONCLUSTERED INDEX IX_SpaceGitCredential_Space_DataVersion ON Space.GitCredential (SpaceId, DataVersion)

ALTER TABLE PlatformHub.GitCredential ADD Description nvarchar(max) NULL
ALTER TABLE PlatformHub.GitCredential ADD Details nvarchar(max) NULL
ALTER TABLE PlatformHub.GitCredential ADD RepositoryRestrictions nvarchar(max) NULL
ALTER TABLE PlatformHub.GitCredential ADD LastModified datetimeoffset(7) NULL
GO
-- Migrate data to the new table and new columns

INSERT INTO Space.GitCredential (Id, SpaceId, Name, Description, Details, RepositoryRestrictions, LastModified)
SELECT
    Id,
    SpaceId,
    Name,
    JSON_VALUE(Json, '$.Description'),
    JSON_QUERY(Json, '$.Details'),
    JSON_QUERY(Json, '$.RepositoryRestrictions'),
    '0001-01-01'
FROM dbo.GitCredential
WHERE SpaceId IS NOT NULL

DROP TABLE dbo.GitCredential

UPDATE PlatformHub.GitCredential
SET
    Description = JSON_VALUE(Json, '$.Description'),
    Details = JSON_QUERY(Json, '$.Details'),
    RepositoryRestrictions = JSON_QUERY(Json, '$.RepositoryRestrictions'),
    LastModified = '0001-01-01'

ALTER TABLE PlatformHub.GitCredential DROP COLUMN Json
ALTER TABLE PlatformHub.GitCredential ALTER COLUMN Details nvarchar(max) NOT NULL
ALTER TABLE PlatformHub.GitCredential ALTER COLUMN RepositoryRestrictions nvarchar(max) NOT NULL
ALTER TABLE PlatformHub.GitCredential ALTER COLUMN LastModified datetimeoffset(7) NOT NULL
GO
alter view [dbo].IdsInUse as
    SELECT [Id], [SpaceId], 'Account' AS [Type], [Name] FROM dbo.[Account] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ActionTemplate' AS [Type], [Name] FROM dbo.[ActionTemplate] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ActionTemplateVersion' AS [Type], [Name] FROM dbo.[ActionTemplateVersion] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'ApiKey' AS [Type], [ApiKeyHashed] AS [Name] FROM dbo.[ApiKey] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Certificate' AS [Type], [Name] FROM dbo.[Certificate] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Channel' AS [Type], [Name] FROM dbo.[Channel] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'CommunityActionTemplate' AS [Type], [Name] FROM dbo.[CommunityActionTemplate] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'ActivityLogStorageConfiguration, ArtifactStorageConfiguration, AuthenticationConfiguration, BuiltInRepositoryConfiguration, CertificateConfiguration, FeaturesConfiguration, LetsEncryptConfiguration, License, MaintenanceConfiguration, PerformanceConfiguration, ScheduleConfiguration, ServerConfiguration, SmtpConfiguration, UpgradeAvailability, UpgradeConfiguration, WebPortalConfiguration, WebPortalConfigurationForMigration' AS [Type], '' AS [Name] FROM dbo.[Configuration] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DashboardConfiguration' AS [Type], '' AS [Name] FROM dbo.[DashboardConfiguration] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentEnvironment' AS [Type], [Name] FROM dbo.[DeploymentEnvironment] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentProcess' AS [Type], '' AS [Name] FROM dbo.[DeploymentProcess] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Feed' AS [Type], [Name] FROM dbo.[Feed] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Interruption' AS [Type], '' AS [Name] FROM dbo.[Interruption] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'Invitation' AS [Type], '' AS [Name] FROM dbo.[Invitation] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'LibraryVariableSet' AS [Type], [Name] FROM dbo.[LibraryVariableSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Lifecycle' AS [Type], [Name] FROM dbo.[Lifecycle] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentTarget' AS [Type], [Name] FROM dbo.[Machine] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'MachinePolicy' AS [Type], [Name] FROM dbo.[MachinePolicy] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'IndexedPackage' AS [Type], '' AS [Name] FROM dbo.[NuGetPackage] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'OctopusServerNode' AS [Type], [Name] FROM dbo.[OctopusServerNode] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Runbook' AS [Type], [Name] FROM dbo.[Runbook] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookProcess' AS [Type], '' AS [Name] FROM dbo.[RunbookProcess] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookSnapshot' AS [Type], [Name] FROM dbo.[RunbookSnapshot] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookRun' AS [Type], [Name] FROM dbo.[RunbookRun] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'GitCredential' AS [Type], [Name] FROM [Space].[GitCredential] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'GitCredential' AS [Type], [Name] FROM [PlatformHub].[GitCredential] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Project' AS [Type], [Name] FROM dbo.[Project] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ProjectGroup' AS [Type], [Name] FROM dbo.[ProjectGroup] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ProjectTrigger' AS [Type], [Name] FROM dbo.[ProjectTrigger] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Proxy' AS [Type], [Name] FROM dbo.[Proxy] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Release' AS [Type], '' AS [Name] FROM dbo.[Release] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ServerTask' AS [Type], [Name] FROM dbo.[ServerTask] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Subscription' AS [Type], [Name] FROM dbo.[Subscription] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'TagSet' AS [Type], [Name] FROM dbo.[TagSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Team' AS [Type], [Name] FROM dbo.[Team] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Tenant' AS [Type], [Name] FROM dbo.[Tenant] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'User, UserWithExternalId' AS [Type], [Username] AS [Name] FROM dbo.[User] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'UserRole' AS [Type], [Name] FROM dbo.[UserRole] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'VariableSet' AS [Type], '' AS [Name] FROM dbo.[VariableSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Worker' AS [Type], [Name] FROM dbo.[Worker] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'WorkerPool' AS [Type], [Name] FROM dbo.[WorkerPool] WITH (NOLOCK)
GO
IF SCHEMA_ID(N'Space') IS NULL EXEC(N'CREATE SCHEMA Space');
GO
CREATE TABLE Space.Account (
    Id                             nvarchar(210) NOT NULL,
    SpaceId                        nvarchar(50) NOT NULL,
    Name                           nvarchar(200) NOT NULL,
    Description                    nvarchar(max) NULL,
    Slug                           nvarchar(210) NOT NULL,
    Details                        nvarchar(max) NOT NULL,
    AccountType                    nvarchar(50) NOT NULL,
    TenantedDeploymentParticipation nvarchar(30) NOT NULL,
    EnvironmentIds                 nvarchar(max) NOT NULL,
    TenantIds                      nvarchar(max) NOT NULL,
    TenantTags                     nvarchar(max) NOT NULL,
    LastModified                   datetimeoffset(7) NOT NULL,
    DataVersion                    timestamp NOT NULL,
    CONSTRAINT PK_SpaceAccount_Id PRIMARY KEY NONCLUSTERED (Id),
    CONSTRAINT UQ_AccountUniqueNamePerSpace UNIQUE NONCLUSTERED (SpaceId, Name),
    CONSTRAINT UQ_AccountSlugUnique UNIQUE NONCLUSTERED (SpaceId, Slug)
)

CREATE CLUSTERED INDEX IX_SpaceAccount_Space_Id ON Space.Account (SpaceId, Id)
CREATE NONCLUSTERED INDEX IX_SpaceAccount_Space_DataVersion ON Space.Account (SpaceId, DataVersion)

-- Add new columns to PlatformHub.Account
ALTER TABLE PlatformHub.Account ADD Description nvarchar(max) NULL
ALTER TABLE PlatformHub.Account ADD Details nvarchar(max) NULL
ALTER TABLE PlatformHub.Account ADD LastModified datetimeoffset(7) NULL
GO
-- Migrate data to the new table with denormalized columns


INSERT INTO Space.Account (Id, SpaceId, Name, Description, Slug, Details, AccountType, TenantedDeploymentParticipation, EnvironmentIds, TenantIds, TenantTags, LastModified)
SELECT
    Id,
    SpaceId,
    Name,
    JSON_VALUE(Json, '$.Description'),
    Slug,
    JSON_QUERY(Json, '$.Details'),
    AccountType,
    -- TenantedDeploymentParticipation could be null if the record was never updated since that property was added
    -- The C# entity used to calculate a value for TenantedDeploymentParticipation if it was null
    -- However it's better to just set the value in the database as a one-off
    CASE
        WHEN JSON_VALUE(Json, '$.TenantedDeploymentParticipation') IS NOT NULL
        THEN JSON_VALUE(Json, '$.TenantedDeploymentParticipation')
        WHEN
            (SELECT Count(*) FROM [dbo].[fnSplitReferenceCollectionAsTable](TenantIds)) > 0
			OR (SELECT Count(*) FROM [dbo].[fnSplitReferenceCollectionAsTable](TenantTags)) > 0
        THEN N'Tenanted' -- TenantedDeploymentMode.Tenanted
        ELSE N'Untenanted' -- TenantedDeploymentMode.Untenanted
    END,
    EnvironmentIds,
    TenantIds,
    TenantTags,
    LastModified
FROM dbo.Account

DROP TABLE dbo.Account

-- Update PlatformHub.Account to remove Json column
UPDATE PlatformHub.Account
SET
    Description = JSON_VALUE(Json, '$.Description'),
    Details = JSON_QUERY(Json, '$.Details'),
    LastModified = '0001-01-01'

ALTER TABLE PlatformHub.Account DROP COLUMN Json
ALTER TABLE PlatformHub.Account ALTER COLUMN Details nvarchar(max) NOT NULL
ALTER TABLE PlatformHub.Account ALTER COLUMN LastModified datetimeoffset(7) NOT NULL
GO
alter view [dbo].IdsInUse as
    SELECT [Id], [SpaceId], 'Account' AS [Type], [Name] FROM [Space].[Account] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ActionTemplate' AS [Type], [Name] FROM dbo.[ActionTemplate] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ActionTemplateVersion' AS [Type], [Name] FROM dbo.[ActionTemplateVersion] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'ApiKey' AS [Type], [ApiKeyHashed] AS [Name] FROM dbo.[ApiKey] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Certificate' AS [Type], [Name] FROM dbo.[Certificate] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Channel' AS [Type], [Name] FROM dbo.[Channel] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'CommunityActionTemplate' AS [Type], [Name] FROM dbo.[CommunityActionTemplate] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'ActivityLogStorageConfiguration, ArtifactStorageConfiguration, AuthenticationConfiguration, BuiltInRepositoryConfiguration, CertificateConfiguration, FeaturesConfiguration, LetsEncryptConfiguration, License, MaintenanceConfiguration, PerformanceConfiguration, ScheduleConfiguration, ServerConfiguration, SmtpConfiguration, UpgradeAvailability, UpgradeConfiguration, WebPortalConfiguration, WebPortalConfigurationForMigration' AS [Type], '' AS [Name] FROM dbo.[Configuration] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DashboardConfiguration' AS [Type], '' AS [Name] FROM dbo.[DashboardConfiguration] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentEnvironment' AS [Type], [Name] FROM dbo.[DeploymentEnvironment] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentProcess' AS [Type], '' AS [Name] FROM dbo.[DeploymentProcess] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Feed' AS [Type], [Name] FROM dbo.[Feed] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Interruption' AS [Type], '' AS [Name] FROM dbo.[Interruption] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'Invitation' AS [Type], '' AS [Name] FROM dbo.[Invitation] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'LibraryVariableSet' AS [Type], [Name] FROM dbo.[LibraryVariableSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Lifecycle' AS [Type], [Name] FROM dbo.[Lifecycle] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentTarget' AS [Type], [Name] FROM dbo.[Machine] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'MachinePolicy' AS [Type], [Name] FROM dbo.[MachinePolicy] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'IndexedPackage' AS [Type], '' AS [Name] FROM dbo.[NuGetPackage] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'OctopusServerNode' AS [Type], [Name] FROM dbo.[OctopusServerNode] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Runbook' AS [Type], [Name] FROM dbo.[Runbook] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookProcess' AS [Type], '' AS [Name] FROM dbo.[RunbookProcess] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookSnapshot' AS [Type], [Name] FROM dbo.[RunbookSnapshot] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookRun' AS [Type], [Name] FROM dbo.[RunbookRun] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'GitCredential' AS [Type], [Name] FROM [Space].[GitCredential] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'GitCredential' AS [Type], [Name] FROM [PlatformHub].[GitCredential] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Project' AS [Type], [Name] FROM dbo.[Project] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ProjectGroup' AS [Type], [Name] FROM dbo.[ProjectGroup] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ProjectTrigger' AS [Type], [Name] FROM dbo.[ProjectTrigger] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Proxy' AS [Type], [Name] FROM dbo.[Proxy] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Release' AS [Type], '' AS [Name] FROM dbo.[Release] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ServerTask' AS [Type], [Name] FROM dbo.[ServerTask] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Subscription' AS [Type], [Name] FROM dbo.[Subscription] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'TagSet' AS [Type], [Name] FROM dbo.[TagSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Team' AS [Type], [Name] FROM dbo.[Team] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Tenant' AS [Type], [Name] FROM dbo.[Tenant] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'User, UserWithExternalId' AS [Type], [Username] AS [Name] FROM dbo.[User] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'UserRole' AS [Type], [Name] FROM dbo.[UserRole] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'VariableSet' AS [Type], '' AS [Name] FROM dbo.[VariableSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Worker' AS [Type], [Name] FROM dbo.[Worker] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'WorkerPool' AS [Type], [Name] FROM dbo.[WorkerPool] WITH (NOLOCK)
GO
CREATE TABLE [dbo].[EvaluatedCompliancePolicyTarget] (
    [Id] [bigint] IDENTITY(1,1) NOT NULL,
    [TargetType] [nvarchar](200) NOT NULL,
    [TargetId] [nvarchar](50) NOT NULL,
    [Input] [nvarchar](max) NOT NULL,
    [Allowed] [bit] NOT NULL,
    [Timestamp] [datetimeoffset](7) NOT NULL,

    CONSTRAINT [PK_EvaluatedCompliancePolicy_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
);
GO
CREATE NONCLUSTERED INDEX [IX_EvaluatedCompliancePolicyTarget_TargetType_TargetId] ON [dbo].[EvaluatedCompliancePolicyTarget] ([TargetType], [TargetId]);
GO
CREATE TABLE [dbo].[EvaluatedCompliancePolicyRule] (
    [Id] [bigint] IDENTITY(1,1) NOT NULL,
    [GitRef] [nvarchar](300) NOT NULL,
    [Slug] [nvarchar](200) NOT NULL,
    [GitCommit] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](300) NOT NULL,
    [Conditions] [nvarchar](max) NOT NULL,
    [Allowed] [bit] NOT NULL,
    [Reason] [nvarchar](max) NULL,
    [EvaluatedCompliancePolicyTargetId] [bigint] NOT NULL,

    CONSTRAINT [PK_EvaluatedCompliancePolicyRule_Id] PRIMARY KEY CLUSTERED ([Id] ASC),

    CONSTRAINT [FK_EvaluatedCompliancePolicyRule_EvaluatedCompliancePolicyTargetId]
    FOREIGN KEY ([EvaluatedCompliancePolicyTargetId]) REFERENCES [dbo].[EvaluatedCompliancePolicyTarget]([Id]) ON DELETE CASCADE
);
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [IsPaused] bit NOT NULL CONSTRAINT DF_ProcessExecutions_IsPaused DEFAULT CAST(0 AS bit);
GO
ALTER AUTHORIZATION ON SCHEMA::Space TO dbo
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ADD [Uid] UNIQUEIDENTIFIER NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ADD [Manifest] NVARCHAR(MAX) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP CONSTRAINT [PK_ArgoCDApplicationSource_Id]
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [Id]
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [Id] UNIQUEIDENTIFIER NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD CONSTRAINT [PK_ArgoCDApplicationSource_Id] PRIMARY KEY CLUSTERED ([Id])
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [ValueFiles] NVARCHAR(MAX) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [Name]
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Ref] NVARCHAR(200) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [RepositoryUrl] NVARCHAR(2000) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Path] NVARCHAR(500) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [SourceType] NVARCHAR(50) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [DataVersion] [timestamp] NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [LastModified] [datetimeoffset](7) NOT NULL
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [InterruptionCreationExecutionId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [WaitForInterruptionExecutionId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[BaseInterruptionCreationExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [SourceInterruptionId] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseInterruptionCreationExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[BaseWaitForInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWaitForInterruptionExecution] PRIMARY KEY ([Id])
);
GO
CREATE INDEX [IX_ServerActionHandlerExecution_InterruptionCreationExecutionId] ON [Executions].[ServerActionHandlerExecution] ([InterruptionCreationExecutionId]);
GO
CREATE INDEX [IX_ServerActionHandlerExecution_WaitForInterruptionExecutionId] ON [Executions].[ServerActionHandlerExecution] ([WaitForInterruptionExecutionId]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseInterruptionCreationExecution_InterruptionCreationExecutionId] FOREIGN KEY ([InterruptionCreationExecutionId]) REFERENCES [Executions].[BaseInterruptionCreationExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForInterruptionExecution_WaitForInterruptionExecutionId] FOREIGN KEY ([WaitForInterruptionExecutionId]) REFERENCES [Executions].[BaseWaitForInterruptionExecution] ([Id]) ON DELETE NO ACTION;
GO
DROP INDEX IF EXISTS [IX_CacheKey_Key_CreatedAt] ON [dbo].[CacheKey];
CREATE NONCLUSTERED INDEX [IX_CacheKey_Key_CreatedAt] ON [dbo].[CacheKey] (
    [KeyId] ASC,
    [CreatedAt] DESC
)
INCLUDE([Value])
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ADD [ImageCount] INT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ALTER COLUMN [ImageCount] INT NOT NULL
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'ServerTaskId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] ALTER COLUMN [ServerTaskId] nvarchar(50) NOT NULL;
GO
CREATE INDEX [IX_ServerTaskId] ON [Executions].[ProcessExecutions] ([ServerTaskId]);
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [SpaceId] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [SpaceId] NVARCHAR(50) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Path] NVARCHAR(500) NULL
GO
DROP INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase];
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
UPDATE [Executions].[StepExecutionBase] SET [ProcessExecutionId] = N'' WHERE [ProcessExecutionId] IS NULL;
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT DF_StepExecutionBase_ProcessExecutionId DEFAULT N'' FOR [ProcessExecutionId];
CREATE INDEX [IX_StepExecutionBase_ProcessExecutionId] ON [Executions].[StepExecutionBase] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [ExecutionMetrics] varbinary(max) NOT NULL CONSTRAINT DF_ProcessExecutions_ExecutionMetrics DEFAULT 0x;
GO
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [Verdict] [nvarchar](100) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_Verdict] DEFAULT ''
GO
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN [Allowed];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP CONSTRAINT [DF_EvaluatedCompliancePolicyRule_Verdict];
GO
CREATE TABLE [Executions].[ExecutionsBaseInterruption] (
    [Id] nvarchar(450) NOT NULL,
    [Completed] datetimeoffset NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NULL,
    [CanProceed] bit NULL,
    [Notes] nvarchar(max) NULL,
    [ResponsibleUser_Id] nvarchar(max) NULL,
    [ResponsibleUser_Username] nvarchar(max) NULL,
    [ResponsibleUser_DisplayName] nvarchar(max) NULL,
    [ResponsibleUser_EmailAddress] nvarchar(max) NULL,
    CONSTRAINT [PK_ExecutionsBaseInterruption] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ExecutionsBaseInterruption_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [Executions].[ResumeCurrentStepsExecution] (
    [Id] nvarchar(450) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ResumeCurrentStepsExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ResumeCurrentStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ResumeCurrentStepsExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [DataVersion] varbinary(max) NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForActionResumptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecution_ResumeCurrentStepsExecutionId] FOREIGN KEY ([ResumeCurrentStepsExecutionId]) REFERENCES [Executions].[ResumeCurrentStepsExecution] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [Executions].[GuidanceForActionResumptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] varbinary(max) NOT NULL,
    CONSTRAINT [PK_GuidanceForActionResumptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]) ON DELETE NO ACTION,
    CONSTRAINT [FK_GuidanceForActionResumptionExecution_TransientErrorDetectionForActionResumptionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionResumptionExecution] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [Executions].[ActionResumptionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [GuidanceExecutionId] uniqueidentifier NOT NULL,
    [OrdinalIndex] int NOT NULL,
    [StepId] nvarchar(max) NOT NULL,
    [ActionId] nvarchar(max) NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ActionResumptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ActionResumptionExecution_GuidanceForActionResumptionExecution_GuidanceExecutionId] FOREIGN KEY ([GuidanceExecutionId]) REFERENCES [Executions].[GuidanceForActionResumptionExecution] ([Id]) ON DELETE CASCADE
);
GO
CREATE UNIQUE INDEX [IX_ActionResumptionExecution_GuidanceExecutionId] ON [Executions].[ActionResumptionExecution] ([GuidanceExecutionId]);
GO
CREATE INDEX [IX_ExecutionsBaseInterruption_ProcessExecutionId] ON [Executions].[ExecutionsBaseInterruption] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_GuidanceForActionResumptionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([InterruptionExecutionId]);
GO
CREATE UNIQUE INDEX [IX_GuidanceForActionResumptionExecution_TransientErrorDetectionExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([TransientErrorDetectionExecutionId]);
GO
CREATE UNIQUE INDEX [IX_ResumeCurrentStepsExecution_ProcessExecutionId] ON [Executions].[ResumeCurrentStepsExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecutionId] ON [Executions].[TransientErrorDetectionForActionResumptionExecution] ([ResumeCurrentStepsExecutionId]);
GO
CREATE TABLE [dbo].[TemplatedProjectValues]
(
    [Id] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL
)
GO
ALTER TABLE [dbo].[TemplatedProjectValues] ADD CONSTRAINT [PK_TemplatedProjectValues_Id] PRIMARY KEY CLUSTERED ([Id]);
GO
CREATE INDEX [IX_TemplatedProjectValues_ProjectId] ON [dbo].[TemplatedProjectValues] ([ProjectId]);
GO
CREATE INDEX [IX_TemplatedProjectValues_SpaceId] ON [dbo].[TemplatedProjectValues] ([SpaceId]);
GO
ALTER TABLE dbo.Certificate ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Certificate_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.DashboardConfiguration ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_DashboardConfiguration_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.InsightsReport ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_InsightsReport_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.Machine ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Machine_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE [Space].Account ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Account_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.Channel ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Channel_TenantCustomFieldValues DEFAULT N'||'
GO
ALTER TABLE [dbo].[SupportRequest]
                ADD [IncludeSystemReport] [bit] NOT NULL CONSTRAINT DF_SupportRequest_IncludeSystemReport DEFAULT 0,
                    [SystemReportBlobId] [nvarchar](250) NULL
GO
ALTER TABLE [dbo].[CustomField] ADD [DataVersion] ROWVERSION NOT NULL
GO
CREATE NONCLUSTERED INDEX IX_CustomField_SpaceDataVersion ON [dbo].[CustomField] ([SpaceId], [DataVersion])
GO
CREATE TABLE [PlatformHub].[ProjectTemplateVersion]
(
    [Id] [nvarchar](50) NOT NULL,
    [GitRef] [nvarchar](500) NOT NULL,
    [GitCommit] [nvarchar](100) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [PublishedDate] [datetimeoffset](7) NOT NULL,
    [ReleaseNotes] [nvarchar](max) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [ProjectTemplate_Slug] [nvarchar](210) NOT NULL,
    [ProjectTemplate_Name] [nvarchar](200) NOT NULL,
    [ProjectTemplate_Description]   nvarchar(max) NULL,
    [ProjectTemplate_Icon_Id] NVARCHAR(50) NULL,
    [ProjectTemplate_Icon_Color] NVARCHAR(20) NULL,
    [ProjectTemplate_JSON] [nvarchar](max) NOT NULL,

    CONSTRAINT [PK_ProjectTemplateVersion_Id] PRIMARY KEY CLUSTERED ([Id]),
    CONSTRAINT [UQ_ProjectTemplateVersionVersionUniquePerProjectTemplateSlug] UNIQUE([ProjectTemplate_Slug], [Version])
)
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ALTER COLUMN [Annotations] NVARCHAR(MAX) NOT NULL
GO
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [FK_CurrentlyExecutingStepsExecution_ProcessExecutions_ProcessExecutionId];
GO
DROP INDEX [IX_CurrentlyExecutingStepsExecution_ProcessExecutionId] ON [Executions].[CurrentlyExecutingStepsExecution];
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD [ParallelMachineExecutionId] uniqueidentifier NULL;
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(max) NOT NULL;
GO
CREATE INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions] ([CurrentlyExecutingStepsExecutionId]);
GO
CREATE INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError] ([CurrentlyExecutingStepsExecutionId]);
GO
CREATE INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError] ([ParallelMachineExecutionId]);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE NO ACTION;
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE NO ACTION;
GO
-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[ProcessExecutions] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_ProcessExecutions_SpanId DEFAULT N'0000000000000001';
ALTER TABLE [Executions].[ProcessExecutions] ADD [TraceId] char(32) NOT NULL CONSTRAINT DF_ProcessExecutions_TraceId DEFAULT N'00000000000000000000000000000001';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT DF_ProcessExecutions_SpanId;
ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT DF_ProcessExecutions_TraceId;
GO
-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[StepExecutionBase] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_StepExecutionBase_SpanId DEFAULT '0000000000000001';
ALTER TABLE [Executions].[StepExecutionBase] ADD [StartTime] datetimeoffset NULL CONSTRAINT DF_StepExecutionBase_StartTime DEFAULT '2025-09-10T00:00:00.0000000+00:00' WITH VALUES;
ALTER TABLE [Executions].[StepExecutionBase] ADD [TraceParent] char(55) NOT NULL CONSTRAINT DF_StepExecutionBase_TraceParent DEFAULT '00-00000000000000000000000000000001-0000000000000001-01';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT DF_StepExecutionBase_SpanId;
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT DF_StepExecutionBase_StartTime;
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT DF_StepExecutionBase_TraceParent;
GO
-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[MachineExecution] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_MachineExecution_SpanId DEFAULT '0000000000000001';
ALTER TABLE [Executions].[MachineExecution] ADD [StartTime] datetimeoffset NULL CONSTRAINT DF_MachineExecution_StartTime DEFAULT '2025-09-10T00:00:00.0000000+00:00' WITH VALUES;
ALTER TABLE [Executions].[MachineExecution] ADD [TraceParent] char(55) NOT NULL CONSTRAINT DF_MachineExecution_TraceParent DEFAULT '00-00000000000000000000000000000001-0000000000000001-01';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT DF_MachineExecution_SpanId;
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT DF_MachineExecution_StartTime;
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT DF_MachineExecution_TraceParent;
GO
-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[ActionExecution] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_ActionExecution_SpanId DEFAULT '0000000000000001';
ALTER TABLE [Executions].[ActionExecution] ADD [StartTime] datetimeoffset NULL CONSTRAINT DF_ActionExecution_StartTime DEFAULT '2025-09-10T00:00:00.0000000+00:00' WITH VALUES;
ALTER TABLE [Executions].[ActionExecution] ADD [TraceParent] char(55) NOT NULL CONSTRAINT DF_ActionExecution_TraceParent DEFAULT '00-00000000000000000000000000000001-0000000000000001-01';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT DF_ActionExecution_SpanId;
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT DF_ActionExecution_StartTime;
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT DF_ActionExecution_TraceParent;
GO
ALTER TABLE [dbo].[GitHubAccountCacheEntry]
                ADD [AllRepositories] [bit] NOT NULL CONSTRAINT DF_GitHubAccountCacheEntry_AllRepositories DEFAULT 0

                ALTER TABLE [dbo].[GitHubAccountCacheEntry]
                DROP CONSTRAINT DF_GitHubAccountCacheEntry_AllRepositories
GO
ALTER TABLE [Executions].[ServiceMessageProperty] DROP CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId]
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] DROP CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId]
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id]
ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId]
ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_ScriptOutputFilterState_ScriptOutputFilterStateId]
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId]
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]) ON DELETE CASCADE;
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_ScriptOutputFilterState_ScriptOutputFilterStateId] FOREIGN KEY ([ScriptOutputFilterStateId]) REFERENCES [Executions].[ScriptOutputFilterState] ([Id])
ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId] FOREIGN KEY([SensitiveValueMaskerStateId]) REFERENCES [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([Id])
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]) ON DELETE CASCADE;
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]);
ALTER TABLE [Executions].[ServiceMessageProperty] ADD CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [Executions].[ServiceMessage] ([Id]) ON DELETE CASCADE
GO
ALTER TABLE [Executions].[WriteEventArgs] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ServiceMessageProperty] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ServiceMessage] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ScriptOutputFilterState] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[MachineExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseWaitForInterruptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseScriptOutputActionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseInterruptionCreationExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseDelayExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseCalamariCommandExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[BaseActionTimeoutExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ActionResumptionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ActionExecutorExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
ALTER TABLE [Executions].[ActionExecution] ADD [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
CREATE INDEX [IX_WriteEventArgs_ProcessExecutionId] ON [Executions].[WriteEventArgs] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForMachineRetentionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForActionResumptionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForActionResumptionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForActionDispatcherExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_StepsExecutionParallelSlot_ProcessExecutionId] ON [Executions].[StepsExecutionParallelSlot] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ServiceMessageProperty_ProcessExecutionId] ON [Executions].[ServiceMessageProperty] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ServiceMessage_ProcessExecutionId] ON [Executions].[ServiceMessage] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ServerActionHandlerExecution_ProcessExecutionId] ON [Executions].[ServerActionHandlerExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_SensitiveValueMaskerState<WriteEventArgs>_ProcessExecutionId] ON [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_SensitiveDataMaskState<WriteEventArgs>_ProcessExecutionId] ON [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ScriptOutputFilterState_ProcessExecutionId] ON [Executions].[ScriptOutputFilterState] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_RetentionPolicyExecution_ProcessExecutionId] ON [Executions].[RetentionPolicyExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ProcessExecutions_ProcessExecutionId] ON [Executions].[ProcessExecutions] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<StepExecutionBase>_ProcessExecutionId] ON [Executions].[PlannedExecution<StepExecutionBase>] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_PlannedExecution<MachineExecution>_ProcessExecutionId] ON [Executions].[PlannedExecution<MachineExecution>] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_MachineRetentionExecution_ProcessExecutionId] ON [Executions].[MachineRetentionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_MachineExecutionParallelSlot_ProcessExecutionId] ON [Executions].[MachineExecutionParallelSlot] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_MachineExecution_ProcessExecutionId] ON [Executions].[MachineExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_KnownExecutionError_ProcessExecutionId] ON [Executions].[KnownExecutionError] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_GuidanceForNewActionDispatcherExecution_ProcessExecutionId] ON [Executions].[GuidanceForNewActionDispatcherExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_GuidanceForMachineRetentionExecution_ProcessExecutionId] ON [Executions].[GuidanceForMachineRetentionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_GuidanceForActionResumptionExecution_ProcessExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_GuidanceForActionDispatcherExecution_ProcessExecutionId] ON [Executions].[GuidanceForActionDispatcherExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_DeferredActionArgs<WriteEventArgs>_ProcessExecutionId] ON [Executions].[DeferredActionArgs<WriteEventArgs>] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseWaitForInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseWaitForInterruptionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseScriptOutputActionExecution_ProcessExecutionId] ON [Executions].[BaseScriptOutputActionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseInterruptionCreationExecution_ProcessExecutionId] ON [Executions].[BaseInterruptionCreationExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseDelayExecution_ProcessExecutionId] ON [Executions].[BaseDelayExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseCalamariCommandExecution_ProcessExecutionId] ON [Executions].[BaseCalamariCommandExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseActionTimeoutExecution_ProcessExecutionId] ON [Executions].[BaseActionTimeoutExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ActionRetryExecution_ProcessExecutionId] ON [Executions].[ActionRetryExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ActionResumptionExecution_ProcessExecutionId] ON [Executions].[ActionResumptionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ActionExecutorExecution_ProcessExecutionId] ON [Executions].[ActionExecutorExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ActionExecution_ProcessExecutionId] ON [Executions].[ActionExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [PlatformHub].[ProjectTemplateVersion] ADD [IsPreRelease] BIT NOT NULL CONSTRAINT DF_ProjectTemplateVersion_IsPreRelease DEFAULT CAST(0 AS bit);
GO
ALTER TABLE [dbo].[TeamExternalSecurityGroup] DROP CONSTRAINT [FK_TeamExternalSecurityGroup_Id]
ALTER TABLE [dbo].[TeamExternalSecurityGroup] WITH CHECK ADD CONSTRAINT [FK_TeamExternalSecurityGroup_Id] FOREIGN KEY([TeamId]) REFERENCES [dbo].[Team] ([Id])

ALTER TABLE [dbo].[TeamMember] DROP CONSTRAINT [FK_TeamMember_Id]
ALTER TABLE [dbo].[TeamMember] WITH CHECK ADD CONSTRAINT [FK_TeamMember_Id] FOREIGN KEY([TeamId]) REFERENCES [dbo].[Team] ([Id])
GO
ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] ADD [PersistUpdatedExecutionMachineVariablesCommandId] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[TagSet] ADD
                    [Type] [nvarchar](50) NOT NULL CONSTRAINT [DF_TagSet_Type] DEFAULT N'MultiSelect',
                    [Scopes] [nvarchar](200) NOT NULL CONSTRAINT [DF_TagSet_Scopes] DEFAULT N'|Tenant|'
GO
ALTER TABLE [Space].Account DROP CONSTRAINT IF EXISTS DF_Account_TenantCustomFieldValues;
                ALTER TABLE [Space].Account DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.Certificate DROP CONSTRAINT IF EXISTS DF_Certificate_TenantCustomFieldValues;
                ALTER TABLE dbo.Certificate DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.Channel DROP CONSTRAINT IF EXISTS DF_Channel_TenantCustomFieldValues;
                ALTER TABLE dbo.Channel DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.DashboardConfiguration DROP CONSTRAINT IF EXISTS DF_DashboardConfiguration_TenantCustomFieldValues;
                ALTER TABLE dbo.DashboardConfiguration DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.InsightsReport DROP CONSTRAINT IF EXISTS DF_InsightsReport_TenantCustomFieldValues;
                ALTER TABLE dbo.InsightsReport DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.Machine DROP CONSTRAINT IF EXISTS DF_Machine_TenantCustomFieldValues;
                ALTER TABLE dbo.Machine DROP COLUMN IF EXISTS TenantCustomFieldValues;
GO
ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_TenantCustomFieldValue_CustomField];
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_TenantCustomFieldValue_CustomFieldValue];
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_TenantCustomFieldValue_Tenant];

                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_EnvironmentCustomFieldValue_CustomField];
                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_EnvironmentCustomFieldValue_CustomFieldValue];
                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_EnvironmentCustomFieldValue_DeploymentEnvironment];

                ALTER TABLE [dbo].[CustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_CustomFieldValue_CustomField];
GO
DROP INDEX IF EXISTS [IX_CustomField_SpaceId] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId_Scope_Type] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId_Scope] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId_Type] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceDataVersion] ON [dbo].[CustomField];

                DROP INDEX IF EXISTS [IX_CustomFieldValue_CustomFieldId] ON [dbo].[CustomFieldValue];

                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_CustomFieldId] ON [dbo].[TenantCustomFieldValue];
                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_CustomFieldValueId] ON [dbo].[TenantCustomFieldValue];
                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_TenantId] ON [dbo].[TenantCustomFieldValue];
                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_TenantId_CustomFieldId] ON [dbo].[TenantCustomFieldValue];

                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue];
                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_CustomFieldValueId] ON [dbo].[EnvironmentCustomFieldValue];
                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_EnvironmentId] ON [dbo].[EnvironmentCustomFieldValue];
                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_EnvironmentId_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue];
GO
ALTER TABLE [dbo].[CustomField] DROP CONSTRAINT IF EXISTS [UQ_CustomFieldNamePerSpace];
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [PK_TenantCustomFieldValue];
                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [PK_EnvironmentCustomFieldValue];
                ALTER TABLE [dbo].[CustomFieldValue] DROP CONSTRAINT IF EXISTS [PK_CustomFieldValue];
                ALTER TABLE [dbo].[CustomField] DROP CONSTRAINT IF EXISTS [PK_CustomField];
GO
DROP TABLE IF EXISTS [dbo].[TenantCustomFieldValue];
                DROP TABLE IF EXISTS [dbo].[EnvironmentCustomFieldValue];
                DROP TABLE IF EXISTS [dbo].[CustomFieldValue];
                DROP TABLE IF EXISTS [dbo].[CustomField];
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [MarkedForDeletion] bit NOT NULL CONSTRAINT DF_ProcessExecutions_MarkedForDeletion DEFAULT CAST(0 AS bit);
GO
CREATE TABLE [dbo].[EnvironmentTag] (
                    [EnvironmentId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    CONSTRAINT [PK_EnvironmentTag] PRIMARY KEY CLUSTERED
                    (
                        [EnvironmentId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_EnvironmentTag_DeploymentEnvironment] FOREIGN KEY ([EnvironmentId])
                        REFERENCES [dbo].[DeploymentEnvironment] ([Id])
                )
GO
CREATE INDEX [IX_EnvironmentTag_EnvironmentId] ON [dbo].[EnvironmentTag]
                (
                    [EnvironmentId] ASC
                )

                CREATE INDEX [IX_EnvironmentTag_TagId] ON [dbo].[EnvironmentTag]
                (
                    [TagId] ASC
                )
GO
ALTER TABLE Channel ADD AutomaticEphemeralEnvironmentDeployments bit NULL;
GO
ALTER TABLE [Executions].[ActionExecutorExecution] DROP COLUMN [ExecutionTimeout];
GO
ALTER TABLE Executions.ScriptExecution ADD DurationTicks bigint NULL;
GO
ALTER TABLE Executions.ScriptExecution DROP COLUMN IsolationMutexTimeout;
GO
EXEC sp_rename 'Executions.ScriptExecution.DurationTicks', 'IsolationMutexTimeout', 'COLUMN';
GO
ALTER TABLE Executions.BaseActionTimeoutExecution ADD DurationTicks bigint NULL;
GO
ALTER TABLE Executions.BaseActionTimeoutExecution DROP COLUMN ExecutionTimeout;
GO
EXEC sp_rename 'Executions.BaseActionTimeoutExecution.DurationTicks', 'ExecutionTimeout', 'COLUMN';
GO
ALTER TABLE Executions.ActionRetryExecution ADD DurationTicks bigint NULL;
GO
ALTER TABLE Executions.ActionRetryExecution DROP COLUMN ExecutionTimeout;
GO
EXEC sp_rename 'Executions.ActionRetryExecution.DurationTicks', 'ExecutionTimeout', 'COLUMN';
GO
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId];
GO
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId];
GO
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId];
GO
ALTER TABLE [Executions].[ActionExecutorExecution] DROP CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId];
GO
ALTER TABLE [Executions].[ActionResumptionExecution] DROP CONSTRAINT [FK_ActionResumptionExecution_GuidanceForActionResumptionExecution_GuidanceExecutionId];
GO
ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseActionTimeoutExecution_ActionTimeoutExecutionId];
GO
ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId];
GO
ALTER TABLE [Executions].[BaseActionTimeoutExecution] DROP CONSTRAINT [FK_BaseActionTimeoutExecution_ActionExecutorExecution_ActionExecutorExecutionId];
GO
ALTER TABLE [Executions].[BaseCalamariCommandExecution] DROP CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId];
GO
ALTER TABLE [Executions].[BaseDelayExecution] DROP CONSTRAINT [FK_BaseDelayExecution_StepExecutionBase_StepExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId];
GO
ALTER TABLE [Executions].[BaseInterruptionExecution] DROP CONSTRAINT [FK_BaseInterruptionExecution_KnownExecutionError_ExecutionErrorId];
GO
ALTER TABLE [Executions].[BaseInterruptionExecution] DROP CONSTRAINT [FK_BaseInterruptionExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[BaseScriptOutputActionExecution] DROP CONSTRAINT [FK_BaseScriptOutputActionExecution_StepExecutionBase_StepExecutionId];
GO
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] DROP CONSTRAINT [FK_BaseWorkerLeasingExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[BaseWorkerReleasingExecution] DROP CONSTRAINT [FK_BaseWorkerReleasingExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id];
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId];
GO
ALTER TABLE [Executions].[ExecutionsBaseInterruption] DROP CONSTRAINT [FK_ExecutionsBaseInterruption_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] DROP CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] DROP CONSTRAINT [FK_GuidanceForActionResumptionExecution_TransientErrorDetectionForActionResumptionExecution_TransientErrorDetectionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[HealthCheckExecution] DROP CONSTRAINT [FK_HealthCheckExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId];
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId];
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId];
GO
ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId];
GO
ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId];
GO
ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [FK_ParallelMachineExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId];
GO
ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[ResumeCurrentStepsExecution] DROP CONSTRAINT [FK_ResumeCurrentStepsExecution_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] DROP CONSTRAINT [FK_RetentionPolicyExecution_StepExecutionBase_StepExecutionId];
GO
ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_CalamariExecution_CalamariExecutionId];
GO
ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_BaseInterruptionCreationExecution_InterruptionCreationExecutionId];
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForInterruptionExecution_WaitForInterruptionExecutionId];
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId];
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [FK_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecution_UpdateMachinesInDeploymentExecutionId];
GO
ALTER TABLE [Executions].[ServiceMessage] DROP CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId];
GO
ALTER TABLE [Executions].[ServiceMessageProperty] DROP CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId];
GO
ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId];
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId];
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecution_ResumeCurrentStepsExecutionId];
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId];
GO
ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] DROP CONSTRAINT [FK_UpdateMachinesInDeploymentExecution_ProcessExecutions_ProcessExecutionId];
GO
DROP INDEX [IX_RetentionPolicyExecution_StepExecutionId] ON [Executions].[RetentionPolicyExecution];
GO
DROP INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions];
GO
DROP INDEX [IX_PlannedExecution<StepExecutionBase>_ErrorId] ON [Executions].[PlannedExecution<StepExecutionBase>];
GO
DROP INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution];
GO
DROP INDEX [IX_GuidanceForActionResumptionExecution_TransientErrorDetectionExecutionId] ON [Executions].[GuidanceForActionResumptionExecution];
GO
DROP INDEX [IX_CalamariExecution_ProcessExecutionId] ON [Executions].[CalamariExecution];
GO
DROP INDEX [IX_BaseScriptOutputActionExecution_StepExecutionId] ON [Executions].[BaseScriptOutputActionExecution];
GO
DROP INDEX [IX_BaseDelayExecution_StepExecutionId] ON [Executions].[BaseDelayExecution];
GO
DROP INDEX [IX_ActionResumptionExecution_GuidanceExecutionId] ON [Executions].[ActionResumptionExecution];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[RetentionPolicyExecution]') AND [c].[name] = N'StepExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[RetentionPolicyExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[RetentionPolicyExecution] DROP COLUMN [StepExecutionId];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[PlannedExecution<StepExecutionBase>]') AND [c].[name] = N'ErrorId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP COLUMN [ErrorId];
GO
DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'StepExecutionId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[MachineExecution] DROP COLUMN [StepExecutionId];
GO
DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseScriptOutputActionExecution]') AND [c].[name] = N'StepExecutionId');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseScriptOutputActionExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[BaseScriptOutputActionExecution] DROP COLUMN [StepExecutionId];
GO
DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseDelayExecution]') AND [c].[name] = N'StepExecutionId');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseDelayExecution] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[BaseDelayExecution] DROP COLUMN [StepExecutionId];
GO
DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[TransientErrorDetectionForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ALTER COLUMN [ExecutionId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD [ExecutionId] uniqueidentifier NULL;
GO
DROP INDEX [IX_ParallelMachineExecution_ProcessExecutionId] ON [Executions].[ParallelMachineExecution];
DECLARE @var7 sysname;
SELECT @var7 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelMachineExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [' + @var7 + '];');
UPDATE [Executions].[ParallelMachineExecution] SET [ProcessExecutionId] = N'' WHERE [ProcessExecutionId] IS NULL;
ALTER TABLE [Executions].[ParallelMachineExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
ALTER TABLE [Executions].[ParallelMachineExecution] ADD CONSTRAINT DF_ParallelMachineExecution_ProcessExecutionId DEFAULT N'' FOR [ProcessExecutionId];
CREATE INDEX [IX_ParallelMachineExecution_ProcessExecutionId] ON [Executions].[ParallelMachineExecution] ([ProcessExecutionId]);
GO
DECLARE @var8 sysname;
SELECT @var8 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[GuidanceForMachineRetentionExecution]') AND [c].[name] = N'ExecutionId');
IF @var8 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [' + @var8 + '];');
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ALTER COLUMN [ExecutionId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD [ExecutionId] nvarchar(450) NULL;
GO
DECLARE @var9 sysname;
SELECT @var9 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var9 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var9 + '];');
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
DECLARE @var10 sysname;
SELECT @var10 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var10 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var10 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(max) NOT NULL;
GO
CREATE INDEX [IX_TransientErrorDetectionForActionResumptionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForActionResumptionExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_GuidanceForActionResumptionExecution_ExecutionId] ON [Executions].[GuidanceForActionResumptionExecution] ([ExecutionId]);
GO
CREATE UNIQUE INDEX [IX_CurrentlyExecutingStepsExecution_ProcessExecutionId] ON [Executions].[CurrentlyExecutingStepsExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_TransientErrorDetectionForActionDispatcherExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForActionDispatcherExecution] ([Id]);
GO
ALTER TABLE [Executions].[ActionExecutorExecution] ADD CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId] FOREIGN KEY ([CalamariCommandExecutionId]) REFERENCES [Executions].[BaseCalamariCommandExecution] ([Id]);
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseActionTimeoutExecution_ActionTimeoutExecutionId] FOREIGN KEY ([ActionTimeoutExecutionId]) REFERENCES [Executions].[BaseActionTimeoutExecution] ([Id]);
GO
ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId] FOREIGN KEY ([DelayExecutionId]) REFERENCES [Executions].[BaseDelayExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseActionTimeoutExecution] ADD CONSTRAINT [FK_BaseActionTimeoutExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseCalamariCommandExecution] ADD CONSTRAINT [FK_BaseCalamariCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerLeasingExecution_WorkerLeasingExecutionId] FOREIGN KEY ([WorkerLeasingExecutionId]) REFERENCES [Executions].[BaseWorkerLeasingExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_BaseWorkerReleasingExecution_WorkerReleasingExecutionId] FOREIGN KEY ([WorkerReleasingExecutionId]) REFERENCES [Executions].[BaseWorkerReleasingExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_GuidanceForNewActionDispatcherExecution_GuidanceForNewActionDispatcherExecutionId] FOREIGN KEY ([GuidanceForNewActionDispatcherExecutionId]) REFERENCES [Executions].[GuidanceForNewActionDispatcherExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_KnownExecutionError_ErrorDetectedId] FOREIGN KEY ([ErrorDetectedId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId] FOREIGN KEY ([ServerActionHandlerExecutionId]) REFERENCES [Executions].[ServerActionHandlerExecution] ([Id]);
GO
ALTER TABLE [Executions].[BaseInterruptionExecution] ADD CONSTRAINT [FK_BaseInterruptionExecution_KnownExecutionError_ExecutionErrorId] FOREIGN KEY ([ExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ADD CONSTRAINT [FK_CurrentlyExecutingStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id] FOREIGN KEY ([SensitiveDataMaskState<WriteEventArgs>Id]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]);
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] ADD CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]);
GO
ALTER TABLE [Executions].[ExecutionsBaseInterruption] ADD CONSTRAINT [FK_ExecutionsBaseInterruption_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD CONSTRAINT [FK_GuidanceForActionResumptionExecution_ActionResumptionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionResumptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_RetentionPolicyExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[RetentionPolicyExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_ActionRetryExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[ActionRetryExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId] FOREIGN KEY ([InnerErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<MachineExecution>] ([Id]);
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_StepExecutionBase_ApplyRetentionStepExecutionId] FOREIGN KEY ([ApplyRetentionStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[MachineRetentionExecution] ADD CONSTRAINT [FK_MachineRetentionExecution_TransientErrorDetectionForMachineRetentionExecution_TransientErrorDetectionExecutionId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForMachineRetentionExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] ADD CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] ADD CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[ResumeCurrentStepsExecution] ADD CONSTRAINT [FK_ResumeCurrentStepsExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]);
GO
ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseInterruptionCreationExecution_InterruptionCreationExecutionId] FOREIGN KEY ([InterruptionCreationExecutionId]) REFERENCES [Executions].[BaseInterruptionCreationExecution] ([Id]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForInterruptionExecution_WaitForInterruptionExecutionId] FOREIGN KEY ([WaitForInterruptionExecutionId]) REFERENCES [Executions].[BaseWaitForInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId] FOREIGN KEY ([HealthCheckExecutionId]) REFERENCES [Executions].[HealthCheckExecution] ([Id]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecution_UpdateMachinesInDeploymentExecutionId] FOREIGN KEY ([UpdateMachinesInDeploymentExecutionId]) REFERENCES [Executions].[UpdateMachinesInDeploymentExecution] ([Id]);
GO
ALTER TABLE [Executions].[ServiceMessage] ADD CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [Executions].[ScriptExecution] ([Id]);
GO
ALTER TABLE [Executions].[ServiceMessageProperty] ADD CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [Executions].[ServiceMessage] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution<StepExecutionBase>] ([Id]);
GO
ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionDispatcherExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionDispatcherExecution_GuidanceForActionDispatcherExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionDispatcherExecution] ([Id]);
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_GuidanceForActionResumptionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForActionResumptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[TransientErrorDetectionForActionResumptionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForActionResumptionExecution_ResumeCurrentStepsExecution_ResumeCurrentStepsExecutionId] FOREIGN KEY ([ResumeCurrentStepsExecutionId]) REFERENCES [Executions].[ResumeCurrentStepsExecution] ([Id]);
GO
ALTER TABLE [Executions].[TransientErrorDetectionForMachineRetentionExecution] ADD CONSTRAINT [FK_TransientErrorDetectionForMachineRetentionExecution_GuidanceForMachineRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForMachineRetentionExecution] ([Id]);
GO
ALTER TABLE [dbo].[EvaluatedCompliancePolicyTarget] ADD [ViolationAction] [nvarchar](50) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyTarget_ViolationAction] DEFAULT 'block'
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [ViolationAction] [nvarchar](50) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_ViolationAction] DEFAULT 'block'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[AtMostOnceExecutionsEndpoint_Error]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint_Error]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[AtMostOnceExecutionsEndpoint_Error]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint_Error]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[AtMostOnceExecutionsEndpoint_Error] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_AtMostOnceExecutionsEndpoint_Error_Row_Version] ON [NSB].[AtMostOnceExecutionsEndpoint_Error]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_AtMostOnceExecutionsEndpoint_Error_Expires] ON [NSB].[AtMostOnceExecutionsEndpoint_Error]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint_Error]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[AtMostOnceExecutionsEndpoint_Error]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[CoreEndpoint_Error]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[CoreEndpoint_Error]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[CoreEndpoint_Error]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint_Error]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[CoreEndpoint_Error] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_CoreEndpoint_Error_Row_Version] ON [NSB].[CoreEndpoint_Error]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_CoreEndpoint_Error_Expires] ON [NSB].[CoreEndpoint_Error]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint_Error]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[CoreEndpoint_Error]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[ExecutionsEndpoint_Error]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[ExecutionsEndpoint_Error]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[ExecutionsEndpoint_Error]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[ExecutionsEndpoint_Error]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[ExecutionsEndpoint_Error] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_ExecutionsEndpoint_Error_Row_Version] ON [NSB].[ExecutionsEndpoint_Error]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_ExecutionsEndpoint_Error_Expires] ON [NSB].[ExecutionsEndpoint_Error]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[ExecutionsEndpoint_Error]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[ExecutionsEndpoint_Error]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LowDbUsageExecutionsEndpoint_Error]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint_Error]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LowDbUsageExecutionsEndpoint_Error]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint_Error]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[LowDbUsageExecutionsEndpoint_Error] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_LowDbUsageExecutionsEndpoint_Error_Row_Version] ON [NSB].[LowDbUsageExecutionsEndpoint_Error]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_LowDbUsageExecutionsEndpoint_Error_Expires] ON [NSB].[LowDbUsageExecutionsEndpoint_Error]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint_Error]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[LowDbUsageExecutionsEndpoint_Error]_lock'
GO
ALTER TABLE dbo.ActionTemplate ALTER COLUMN [SpaceId] NVARCHAR(50) NULL
GO
ALTER TABLE dbo.ActionTemplateVersion ALTER COLUMN [SpaceId] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ADD [KubernetesNamespace] NVARCHAR(253) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplication]
ALTER COLUMN [KubernetesNamespace] NVARCHAR(253) NOT NULL
GO
ALTER TABLE [dbo].[ServerTask] ADD [IsPaused] bit NOT NULL CONSTRAINT DF_ServerTask_IsPaused DEFAULT 0;
GO
CREATE TABLE [dbo].[ProjectTag] (
                    [ProjectId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    CONSTRAINT [PK_ProjectTag] PRIMARY KEY CLUSTERED
                    (
                        [ProjectId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_ProjectTag_Project] FOREIGN KEY ([ProjectId])
                        REFERENCES [dbo].[Project] ([Id])
                )
GO
CREATE INDEX [IX_ProjectTag_ProjectId] ON [dbo].[ProjectTag]
                (
                    [ProjectId] ASC
                )

                CREATE INDEX [IX_ProjectTag_TagId] ON [dbo].[ProjectTag]
                (
                    [TagId] ASC
                )
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[DesiredResources]') AND [c].[name] = N'DeploymentId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[DesiredResources] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [DeploymentId] nvarchar(50) NULL;

ALTER TABLE [Observability].[DesiredResources] ADD [ResourceSourceType] nvarchar(21) NULL;
GO
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [ResourceSourceType] nvarchar(21) NOT NULL;
GO
DROP INDEX [IX_ActionTemplate_SpaceId] ON dbo.ActionTemplate
ALTER TABLE [dbo].[ActionTemplate] DROP CONSTRAINT [UQ_ActionTemplateUniqueNamePerSpace]

ALTER TABLE dbo.ActionTemplate ALTER COLUMN [SpaceId] NVARCHAR(50) NOT NULL

CREATE NONCLUSTERED INDEX [IX_ActionTemplate_SpaceId] ON dbo.ActionTemplate ([SpaceId])
ALTER TABLE [dbo].[ActionTemplate] ADD CONSTRAINT [UQ_ActionTemplateUniqueNamePerSpace] UNIQUE NONCLUSTERED
(
	[Name] ASC,
	[SpaceId] ASC
)
GO
DROP INDEX [IX_ActionTemplateVersion_SpaceId] ON dbo.ActionTemplateVersion
ALTER TABLE [dbo].[ActionTemplateVersion] DROP CONSTRAINT [UQ_ActionTemplateVersionUniqueNameVersionPerSpace]

ALTER TABLE dbo.ActionTemplateVersion ALTER COLUMN [SpaceId] NVARCHAR(50) NOT NULL

CREATE NONCLUSTERED INDEX [IX_ActionTemplateVersion_SpaceId] ON dbo.ActionTemplateVersion ([SpaceId])
ALTER TABLE [dbo].[ActionTemplateVersion] ADD CONSTRAINT [UQ_ActionTemplateVersionUniqueNameVersionPerSpace] UNIQUE NONCLUSTERED
(
	[Name] ASC,
	[Version] ASC,
	[SpaceId] ASC
)
GO
ALTER TABLE [dbo].[DashboardConfiguration] ADD [IncludedProjectTags] NVARCHAR(MAX) NULL
GO
ALTER TABLE [dbo].[DashboardConfiguration] ADD [IncludedEnvironmentTags] NVARCHAR(MAX) NULL
GO
ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedProjectTags] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[DashboardConfiguration] ALTER COLUMN [IncludedEnvironmentTags] NVARCHAR(MAX) NOT NULL;
GO
EXEC sp_rename N'[Observability].[DesiredResources].[MachineId]', N'ResourceSourceId', N'COLUMN';
GO
EXEC sp_rename N'[Observability].[DesiredResources].[IX_DesiredResources_ApplicationInstanceId_MachineId_Name_KubernetesNamespace_Group_Kind]', N'IX_DesiredResources_ApplicationInstanceId_ResourceSourceId_Name_KubernetesNamespace_Group_Kind', N'INDEX';
GO
EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[MachineId]', N'ResourceSourceId', N'COLUMN';
GO
EXEC sp_rename N'[Observability].[ChildKubernetesMonitoredResources].[IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId]', N'IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_ResourceSourceId', N'INDEX';
GO
EXEC sp_rename N'[Observability].[AppliedKubernetesMonitoredResources].[MachineId]', N'ResourceSourceId', N'COLUMN';
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id];
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_WriteEventArgs_ActionArgsId];
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] DROP CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution<MachineExecution>_CurrentExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_MachineExecution_WorkItemId];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [FK_PlannedExecution<MachineExecution>_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [FK_PlannedExecution<StepExecutionBase>_StepExecutionBase_WorkItemId];
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] DROP CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId];
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] DROP CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution<StepExecutionBase>_CurrentExecutionId];
GO
ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerStateId];
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] DROP CONSTRAINT [PK_SensitiveValueMaskerState<WriteEventArgs>];
GO
ALTER TABLE [Executions].[SensitiveDataMaskState<WriteEventArgs>] DROP CONSTRAINT [PK_SensitiveDataMaskState<WriteEventArgs>];
GO
ALTER TABLE [Executions].[PlannedExecution<StepExecutionBase>] DROP CONSTRAINT [PK_PlannedExecution<StepExecutionBase>];
GO
ALTER TABLE [Executions].[PlannedExecution<MachineExecution>] DROP CONSTRAINT [PK_PlannedExecution<MachineExecution>];
GO
ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [PK_DeferredActionArgs<WriteEventArgs>];
GO
EXEC sp_rename N'[Executions].[SensitiveValueMaskerState<WriteEventArgs>]', N'SensitiveValueMaskerState_WriteEventArgs';
GO
EXEC sp_rename N'[Executions].[SensitiveDataMaskState<WriteEventArgs>]', N'SensitiveDataMaskState_WriteEventArgs';
GO
EXEC sp_rename N'[Executions].[PlannedExecution<StepExecutionBase>]', N'PlannedExecution_StepExecutionBase';
GO
EXEC sp_rename N'[Executions].[PlannedExecution<MachineExecution>]', N'PlannedExecution_MachineExecution';
GO
EXEC sp_rename N'[Executions].[DeferredActionArgs<WriteEventArgs>]', N'DeferredActionArgs_WriteEventArgs';
GO
EXEC sp_rename N'[Executions].[SensitiveValueMaskerState_WriteEventArgs].[IX_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskStateId]', N'IX_SensitiveValueMaskerState_WriteEventArgs_SensitiveDataMaskStateId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[SensitiveValueMaskerState_WriteEventArgs].[IX_SensitiveValueMaskerState<WriteEventArgs>_ProcessExecutionId]', N'IX_SensitiveValueMaskerState_WriteEventArgs_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[SensitiveDataMaskState_WriteEventArgs].[IX_SensitiveDataMaskState<WriteEventArgs>_ProcessExecutionId]', N'IX_SensitiveDataMaskState_WriteEventArgs_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[PlannedExecution_StepExecutionBase].[IX_PlannedExecution<StepExecutionBase>_WorkItemId]', N'IX_PlannedExecution_StepExecutionBase_WorkItemId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[PlannedExecution_StepExecutionBase].[IX_PlannedExecution<StepExecutionBase>_ProcessExecutionId]', N'IX_PlannedExecution_StepExecutionBase_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[PlannedExecution_StepExecutionBase].[IX_PlannedExecution<StepExecutionBase>_CurrentlyExecutingStepsExecutionId]', N'IX_PlannedExecution_StepExecutionBase_CurrentlyExecutingStepsExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[PlannedExecution_MachineExecution].[IX_PlannedExecution<MachineExecution>_WorkItemId]', N'IX_PlannedExecution_MachineExecution_WorkItemId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[PlannedExecution_MachineExecution].[IX_PlannedExecution<MachineExecution>_ProcessExecutionId]', N'IX_PlannedExecution_MachineExecution_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[PlannedExecution_MachineExecution].[IX_PlannedExecution<MachineExecution>_ParallelMachineExecutionId]', N'IX_PlannedExecution_MachineExecution_ParallelMachineExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[SensitiveDataMaskState<WriteEventArgs>Id]', N'SensitiveDataMaskStateId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[IX_DeferredActionArgs<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>Id]', N'IX_DeferredActionArgs_WriteEventArgs_SensitiveDataMaskStateId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[IX_DeferredActionArgs<WriteEventArgs>_ProcessExecutionId]', N'IX_DeferredActionArgs_WriteEventArgs_ProcessExecutionId', N'INDEX';
GO
EXEC sp_rename N'[Executions].[DeferredActionArgs_WriteEventArgs].[IX_DeferredActionArgs<WriteEventArgs>_ActionArgsId]', N'IX_DeferredActionArgs_WriteEventArgs_ActionArgsId', N'INDEX';
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState_WriteEventArgs] ADD CONSTRAINT [PK_SensitiveValueMaskerState_WriteEventArgs] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[SensitiveDataMaskState_WriteEventArgs] ADD CONSTRAINT [PK_SensitiveDataMaskState_WriteEventArgs] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution_StepExecutionBase] ADD CONSTRAINT [PK_PlannedExecution_StepExecutionBase] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution_MachineExecution] ADD CONSTRAINT [PK_PlannedExecution_MachineExecution] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[DeferredActionArgs_WriteEventArgs] ADD CONSTRAINT [PK_DeferredActionArgs_WriteEventArgs] PRIMARY KEY ([Id]);
GO
ALTER TABLE [Executions].[DeferredActionArgs_WriteEventArgs] ADD CONSTRAINT [FK_DeferredActionArgs_WriteEventArgs_SensitiveDataMaskState_WriteEventArgs_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState_WriteEventArgs] ([Id]);
GO
ALTER TABLE [Executions].[DeferredActionArgs_WriteEventArgs] ADD CONSTRAINT [FK_DeferredActionArgs_WriteEventArgs_WriteEventArgs_ActionArgsId] FOREIGN KEY ([ActionArgsId]) REFERENCES [Executions].[WriteEventArgs] ([Id]);
GO
ALTER TABLE [Executions].[MachineExecutionParallelSlot] ADD CONSTRAINT [FK_MachineExecutionParallelSlot_PlannedExecution_MachineExecution_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution_MachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution_MachineExecution] ADD CONSTRAINT [FK_PlannedExecution_MachineExecution_MachineExecution_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[MachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution_MachineExecution] ADD CONSTRAINT [FK_PlannedExecution_MachineExecution_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution_StepExecutionBase] ADD CONSTRAINT [FK_PlannedExecution_StepExecutionBase_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]);
GO
ALTER TABLE [Executions].[PlannedExecution_StepExecutionBase] ADD CONSTRAINT [FK_PlannedExecution_StepExecutionBase_StepExecutionBase_WorkItemId] FOREIGN KEY ([WorkItemId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[SensitiveValueMaskerState_WriteEventArgs] ADD CONSTRAINT [FK_SensitiveValueMaskerState_WriteEventArgs_SensitiveDataMaskState_WriteEventArgs_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState_WriteEventArgs] ([Id]);
GO
ALTER TABLE [Executions].[StepsExecutionParallelSlot] ADD CONSTRAINT [FK_StepsExecutionParallelSlot_PlannedExecution_StepExecutionBase_CurrentExecutionId] FOREIGN KEY ([CurrentExecutionId]) REFERENCES [Executions].[PlannedExecution_StepExecutionBase] ([Id]);
GO
ALTER TABLE [Executions].[TaskLogState] ADD CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState_WriteEventArgs_SensitiveValueMaskerStateId] FOREIGN KEY ([SensitiveValueMaskerStateId]) REFERENCES [Executions].[SensitiveValueMaskerState_WriteEventArgs] ([Id]);
GO
CREATE TABLE [dbo].[CompliancePolicyVersion] (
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
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [Version] [nvarchar](255) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_Version] DEFAULT '';
GO
ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ADD [ResourceSourceType] nvarchar(34) NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ADD [ResourceSourceType] nvarchar(34) NULL;
GO
ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ALTER COLUMN [ResourceSourceType] nvarchar(34) NOT NULL;
GO
ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [ResourceSourceType] nvarchar(34) NOT NULL;
GO
CREATE TABLE [dbo].[DistributedCache] (
    [Id] [nvarchar](449) COLLATE SQL_Latin1_General_CP1_CS_AS NOT NULL CONSTRAINT [PK_DistributedCache_Id] PRIMARY KEY CLUSTERED,
    [Value] [varbinary](max) NOT NULL,
    [ExpiresAtTime] [datetimeoffset](7) NOT NULL,
    [SlidingExpirationInSeconds] [bigint] NULL,
    [AbsoluteExpiration] [datetimeoffset](7) NULL
)

CREATE NONCLUSTERED INDEX [IX_DistributedCache_ExpiresAtTime] ON [dbo].[DistributedCache] (
    [ExpiresAtTime] ASC
)
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'Discriminator');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [Discriminator] nvarchar(55) NOT NULL;
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [Name] NVARCHAR(50) NULL
GO
CREATE TABLE [dbo].[ApprovalPolicy] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ApprovalPolicy_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [Description] [nvarchar](max) NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ProjectTags] [nvarchar](max) NULL,
    [EnvironmentTags] [nvarchar](max) NULL,
    [Approvers] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL)
GO
CREATE TABLE [dbo].[RecoveryAgentConversation] (
    [Id] [nvarchar](50) NOT NULL,
    [ServerTaskId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [UserId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NULL,
    [UserPrompt] [nvarchar](max) NOT NULL,
    [InputTokenCount] [int] NULL,
    [OutputTokenCount] [int] NULL,
    [TotalTokenCount] [int] NULL,
    [DurationMilliseconds] [bigint] NOT NULL,
    [CompletedTime] [datetimeoffset](7) NOT NULL,
    [TraceId] [nvarchar](50) NULL,
    [SpanId] [nvarchar](50) NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_RecoveryAgentConversation_Id] PRIMARY KEY CLUSTERED ([Id]),
)

CREATE UNIQUE NONCLUSTERED INDEX [IX_RecoveryAgentConversation_ServerTaskId] ON [dbo].[RecoveryAgentConversation] (
    [ServerTaskId] ASC
)
GO
ALTER TABLE [dbo].[MessageBusEvent] ALTER COLUMN [PayloadType] VARCHAR(1700)
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [ProjectName] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_ProjectName DEFAULT N'';
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [SpaceName] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_SpaceName DEFAULT N'';
GO
CREATE TABLE [dbo].[Approval] (
                [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_Approval_Id] PRIMARY KEY CLUSTERED,
                [Name] [nvarchar](200) NOT NULL,
                [Description] [nvarchar](max) NULL,
                [SpaceId] [nvarchar](50) NOT NULL,
                [UserId] [nvarchar](50) NULL,
                [ServerTaskApprovalId] [nvarchar](50) NOT NULL,
                [LastModified] [datetimeoffset](7) NOT NULL,
                [DataVersion] [timestamp] NOT NULL,
            );

                CREATE UNIQUE INDEX UQ_ApprovalUserServerTaskApproval ON [dbo].[Approval] ([UserId], [ServerTaskApprovalId]);
GO
ALTER TABLE [dbo].[Approval] ADD CONSTRAINT [FK_Approval_User_UserId] FOREIGN KEY ([UserId]) REFERENCES [dbo].[User] ([Id]);
GO
ALTER TABLE [dbo].[Approval] ADD CONSTRAINT [FK_Approval_ServerTaskApproval_ServerTaskApprovalId] FOREIGN KEY ([ServerTaskApprovalId]) REFERENCES [dbo].[ServerTaskApproval] ([Id]);
GO
ALTER TABLE [dbo].[ProcessTemplateShare] ALTER COLUMN [ProcessTemplateSlug] NVARCHAR(255) NOT NULL
GO
ALTER TABLE [dbo].[ProcessTemplateVersion] ALTER COLUMN [ProcessTemplate_Slug] NVARCHAR(255) NOT NULL
GO
ALTER TABLE [dbo].[ProcessTemplateVersion] ALTER COLUMN [ProcessTemplate_Name] NVARCHAR(255) NOT NULL
GO
ALTER TABLE [dbo].[ApprovalPolicy] ALTER COLUMN ProjectTags [nvarchar](max) NOT NULL;
GO
ALTER TABLE [dbo].[ApprovalPolicy] ALTER COLUMN EnvironmentTags [nvarchar](max) NOT NULL;
GO
ALTER TABLE [dbo].[ApprovalPolicy] DROP COLUMN Approvers;
GO
ALTER TABLE [dbo].[ApprovalPolicy] ADD ApprovingUserIds [nvarchar](max) NOT NULL;
GO
ALTER TABLE [dbo].[ApprovalPolicy] ADD ApprovingTeamIds [nvarchar](max) NOT NULL;
GO
ALTER TABLE [dbo].[ApprovalPolicy] ADD CONSTRAINT [UQ_ApprovalPolicyUniqueNamePerSpace] UNIQUE NONCLUSTERED ([Name] ASC, [SpaceId] ASC)
GO
CREATE TABLE [PlatformHub].[ProjectTemplateVariableSet] (
    [Id] [nvarchar](237) NOT NULL CONSTRAINT [PK_ProjectTemplateVariableSet_Id] PRIMARY KEY CLUSTERED,
    [ProjectTemplateSlug] [nvarchar](210) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [Version] [int] NOT NULL CONSTRAINT [DF_ProjectTemplateVariableSet_Version] DEFAULT (0),
    [DataVersion] [rowversion] NOT NULL,
    [LastModified] [datetimeoffset] NOT NULL,
    CONSTRAINT IX_ProjectTemplateVariableSet_ProjectTemplateSlug UNIQUE NONCLUSTERED (ProjectTemplateSlug)
)
GO
ALTER TABLE [Executions].[TaskLogState] ADD [SensitiveValueMaskerState] varbinary(max) NULL
GO
ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState_WriteEventArgs_SensitiveValueMaskerStateId];
GO
DROP TABLE [Executions].[DeferredActionArgs_WriteEventArgs];
GO
DROP TABLE [Executions].[SensitiveValueMaskerState_WriteEventArgs];
GO
DROP TABLE [Executions].[WriteEventArgs];
GO
DROP TABLE [Executions].[SensitiveDataMaskState_WriteEventArgs];
GO
DROP INDEX [IX_TaskLogState_SensitiveValueMaskerStateId] ON [Executions].[TaskLogState];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[TaskLogState]') AND [c].[name] = N'SensitiveValueMaskerStateId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[TaskLogState] DROP COLUMN [SensitiveValueMaskerStateId];
GO
ALTER TABLE [Executions].[TaskLogState] ALTER COLUMN [SensitiveValueMaskerState] VARBINARY(MAX) NOT NULL;
GO
ALTER TABLE [dbo].[VariableSet] ADD
    [ProcessTemplateSlug] NVARCHAR(255) NULL,
    [ProcessTemplateVersion] NVARCHAR(255) NULL;

CREATE NONCLUSTERED INDEX [IX_VariableSet_ProcessTemplateSlug_ProcessTemplateVersion_SpaceId] ON [dbo].[VariableSet]
(
    [ProcessTemplateSlug] ASC,
    [ProcessTemplateVersion] DESC,
	[SpaceId] ASC
)
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [AuthenticationMethod] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [AuthenticationType] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [NewActionDispatcherExecutionId] uniqueidentifier NULL;
GO
CREATE INDEX [IX_StepExecutionBase_NewActionDispatcherExecutionId] ON [Executions].[StepExecutionBase] ([NewActionDispatcherExecutionId]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_BaseDispatcherExecution_NewActionDispatcherExecutionId] FOREIGN KEY ([NewActionDispatcherExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]);
GO
CREATE TABLE [dbo].[TenantMissingVariablesCompleteness] (
                [Id] INT IDENTITY(1,1) NOT NULL,
                [TenantId] NVARCHAR(50) NOT NULL,
                [ProjectId] NVARCHAR(50) NOT NULL,
                [SpaceId] NVARCHAR(50) NOT NULL,
                [LastModified] DATETIMEOFFSET(7) NOT NULL,
                [DataVersion] ROWVERSION NOT NULL,
                CONSTRAINT [PK_TenantMissingVariablesCompleteness] PRIMARY KEY CLUSTERED ([Id] ASC),
                CONSTRAINT [UQ_TenantMissingVariablesCompletenessUnique] UNIQUE NONCLUSTERED
                (
                    [TenantId] ASC,
                    [ProjectId] ASC
                )
            )

            CREATE TABLE [dbo].[TenantMissingVariablesReadModel] (
                [Id] INT IDENTITY(1,1) NOT NULL,
                [TenantId] NVARCHAR(50) NOT NULL,
                [ProjectId] NVARCHAR(50) NOT NULL,
                [VariableTemplateId] NVARCHAR(50) NOT NULL,
                [LibraryVariableSetId] NVARCHAR(50) NULL,
                [OwnerType] VARCHAR(20) NOT NULL,
                [SpaceId] NVARCHAR(50) NOT NULL,
                [LastModified] DATETIMEOFFSET(7) NOT NULL,
                [DataVersion] ROWVERSION NOT NULL,
                CONSTRAINT [PK_TenantMissingVariablesReadModel] PRIMARY KEY CLUSTERED ([Id] ASC),
                CONSTRAINT [UQ_TenantMissingVariablesReadModelUnique] UNIQUE NONCLUSTERED
                (
                    [TenantId] ASC,
                    [ProjectId] ASC,
                    [LibraryVariableSetId] ASC,
                    [VariableTemplateId] ASC
                )
            )

            CREATE TABLE [dbo].[TenantMissingVariablesEnvironment] (
                [TenantMissingVariablesReadModelId] INT NOT NULL,
                [EnvironmentId] NVARCHAR(50) NOT NULL,
                CONSTRAINT [PK_TenantMissingVariablesEnvironment] PRIMARY KEY CLUSTERED
                (
                    [TenantMissingVariablesReadModelId] ASC,
                    [EnvironmentId] ASC
                ),
                CONSTRAINT [FK_TenantMissingVariablesEnvironment_TenantMissingVariablesReadModel] FOREIGN KEY ([TenantMissingVariablesReadModelId])
                REFERENCES [dbo].[TenantMissingVariablesReadModel] ([Id])
            )
GO
CREATE TABLE [dbo].[ActiveGrpcStreamConnection]
(
    [Id] NVARCHAR(50) NOT NULL,
    [Type] NVARCHAR(400) NOT NULL,
    [LastSeen] [datetimeoffset](7) NOT NULL
)
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD CONSTRAINT [PK_ActiveGrpcStreamConnection_Id] PRIMARY KEY CLUSTERED ([Id], [Type])
GO
CREATE NONCLUSTERED INDEX [IX_ActiveGrpcStreamConnection_LastSeen] ON [dbo].[ActiveGrpcStreamConnection]
(
    [LastSeen] ASC
)
GO
DROP INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask];

CREATE NONCLUSTERED INDEX [IX_ServerTask_TaskQueue_PopTask] ON [dbo].[ServerTask]
(
    -- The query primarily filters on State (looking for 'Queued') so it's crucial to start the index with this
    [State],
    -- The query sorts by Weight (descending) then QueueTime. The sort can be avoided entirely by storing the index in that order
    [Weight] DESC,
    [QueueTime] ASC
)
INCLUDE
(
    -- Include the rest of the columns included in the filter after the sort columns so we can narrow down the
    -- set of rows as much as possible before performing the key lookup (i.e. loading the rest of the columns)
    [SpaceId],
    [ConcurrencyTag],
    [ServerNodeId]
)
GO
ALTER TABLE [dbo].[ArgoCDGateway] ALTER COLUMN [InstallDetails_HelmChartVersion] NVARCHAR(100) NULL
GO
ALTER TABLE [dbo].[ArgoCDGateway] ALTER COLUMN [InstallDetails_HelmReleaseName] NVARCHAR(53) NULL
GO
ALTER TABLE [dbo].[ArgoCDGateway] ALTER COLUMN [InstallDetails_KubernetesNamespace] NVARCHAR(253) NULL
GO
CREATE TABLE [PlatformHub].[ProjectTemplateShare] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProjectTemplateShare_Id] PRIMARY KEY CLUSTERED,
    [ProjectTemplateSlug] [nvarchar](210) NOT NULL,
    [SharedToAllSpaces] [bit] NOT NULL,
    [DataVersion] [rowversion] NOT NULL,
    [LastModified] [datetimeoffset] NOT NULL,
    CONSTRAINT UQ_ProjectTemplateShareUniquePerProjectTemplateSlug UNIQUE NONCLUSTERED (ProjectTemplateSlug)
)
GO
CREATE TABLE [PlatformHub].[ProjectTemplateShareSpace] (
    [ProjectTemplateShareId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    CONSTRAINT [PK_ProjectTemplateShareSpace] PRIMARY KEY CLUSTERED ([ProjectTemplateShareId], [SpaceId]),
    CONSTRAINT [FK_ProjectTemplateShareSpace_ProjectTemplateShare] FOREIGN KEY ([ProjectTemplateShareId])
        REFERENCES [PlatformHub].[ProjectTemplateShare]([Id]) ON DELETE CASCADE
)
GO
CREATE NONCLUSTERED INDEX [IX_ProjectTemplateShareSpace_SpaceId]
ON [PlatformHub].[ProjectTemplateShareSpace]([SpaceId])
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ProcessStepExecution_OctoParallel] varbinary(max) NULL;
GO
ALTER TABLE [Executions].[MachineExecution] ADD [ProcessStepExecutionId] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId];
GO
DROP TABLE [Executions].[MachineExecutionParallelSlot];
GO
DROP TABLE [Executions].[PlannedExecution_MachineExecution];
GO
DROP TABLE [Executions].[ParallelMachineExecution];
GO
DROP INDEX [IX_StepExecutionBase_ParallelMachineExecutionId] ON [Executions].[StepExecutionBase];
GO
DROP INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ParallelMachineExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ParallelMachineExecutionId];
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ParallelMachineExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [ParallelMachineExecutionId];
GO
CREATE INDEX [IX_MachineExecution_ProcessStepExecutionId] ON [Executions].[MachineExecution] ([ProcessStepExecutionId]);
GO
ALTER TABLE [Executions].[MachineExecution] ADD CONSTRAINT [FK_MachineExecution_StepExecutionBase_ProcessStepExecutionId] FOREIGN KEY ([ProcessStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);
GO
ALTER TABLE [dbo].[Interruption]
ADD [ExternalId] NVARCHAR(50) NULL
GO
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [PolicyVersionId] [nvarchar](50) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_PolicyVersionId] DEFAULT ''
GO
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP CONSTRAINT [DF_EvaluatedCompliancePolicyRule_PolicyVersionId];
GO
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Name];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Slug];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [GitRef];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [GitCommit];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Conditions];

ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP CONSTRAINT IF EXISTS [DF_EvaluatedCompliancePolicyRule_Version];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Version];
GO
EXEC sp_rename N'[Executions].[BaseInterruptionCreationExecution].[SourceInterruptionId]', N'ExternalInterruptionId', N'COLUMN';
GO
EXEC sp_rename 'Approval.Description', 'Notes'
GO
ALTER TABLE [dbo].[Approval] add Status [nvarchar](10) NOT NULL;
GO
DROP INDEX [UQ_ApprovalUserServerTaskApproval] ON [dbo].[Approval]
GO
ALTER TABLE [dbo].[Approval] ALTER COLUMN Notes NVARCHAR(MAX) NOT NULL
GO
ALTER TABLE [dbo].[Approval] ALTER COLUMN UserId NVARCHAR(50) NOT NULL
GO
ALTER TABLE [dbo].[Approval] ADD CONSTRAINT [UQ_ApprovalUserServerTaskApproval] UNIQUE NONCLUSTERED ([UserId], [ServerTaskApprovalId])
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] DROP CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] DROP CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] DROP CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseInterruptionExecution_InterruptionExecutionId];
GO
DROP TABLE [Executions].[BaseInterruptionExecution];
GO
CREATE TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ExternalInterruptionId] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseGuidanceInterruptionCreationExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[BaseWaitForGuidanceInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWaitForGuidanceInterruptionExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[BaseGuidanceInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ExecutionErrorId] uniqueidentifier NOT NULL,
    [IsInterruptionOutcomeRetryExecution] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [InterruptionCreationExecutionId] uniqueidentifier NULL,
    [WaitForInterruptionExecutionId] uniqueidentifier NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseGuidanceInterruptionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseGuidanceInterruptionExecution_BaseGuidanceInterruptionCreationExecution_InterruptionCreationExecutionId] FOREIGN KEY ([InterruptionCreationExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionCreationExecution] ([Id]),
    CONSTRAINT [FK_BaseGuidanceInterruptionExecution_BaseWaitForGuidanceInterruptionExecution_WaitForInterruptionExecutionId] FOREIGN KEY ([WaitForInterruptionExecutionId]) REFERENCES [Executions].[BaseWaitForGuidanceInterruptionExecution] ([Id]),
    CONSTRAINT [FK_BaseGuidanceInterruptionExecution_KnownExecutionError_ExecutionErrorId] FOREIGN KEY ([ExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id])
);
GO
CREATE INDEX [IX_BaseGuidanceInterruptionCreationExecution_ProcessExecutionId] ON [Executions].[BaseGuidanceInterruptionCreationExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseGuidanceInterruptionExecution_ExecutionErrorId] ON [Executions].[BaseGuidanceInterruptionExecution] ([ExecutionErrorId]);
GO
CREATE INDEX [IX_BaseGuidanceInterruptionExecution_InterruptionCreationExecutionId] ON [Executions].[BaseGuidanceInterruptionExecution] ([InterruptionCreationExecutionId]);
GO
CREATE INDEX [IX_BaseGuidanceInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseGuidanceInterruptionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseGuidanceInterruptionExecution_WaitForInterruptionExecutionId] ON [Executions].[BaseGuidanceInterruptionExecution] ([WaitForInterruptionExecutionId]);
GO
CREATE INDEX [IX_BaseWaitForGuidanceInterruptionExecution_ProcessExecutionId] ON [Executions].[BaseWaitForGuidanceInterruptionExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[GuidanceForActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForActionDispatcherExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForActionResumptionExecution] ADD CONSTRAINT [FK_GuidanceForActionResumptionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForMachineRetentionExecution] ADD CONSTRAINT [FK_GuidanceForMachineRetentionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);
GO
ALTER TABLE [Executions].[GuidanceForNewActionDispatcherExecution] ADD CONSTRAINT [FK_GuidanceForNewActionDispatcherExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]);
GO
ALTER TABLE [dbo].[ServerTask]
ADD [ExternalId] UNIQUEIDENTIFIER NULL;
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [SyncRevision] NVARCHAR(200) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [Index] int NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Index] int NOT NULL
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseGuidanceInterruptionExecution]') AND [c].[name] = N'IsInterruptionOutcomeRetryExecution');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] DROP COLUMN [IsInterruptionOutcomeRetryExecution];
GO
ALTER TABLE [Executions].[BaseWaitForGuidanceInterruptionExecution] ADD [Outcome] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] ADD [Result] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] ADD [CreatedInterruptionId] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Name] NVARCHAR(200) NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource] DROP CONSTRAINT [PK_ArgoCDApplicationSource_Id]
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD CONSTRAINT PK_ArgoCDApplicationSource_ArgoCDApplicationId_Index PRIMARY KEY CLUSTERED ([ArgoCDApplicationId], [Index]);
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [Id];
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [LastModified];
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [DataVersion];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseGuidanceInterruptionCreationExecution]') AND [c].[name] = N'ExternalInterruptionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] DROP COLUMN [ExternalInterruptionId];
GO
ALTER TABLE [Executions].[BaseGuidanceInterruptionExecution] ADD [ExternalInterruptionId] nvarchar(max) NOT NULL CONSTRAINT DF_BaseGuidanceInterruptionExecution_ExternalInterruptionId DEFAULT N'';
GO
ALTER TABLE [Executions].[BaseGuidanceInterruptionCreationExecution] ADD [ShouldWait] bit NOT NULL CONSTRAINT DF_BaseGuidanceInterruptionCreationExecution_ShouldWait DEFAULT CAST(0 AS bit);
GO
CREATE TABLE [Executions].[BaseCommandExecution] (
[Id] uniqueidentifier NOT NULL,
[DataVersion] rowversion NOT NULL,
[Discriminator] nvarchar(34) NOT NULL,
[ProcessExecutionId] nvarchar(450) NOT NULL,
[CalamariExecutionId] nvarchar(450) NULL,
[IsCompleted] bit NOT NULL,
CONSTRAINT [PK_BaseCommandExecution] PRIMARY KEY ([Id]),
CONSTRAINT [FK_BaseCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id])
);
GO
ALTER TABLE [Executions].[ActionExecutorExecution] DROP CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId];
GO
DROP TABLE [Executions].[BaseCalamariCommandExecution];
GO
EXEC sp_rename N'[Executions].[ActionExecutorExecution].[CalamariCommandExecutionId]', N'CommandExecutionId', N'COLUMN';
GO
EXEC sp_rename N'[Executions].[ActionExecutorExecution].[IX_ActionExecutorExecution_CalamariCommandExecutionId]', N'IX_ActionExecutorExecution_CommandExecutionId', N'INDEX';
GO
CREATE INDEX [IX_BaseCommandExecution_CalamariExecutionId] ON [Executions].[BaseCommandExecution] ([CalamariExecutionId]);
GO
CREATE INDEX [IX_BaseCommandExecution_ProcessExecutionId] ON [Executions].[BaseCommandExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[ActionExecutorExecution] ADD CONSTRAINT [FK_ActionExecutorExecution_BaseCommandExecution_CommandExecutionId] FOREIGN KEY ([CommandExecutionId]) REFERENCES [Executions].[BaseCommandExecution] ([Id]);
GO
ALTER TABLE [dbo].[ApprovalPolicy] ADD MinimumApproversRequired INT NOT NULL CONSTRAINT [DF_ApprovalPolicy_MinimumApproversRequired] DEFAULT 2;
GO
CREATE TABLE [dbo].[ProjectLibraryVariableSet] (
    [ProjectId]              NVARCHAR (50)  NOT NULL,
    [LibraryVariableSetId]   NVARCHAR (50)  NOT NULL,
    CONSTRAINT [PK_ProjectLibraryVariableSet] PRIMARY KEY CLUSTERED ([ProjectId], [LibraryVariableSetId])
)
GO
ALTER TABLE [dbo].[ProjectLibraryVariableSet]
ADD CONSTRAINT [FK_ProjectLibraryVariableSet_ProjectId]
    FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id])
GO
ALTER TABLE [dbo].[ProjectLibraryVariableSet]
ADD CONSTRAINT [FK_ProjectLibraryVariableSet_LibraryVariableSetId]
    FOREIGN KEY ([LibraryVariableSetId]) REFERENCES [dbo].[LibraryVariableSet] ([Id])
GO
ALTER TABLE [dbo].[Project] DROP COLUMN [IncludedLibraryVariableSetIds]
GO
ALTER TABLE [dbo].[ServerTask] DROP CONSTRAINT IF EXISTS [DF_ServerTask_ServerTaskType]
ALTER TABLE [dbo].[ServerTask] DROP COLUMN [ServerTaskType]
GO
DROP INDEX [IX_ScriptExecution_CalamariExecutionId] ON [Executions].[ScriptExecution];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'CalamariExecutionPhase');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [CalamariExecutionPhase] nvarchar(max) NULL;
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'CalamariExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [CalamariExecutionId] nvarchar(450) NULL;
GO
CREATE UNIQUE INDEX [IX_ScriptExecution_CalamariExecutionId] ON [Executions].[ScriptExecution] ([CalamariExecutionId]) WHERE [CalamariExecutionId] IS NOT NULL;
GO
Alter TABLE [dbo].[ArgoCDApplication]
    DROP CONSTRAINT [FK_ArgoCDApplication_ArgoCDGatewayId]
GO
Alter TABLE [dbo].[ArgoCDApplication]
    ADD CONSTRAINT [FK_ArgoCDApplication_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id])
GO
ALTER TABLE [Executions].[BaseCommandExecution] ADD [Command] varbinary(max) NULL;
GO
ALTER TABLE [Executions].[BaseCommandExecution] ADD [ScriptExecutionId] nvarchar(450) NULL;
GO
CREATE INDEX [IX_BaseCommandExecution_ScriptExecutionId] ON [Executions].[BaseCommandExecution] ([ScriptExecutionId]);
GO
ALTER TABLE [Executions].[BaseCommandExecution] ADD CONSTRAINT [FK_BaseCommandExecution_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [Executions].[ScriptExecution] ([Id]);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ServerActionHandlerExecution]') AND [c].[name] = N'Discriminator');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ServerActionHandlerExecution] ALTER COLUMN [Discriminator] nvarchar(55) NOT NULL;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [CreateChildDeploymentExecutionId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [ExternalId] uniqueidentifier NULL;
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [WaitForChildDeploymentExecutionId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[BaseCreateChildDeploymentExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ShouldDeploy] bit NULL,
    [ShouldWait] bit NOT NULL,
    [ChildServerTaskId] nvarchar(max) NULL,
    [DeploymentId] nvarchar(max) NULL,
    [ReleaseDescription] nvarchar(max) NULL,
    [ChildDeploymentWebUrl] nvarchar(max) NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseCreateChildDeploymentExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[BaseWaitForChildDeploymentExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [DeploymentOutcome] nvarchar(max) NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWaitForChildDeploymentExecution] PRIMARY KEY ([Id])
);
GO
CREATE INDEX [IX_ServerActionHandlerExecution_CreateChildDeploymentExecutionId] ON [Executions].[ServerActionHandlerExecution] ([CreateChildDeploymentExecutionId]);
GO
CREATE INDEX [IX_ServerActionHandlerExecution_WaitForChildDeploymentExecutionId] ON [Executions].[ServerActionHandlerExecution] ([WaitForChildDeploymentExecutionId]);
GO
CREATE INDEX [IX_BaseCreateChildDeploymentExecution_ProcessExecutionId] ON [Executions].[BaseCreateChildDeploymentExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_BaseWaitForChildDeploymentExecution_ProcessExecutionId] ON [Executions].[BaseWaitForChildDeploymentExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseCreateChildDeploymentExecution_CreateChildDeploymentExecutionId] FOREIGN KEY ([CreateChildDeploymentExecutionId]) REFERENCES [Executions].[BaseCreateChildDeploymentExecution] ([Id]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForChildDeploymentExecution_WaitForChildDeploymentExecutionId] FOREIGN KEY ([WaitForChildDeploymentExecutionId]) REFERENCES [Executions].[BaseWaitForChildDeploymentExecution] ([Id]);
GO
ALTER TABLE [dbo].[OctopusServerNodeStatus]
ADD [ServiceMode] NVARCHAR(50) NOT NULL CONSTRAINT DF_OctopusServerNodeStatus_ServiceMode DEFAULT 'Unknown';
GO
ALTER TABLE [dbo].[FeatureToggle] ADD [Created] DATETIMEOFFSET(7) NULL
GO
ALTER TABLE [dbo].[FeatureToggle] ALTER COLUMN [Created] DATETIMEOFFSET(7) NOT NULL
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment] ADD [Created] DATETIMEOFFSET(7) NULL
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment] ALTER COLUMN [Created] DATETIMEOFFSET(7) NOT NULL
GO
DROP TABLE IF EXISTS [dbo].[TenantMissingVariablesEnvironment];
            DROP TABLE IF EXISTS [dbo].[TenantMissingVariablesReadModel];
            DROP TABLE IF EXISTS [dbo].[TenantMissingVariablesCompleteness];
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'CurrentPhase');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [CurrentPhase];
GO
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [DependenciesRequiredByActionBeforeLeasing];
ALTER TABLE [Executions].[StepExecutionBase] ADD [ExecutionsOctoParallel] varbinary(max) NULL;
GO
CREATE TABLE [Executions].[PackageAcquisitionSinglePackageExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [AcquisitionTaskPlanExecutionId] nvarchar(max) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageAcquisitionSinglePackageExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[GuidanceForPackageAcquisitionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [ExecutionId] nvarchar(450) NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_GuidanceForPackageAcquisitionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForPackageAcquisitionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForPackageAcquisitionExecution_PackageAcquisitionSinglePackageExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[PackageAcquisitionSinglePackageExecution] ([Id])
);
GO
CREATE TABLE [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForPackageAcquisitionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForPackageAcquisitionExecution_GuidanceForPackageAcquisitionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForPackageAcquisitionExecution] ([Id])
);
GO
CREATE TABLE [Executions].[OctoParallelForPackageAcquisitionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [AcquisitionTaskPlanExecutionId] nvarchar(max) NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_OctoParallelForPackageAcquisitionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_OctoParallelForPackageAcquisitionExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]),
    CONSTRAINT [FK_OctoParallelForPackageAcquisitionExecution_TransientErrorDetectionForPackageAcquisitionExecution_TransientErrorDetectionExeId] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] ([Id])
);
GO
CREATE INDEX [IX_GuidanceForPackageAcquisitionExecution_ExecutionId] ON [Executions].[GuidanceForPackageAcquisitionExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_GuidanceForPackageAcquisitionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForPackageAcquisitionExecution] ([InterruptionExecutionId]);
GO
CREATE INDEX [IX_GuidanceForPackageAcquisitionExecution_ProcessExecutionId] ON [Executions].[GuidanceForPackageAcquisitionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForPackageAcquisitionExecution_PackageAcquisitionExecutionId] ON [Executions].[OctoParallelForPackageAcquisitionExecution] ([PackageAcquisitionExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForPackageAcquisitionExecution_ProcessExecutionId] ON [Executions].[OctoParallelForPackageAcquisitionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForPackageAcquisitionExecution_TransientErrorDetectionExecutionId] ON [Executions].[OctoParallelForPackageAcquisitionExecution] ([TransientErrorDetectionExecutionId]);
GO
CREATE INDEX [IX_PackageAcquisitionSinglePackageExecution_ProcessExecutionId] ON [Executions].[PackageAcquisitionSinglePackageExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForPackageAcquisitionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForPackageAcquisitionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForPackageAcquisitionExecution] ([ProcessExecutionId]);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ServerActionHandlerExecution]') AND [c].[name] = N'Discriminator');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ServerActionHandlerExecution] ALTER COLUMN [Discriminator] nvarchar(55) NOT NULL;
GO
CREATE TABLE [dbo].[RegisteredSigningKey] (
                    [Id] [nvarchar](50) NOT NULL,
                    [PublicKey] [varbinary](max) NOT NULL,
                    [PrivateKey] [varbinary](max) NOT NULL,
                    [RegistrationId] [nvarchar](50) NULL,
                    [System] [nvarchar](50) NOT NULL,
                    [Created] [datetimeoffset](7) NOT NULL,
                    [Expired] [datetimeoffset](7) NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_RegisteredSigningKey_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
                )
GO
CREATE TABLE [dbo].[DeletedSpacesCleanup] (
    [Id] BIGINT NOT NULL,
    [Data] NVARCHAR(MAX) NOT NULL,
    CONSTRAINT [PK_DeletedSpacesCleanup] PRIMARY KEY CLUSTERED ([Id])
)
GO
CREATE TABLE [PlatformHub].[ProcessTemplateSensitiveParameterValue]
(
    [OclIdentifier] [uniqueidentifier] NOT NULL CONSTRAINT [PK_ProcessTemplateSensitiveParameterValue_OclIdentifier] PRIMARY KEY CLUSTERED,
    [ProcessTemplateSlug] [nvarchar](255) NOT NULL,
    [Value] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
ALTER TABLE [PlatformHub].[ProcessTemplateSensitiveParameterValue]
    ADD CONSTRAINT [UQ_ProcessTemplateSensitiveParameterValue_Slug_OclIdentifier]
    UNIQUE([ProcessTemplateSlug], [OclIdentifier])
GO
ALTER TABLE [Executions].[BaseCommandExecution] ADD [ExecutingOperations] varbinary(max) NULL;
GO
ALTER TABLE [Executions].[BaseCommandExecution] ADD [FirstError] varbinary(max) NULL;
GO
ALTER TABLE [Executions].[BaseCommandExecution] ADD [OfflineDropBatch] varbinary(max) NULL;
GO
CREATE TABLE [Executions].[GitResourceMementoItem] (
    [Id] nvarchar(450) NOT NULL,
    [GitResourceIdentity] varbinary(max) NOT NULL,
    [StoredPackage] varbinary(max) NOT NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_GitResourceMementoItem] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GitResourceMementoItem_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE TABLE [Executions].[PackageMementoItem] (
    [Id] nvarchar(450) NOT NULL,
    [PackageIdentity] varbinary(max) NOT NULL,
    [StoredPackage] varbinary(max) NOT NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_PackageMementoItem] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PackageMementoItem_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE INDEX [IX_GitResourceMementoItem_PackageAcquisitionExecutionId] ON [Executions].[GitResourceMementoItem] ([PackageAcquisitionExecutionId]);
GO
CREATE INDEX [IX_GitResourceMementoItem_ProcessExecutionId] ON [Executions].[GitResourceMementoItem] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_PackageMementoItem_PackageAcquisitionExecutionId] ON [Executions].[PackageMementoItem] ([PackageAcquisitionExecutionId]);
GO
CREATE INDEX [IX_PackageMementoItem_ProcessExecutionId] ON [Executions].[PackageMementoItem] ([ProcessExecutionId]);
GO
EXEC sp_rename N'[Executions].[StepExecutionBase].[ExecutionsOctoParallel]', N'ExecutionsOctoParallelForSinglePackageExecutions', N'COLUMN';
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ApplyRetentionStepExecution_OctoParallel] varbinary(max) NULL;
GO
CREATE TABLE [Executions].[CollectOfflineDropAsArtifactExecution] (
    [Id] nvarchar(450) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [StagingDirectory] nvarchar(max) NOT NULL,
    [ArtifactName] nvarchar(max) NOT NULL,
    [DeploymentTargetId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [CollectOfflineDropsAsArtifactStepExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_CollectOfflineDropAsArtifactExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_CollectOfflineDropAsArtifactExecution_StepExecutionBase_CollectOfflineDropsAsArtifactStepExecutionId] FOREIGN KEY ([CollectOfflineDropsAsArtifactStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE INDEX [IX_CollectOfflineDropAsArtifactExecution_CollectOfflineDropsAsArtifactStepExecutionId] ON [Executions].[CollectOfflineDropAsArtifactExecution] ([CollectOfflineDropsAsArtifactStepExecutionId]);
GO
CREATE INDEX [IX_CollectOfflineDropAsArtifactExecution_ProcessExecutionId] ON [Executions].[CollectOfflineDropAsArtifactExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [SourceType] NVARCHAR(50) NULL
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ExecutionsOctoParallelForReleasePackageLocks] varbinary(max) NULL;
GO
CREATE TABLE [Executions].[OctoParallelForReleasePackageLocksExecution] (
    [Id] nvarchar(450) NOT NULL,
    [ReleasePackageLockMachineExecutionId] nvarchar(max) NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageLocksStepExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_OctoParallelForReleasePackageLocksExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_OctoParallelForReleasePackageLocksExecution_StepExecutionBase_ReleasePackageLocksStepExecutionId] FOREIGN KEY ([ReleasePackageLocksStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE TABLE [Executions].[ReleasePackageLockMachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [StepExecutionId] nvarchar(max) NOT NULL,
    [ReleasePackageLockPlan] varbinary(max) NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageLocksStepExecutionId] nvarchar(450) NULL,
    CONSTRAINT [PK_ReleasePackageLockMachineExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ReleasePackageLockMachineExecution_StepExecutionBase_ReleasePackageLocksStepExecutionId] FOREIGN KEY ([ReleasePackageLocksStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);
GO
CREATE INDEX [IX_OctoParallelForReleasePackageLocksExecution_ProcessExecutionId] ON [Executions].[OctoParallelForReleasePackageLocksExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForReleasePackageLocksExecution_ReleasePackageLocksStepExecutionId] ON [Executions].[OctoParallelForReleasePackageLocksExecution] ([ReleasePackageLocksStepExecutionId]);
GO
CREATE INDEX [IX_ReleasePackageLockMachineExecution_ProcessExecutionId] ON [Executions].[ReleasePackageLockMachineExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ReleasePackageLockMachineExecution_ReleasePackageLocksStepExecutionId] ON [Executions].[ReleasePackageLockMachineExecution] ([ReleasePackageLocksStepExecutionId]);
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [DeploymentIdsToDelete] varbinary(max) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_DeploymentIdsToDelete DEFAULT 0x28B52FFD00581000005B5D010000;
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [DropLocationsToDelete] varbinary(max) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_DropLocationsToDelete DEFAULT 0x28B52FFD00581000005B5D010000;
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [FirstOfflineDropDeletionError] varbinary(max) NULL;
GO
ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [ProjectExecutionsDirectory] nvarchar(max) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_ProjectExecutionsDirectory DEFAULT N'';
GO
CREATE TABLE [dbo].[RunbookTag] (
                    [RunbookId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    CONSTRAINT [PK_RunbookTag] PRIMARY KEY CLUSTERED
                    (
                        [RunbookId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_RunbookTag_Runbook] FOREIGN KEY ([RunbookId])
                        REFERENCES [dbo].[Runbook] ([Id])
                )
GO
CREATE INDEX [IX_RunbookTag_RunbookId] ON [dbo].[RunbookTag]
                (
                    [RunbookId] ASC
                )

                CREATE INDEX [IX_RunbookTag_TagId] ON [dbo].[RunbookTag]
                (
                    [TagId] ASC
                )
GO
ALTER TABLE dbo.[Artifact] ADD [ContentAttachmentKey] NVARCHAR(50) NULL
GO
ALTER TABLE dbo.[Artifact] ALTER COLUMN [ContentAttachmentKey] NVARCHAR(50) NOT NULL
GO
CREATE INDEX [IX_Artifact_ContentAttachmentKey] ON dbo.[Artifact] ([ContentAttachmentKey])
GO
CREATE TABLE [dbo].[ConnectionAgentRegistration](
                    [Id] [nvarchar](50) NOT NULL,
                    [AgentIdValue] [nvarchar](200) NOT NULL,
                    [PublicKey] [nvarchar](max) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    CONSTRAINT [PK_ConnectionAgentRegistration_Id] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [UQ_AgentIdValueUnique] UNIQUE
                    (
                        [AgentIdValue] ASC
                    )
                )
GO
CREATE TABLE [dbo].[TargetTag] (
                    [MachineId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    [TagName] [nvarchar](2000) NOT NULL,
                    CONSTRAINT [PK_TargetTag] PRIMARY KEY CLUSTERED
                    (
                        [MachineId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_TargetTag_Machine] FOREIGN KEY ([MachineId])
                        REFERENCES [dbo].[Machine] ([Id])
                )
GO
CREATE INDEX [IX_TargetTag_MachineId] ON [dbo].[TargetTag]
                (
                    [MachineId] ASC
                )

                CREATE INDEX [IX_TargetTag_TagId] ON [dbo].[TargetTag]
                (
                    [TagId] ASC
                )
GO
create table NSB.[CoreEndpoint_DataBusRetentionJobSaga](
            Id uniqueidentifier not null,
            Metadata nvarchar(max) not null,
            Data nvarchar(max) not null,
            PersistenceVersion varchar(23) not null,
            SagaTypeVersion varchar(23) not null,
            Concurrency int not null,
            Correlation_DataBusRetentionJobId uniqueidentifier,
            CONSTRAINT [PK_DataBusRetentionJobSaga] PRIMARY KEY ([Id])
        )
GO
create unique index IX_NSB_CoreEndpoint_DataBusRetentionJobSaga_Correlation_DataBusRetentionJobId
on NSB.[CoreEndpoint_DataBusRetentionJobSaga] (Correlation_DataBusRetentionJobId)
include ([Id]
,[Metadata]
,[Data]
,[PersistenceVersion]
,[SagaTypeVersion]
,[Concurrency]);
GO
ALTER TABLE [dbo].[TagSet]
                ADD [IsSystem] BIT NOT NULL CONSTRAINT DF_TagSet_IsSystem DEFAULT 0
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageRetentionExecutionId] nvarchar(450) NULL;
GO
CREATE TABLE [Executions].[PackageRetentionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [ProcessExecutionId] nvarchar(max) NOT NULL,
    [StepExecutionId] nvarchar(max) NOT NULL,
    [PlannedStep] varbinary(max) NOT NULL,
    [OctoParallelForRetention] varbinary(max) NULL,
    [DataVersion] rowversion NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageRetentionExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[PackageRetentionOnMachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageRetentionOnMachineExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[GuidanceForPackageRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ActionName] nvarchar(max) NOT NULL,
    [ActionIsRequiredToRun] bit NOT NULL,
    [ExecutionId] nvarchar(450) NULL,
    [IsGuidanceEnabled] bit NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [RelatedDocumentIds] nvarchar(max) NOT NULL,
    [InterruptionExecutionId] uniqueidentifier NULL,
    [RetryCount] int NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_GuidanceForPackageRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_GuidanceForPackageRetentionExecution_BaseGuidanceInterruptionExecution_InterruptionExecutionId] FOREIGN KEY ([InterruptionExecutionId]) REFERENCES [Executions].[BaseGuidanceInterruptionExecution] ([Id]),
    CONSTRAINT [FK_GuidanceForPackageRetentionExecution_PackageRetentionOnMachineExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[PackageRetentionOnMachineExecution] ([Id])
);
GO
CREATE TABLE [Executions].[TransientErrorDetectionForPackageRetentionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    [ExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_TransientErrorDetectionForPackageRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TransientErrorDetectionForPackageRetentionExecution_GuidanceForPackageRetentionExecution_ExecutionId] FOREIGN KEY ([ExecutionId]) REFERENCES [Executions].[GuidanceForPackageRetentionExecution] ([Id])
);
GO
CREATE TABLE [Executions].[OctoParallelForPackageRetentionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [TransientErrorDetectionExecutionId] uniqueidentifier NULL,
    [IdempotentCalamariCommand] varbinary(max) NOT NULL,
    [PackageRetentionExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_OctoParallelForPackageRetentionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_OctoParallelForPackageRetentionExecution_PackageRetentionExecution_PackageRetentionExecutionId] FOREIGN KEY ([PackageRetentionExecutionId]) REFERENCES [Executions].[PackageRetentionExecution] ([Id]),
    CONSTRAINT [FK_OctoParallelForPackageRetentionExecution_TransientErrorDetectionExecution] FOREIGN KEY ([TransientErrorDetectionExecutionId]) REFERENCES [Executions].[TransientErrorDetectionForPackageRetentionExecution] ([Id])
);
GO
CREATE INDEX [IX_StepExecutionBase_PackageRetentionExecutionId] ON [Executions].[StepExecutionBase] ([PackageRetentionExecutionId]);
GO
CREATE INDEX [IX_GuidanceForPackageRetentionExecution_ExecutionId] ON [Executions].[GuidanceForPackageRetentionExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_GuidanceForPackageRetentionExecution_InterruptionExecutionId] ON [Executions].[GuidanceForPackageRetentionExecution] ([InterruptionExecutionId]);
GO
CREATE INDEX [IX_GuidanceForPackageRetentionExecution_ProcessExecutionId] ON [Executions].[GuidanceForPackageRetentionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForPackageRetentionExecution_PackageRetentionExecutionId] ON [Executions].[OctoParallelForPackageRetentionExecution] ([PackageRetentionExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForPackageRetentionExecution_ProcessExecutionId] ON [Executions].[OctoParallelForPackageRetentionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_OctoParallelForPackageRetentionExecution_TransientErrorDetectionExecutionId] ON [Executions].[OctoParallelForPackageRetentionExecution] ([TransientErrorDetectionExecutionId]);
GO
CREATE INDEX [IX_PackageRetentionOnMachineExecution_ProcessExecutionId] ON [Executions].[PackageRetentionOnMachineExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForPackageRetentionExecution_ExecutionId] ON [Executions].[TransientErrorDetectionForPackageRetentionExecution] ([ExecutionId]);
GO
CREATE INDEX [IX_TransientErrorDetectionForPackageRetentionExecution_ProcessExecutionId] ON [Executions].[TransientErrorDetectionForPackageRetentionExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_PackageRetentionExecution_PackageRetentionExecutionId] FOREIGN KEY ([PackageRetentionExecutionId]) REFERENCES [Executions].[PackageRetentionExecution] ([Id]);
GO
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(450) NOT NULL;
GO
CREATE INDEX [IX_ScriptExecution_ProcessExecutionId] ON [Executions].[ScriptExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_CalamariExecution_ProcessExecutionId] ON [Executions].[CalamariExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_AcquisitionTaskPlanExecution_ProcessExecutionId] ON [Executions].[AcquisitionTaskPlanExecution] ([ProcessExecutionId]);
GO
CREATE TABLE [dbo].[PkceCodeVerifier] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_PkceCodeVerifier_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL,
    [UserSessionId] [nvarchar](50) NOT NULL,
    [CodeVerifier] [nvarchar](255) NOT NULL,
    [AuthorizationServer] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[PkceCodeVerifier] ADD CONSTRAINT [UQ_OnePkceCodeVerifierPerUserSessionAndAuthorizationServer] UNIQUE NONCLUSTERED
(
	[UserSessionId] ASC, [AuthorizationServer] ASC
)

ALTER TABLE [dbo].[PkceCodeVerifier] WITH CHECK ADD CONSTRAINT [FK_PkceCodeVerifier_UserSessionId] FOREIGN KEY([UserSessionId])
REFERENCES [dbo].[UserSession] ([Id])
GO
CREATE TABLE [Executions].[ReleasePackageWorkersExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [ReleasePackageLocksOnWorkersOctoParallel] varbinary(max) NULL,
    [DischargePackageWorkersOctoParallel] varbinary(max) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ReleasePackageWorkersExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[DischargePackageWorkerExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [LeasePoolId] nvarchar(max) NOT NULL,
    [LeaseId] nvarchar(max) NOT NULL,
    [WorkerId] nvarchar(max) NOT NULL,
    [Succeeded] bit NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageWorkersExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_DischargePackageWorkerExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_DischargePackageWorkerExecution_ReleasePackageWorkersExecution_ReleasePackageWorkersExecutionId] FOREIGN KEY ([ReleasePackageWorkersExecutionId]) REFERENCES [Executions].[ReleasePackageWorkersExecution] ([Id])
);
GO
CREATE TABLE [Executions].[FinalizeProcessExecutionInvocationExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [CompletionType] nvarchar(max) NOT NULL,
    [ErrorId] uniqueidentifier NULL,
    [ReleasePackageWorkersExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_FinalizeProcessExecutionInvocationExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_FinalizeProcessExecutionInvocationExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]),
    CONSTRAINT [FK_FinalizeProcessExecutionInvocationExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]),
    CONSTRAINT [FK_FinalizeProcessExecutionInvocationExecution_ReleasePackageWorkersExecution_ReleasePackageWorkersExecutionId] FOREIGN KEY ([ReleasePackageWorkersExecutionId]) REFERENCES [Executions].[ReleasePackageWorkersExecution] ([Id])
);
GO
CREATE TABLE [Executions].[ReleasePackageLocksOnPackageWorkerExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [WorkerId] nvarchar(max) NOT NULL,
    [Succeeded] bit NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageWorkersExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ReleasePackageLocksOnPackageWorkerExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ReleasePackageLocksOnPackageWorkerExecution_ReleasePackageWorkersExecution_ReleasePackageWorkersExecutionId] FOREIGN KEY ([ReleasePackageWorkersExecutionId]) REFERENCES [Executions].[ReleasePackageWorkersExecution] ([Id])
);
GO
CREATE INDEX [IX_DischargePackageWorkerExecution_ProcessExecutionId] ON [Executions].[DischargePackageWorkerExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_DischargePackageWorkerExecution_ReleasePackageWorkersExecutionId] ON [Executions].[DischargePackageWorkerExecution] ([ReleasePackageWorkersExecutionId]);
GO
CREATE INDEX [IX_FinalizeProcessExecutionInvocationExecution_ErrorId] ON [Executions].[FinalizeProcessExecutionInvocationExecution] ([ErrorId]);
GO
CREATE UNIQUE INDEX [IX_FinalizeProcessExecutionInvocationExecution_ProcessExecutionId] ON [Executions].[FinalizeProcessExecutionInvocationExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_FinalizeProcessExecutionInvocationExecution_ReleasePackageWorkersExecutionId] ON [Executions].[FinalizeProcessExecutionInvocationExecution] ([ReleasePackageWorkersExecutionId]);
GO
CREATE INDEX [IX_ReleasePackageLocksOnPackageWorkerExecution_ProcessExecutionId] ON [Executions].[ReleasePackageLocksOnPackageWorkerExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_ReleasePackageLocksOnPackageWorkerExecution_ReleasePackageWorkersExecutionId] ON [Executions].[ReleasePackageLocksOnPackageWorkerExecution] ([ReleasePackageWorkersExecutionId]);
GO
CREATE INDEX [IX_ReleasePackageWorkersExecution_ProcessExecutionId] ON [Executions].[ReleasePackageWorkersExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [dbo].[DeploymentFreezeOverride] DROP CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId]
GO
ALTER TABLE [dbo].[DeploymentFreezeOverride]  WITH CHECK ADD  CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId] FOREIGN KEY([DeploymentId])
REFERENCES [dbo].[Deployment] ([Id])
ALTER TABLE [dbo].[DeploymentFreezeOverride] CHECK CONSTRAINT [FK_DeploymentFreezeOverride_DeploymentId]
GO
CREATE TABLE [dbo].[ArgoCDApplicationSourceGitState] (
                    [ArgoCDApplicationId] [nvarchar](50) NOT NULL,
                    [ArgoCDApplicationSourceIndex] [int] NOT NULL,
                    [DeploymentId] [nvarchar](50) NOT NULL,
                    [CommitSha] [nvarchar](40) NOT NULL,
                    [ReplacedFiles] [nvarchar](max),
                    [PatchedFiles] [nvarchar](max),
                    [GitSyncStatus_StatusCode] [nvarchar](50) NOT NULL,
                    [GitSyncStatus_OctopusCommitSha] [nvarchar](40),
                    [GitSyncStatus_ArgoCDSyncRevision] [nvarchar](200),
                    CONSTRAINT PK_ArgoCDApplicationSourceGitState_ArgoCDApplicationId_ArgoCDApplicationSourceIndex PRIMARY KEY CLUSTERED ([ArgoCDApplicationId], [ArgoCDApplicationSourceIndex]),
                    CONSTRAINT [FK_ArgoCDApplicationSourceGitState_ArgoCDApplicationSource_ArgoCDApplicationId_ArgoCDApplicationSourceIndex] FOREIGN KEY ([ArgoCDApplicationId], [ArgoCDApplicationSourceIndex]) REFERENCES [dbo].[ArgoCDApplicationSource] ([ArgoCDApplicationId], [Index]),
                    CONSTRAINT [FK_ArgoCDApplicationSourceGitState_ArgoCDApplicationId] FOREIGN KEY ([ArgoCDApplicationId]) REFERENCES [dbo].[ArgoCDApplication] ([Id]),
                );
GO
CREATE TABLE [dbo].[FeatureToggleTenantTag]
                (
                    [FeatureToggleId]         [nvarchar](50)  NOT NULL,
                    [DeploymentEnvironmentId] [nvarchar](50)  NOT NULL,
                    [TagCanonicalId]          [nvarchar](110) NOT NULL,
                    CONSTRAINT [PK_FeatureToggleTenantTag]
                        PRIMARY KEY ([FeatureToggleId], [DeploymentEnvironmentId], [TagCanonicalId]),
                    CONSTRAINT [FK_FeatureToggleTenantTag_FeatureToggleEnvironment]
                        FOREIGN KEY ([FeatureToggleId], [DeploymentEnvironmentId])
                        REFERENCES [dbo].[FeatureToggleEnvironment] ([FeatureToggleId], [DeploymentEnvironmentId])
                )

                CREATE TABLE [dbo].[ExcludedFeatureToggleTenantTag]
                (
                    [FeatureToggleId]         [nvarchar](50)  NOT NULL,
                    [DeploymentEnvironmentId] [nvarchar](50)  NOT NULL,
                    [TagCanonicalId]          [nvarchar](110) NOT NULL,
                    CONSTRAINT [PK_ExcludedFeatureToggleTenantTag]
                        PRIMARY KEY ([FeatureToggleId], [DeploymentEnvironmentId], [TagCanonicalId]),
                    CONSTRAINT [FK_ExcludedFeatureToggleTenantTag_FeatureToggleEnvironment]
                        FOREIGN KEY ([FeatureToggleId], [DeploymentEnvironmentId])
                        REFERENCES [dbo].[FeatureToggleEnvironment] ([FeatureToggleId], [DeploymentEnvironmentId])
                )
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageWorkerLeasingExecutionId] uniqueidentifier NULL;
GO
CREATE TABLE [Executions].[PackageWorkerLeasingExecution] (
    [Id] uniqueidentifier NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_PackageWorkerLeasingExecution] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [Executions].[ExecutionsDependencyActionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [IsComplete] bit NOT NULL,
    [IsRequiredOnServer] bit NOT NULL,
    [PackageDependency] varbinary(max) NULL,
    [GitResourceDependency] varbinary(max) NULL,
    [NoPackageDependency] varbinary(max) NULL,
    [MachineRequiringPackageExecutions] varbinary(max) NOT NULL,
    [MachinesRequiringPackage] varbinary(max) NOT NULL,
    [WorkersRequiringPackages] varbinary(max) NOT NULL,
    [PackageWorkerLeasingExecutionId] uniqueidentifier NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_ExecutionsDependencyActionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ExecutionsDependencyActionExecution_PackageWorkerLeasingExecution_PackageWorkerLeasingExecutionId] FOREIGN KEY ([PackageWorkerLeasingExecutionId]) REFERENCES [Executions].[PackageWorkerLeasingExecution] ([Id])
);
GO
CREATE INDEX [IX_StepExecutionBase_PackageWorkerLeasingExecutionId] ON [Executions].[StepExecutionBase] ([PackageWorkerLeasingExecutionId]);
GO
CREATE INDEX [IX_ExecutionsDependencyActionExecution_PackageWorkerLeasingExecutionId] ON [Executions].[ExecutionsDependencyActionExecution] ([PackageWorkerLeasingExecutionId]);
GO
CREATE INDEX [IX_ExecutionsDependencyActionExecution_ProcessExecutionId] ON [Executions].[ExecutionsDependencyActionExecution] ([ProcessExecutionId]);
GO
CREATE INDEX [IX_PackageWorkerLeasingExecution_ProcessExecutionId] ON [Executions].[PackageWorkerLeasingExecution] ([ProcessExecutionId]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_PackageWorkerLeasingExecution_PackageWorkerLeasingExecutionId] FOREIGN KEY ([PackageWorkerLeasingExecutionId]) REFERENCES [Executions].[PackageWorkerLeasingExecution] ([Id]);
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] DROP CONSTRAINT [PK_ArgoCDApplicationSourceGitState_ArgoCDApplicationId_ArgoCDApplicationSourceIndex]
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ArgoCDApplicationSourceGitState_Id] PRIMARY KEY CLUSTERED
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [SpaceId] [nvarchar](50) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [LastModified] [datetimeoffset](7) NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [DataVersion] [timestamp] NOT NULL
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] DROP COLUMN [DeploymentId]
GO
EXEC sp_rename N'[dbo].[ArgoCDApplicationSourceGitState].[GitSyncStatus_StatusCode]', N'GitSyncStatusCode', N'COLUMN';
GO
EXEC sp_rename N'[dbo].[ArgoCDApplicationSourceGitState].[GitSyncStatus_OctopusCommitSha]', N'OctopusCommitSha', N'COLUMN';
GO
EXEC sp_rename N'[dbo].[ArgoCDApplicationSourceGitState].[GitSyncStatus_ArgoCDSyncRevision]', N'ArgoCDSyncRevision', N'COLUMN';
GO
ALTER TABLE [dbo].[SigningKey] ADD [Activated] DATETIMEOFFSET NULL
GO
IF SCHEMA_ID(N'Space') IS NULL EXEC(N'CREATE SCHEMA Space');
GO
ALTER SCHEMA [Space] TRANSFER [dbo].[GitHubAppConnection];
GO
ALTER TABLE [Space].[GitHubAppConnection] DROP CONSTRAINT [FK_GitHubAppConnection_SpaceId]
GO
EXEC sp_rename N'Space.PK_GitHubAppConnection_Id', N'PK_SpaceGitHubAppConnection_Id', N'OBJECT'
GO
EXEC sp_rename N'Space.UQ_GitHubAppConnectionUniquePerInstallationPerSpace', N'UQ_SpaceGitHubAppConnectionUniquePerInstallationPerSpace', N'OBJECT'
GO
EXEC sp_rename N'Space.GitHubAppConnection.IX_GitHubConnection_InstallationId', N'IX_SpaceGitHubAppConnection_InstallationId', N'INDEX'
GO
EXEC sp_rename N'Space.GitHubAppConnection.IX_GitHubConnection_SpaceId', N'IX_SpaceGitHubAppConnection_SpaceId', N'INDEX'
GO
ALTER TABLE [Executions].[ProcessExecutions] ADD [StepsOctoParallel] varbinary(max) NULL;
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD [ProcessExecutionIdNavigation] nvarchar(450) NULL;
GO
ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];
GO
DROP TABLE [Executions].[StepsExecutionParallelSlot];
GO
DROP TABLE [Executions].[PlannedExecution_StepExecutionBase];
GO
DROP TABLE [Executions].[CurrentlyExecutingStepsExecution];
GO
DROP INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError];
GO
DECLARE @var nvarchar(max);
SELECT @var = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
IF @var IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT ' + @var + ';');
ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
GO
CREATE INDEX [IX_StepExecutionBase_ProcessExecutionIdNavigation] ON [Executions].[StepExecutionBase] ([ProcessExecutionIdNavigation]);
GO
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionIdNavigation] FOREIGN KEY ([ProcessExecutionIdNavigation]) REFERENCES [Executions].[ProcessExecutions] ([Id]);
GO
ALTER TABLE [Executions].[ServerActionHandlerExecution]
ADD [TriggerArgoCDSyncExecutionId] UNIQUEIDENTIFIER NULL
GO
CREATE TABLE [dbo].[InterruptionPullRequest](
[SpaceId] nvarchar(50) NOT NULL,
[Id] nvarchar(50) NOT NULL,
[Url] nvarchar(250) NOT NULL,
[InterruptionId] nvarchar(50) NOT NULL,
[Title] nvarchar(max) NOT NULL,
[Number] bigint NOT NULL,
[LastModified] DATETIMEOFFSET(7) NOT NULL,
[DataVersion] ROWVERSION NOT NULL,
CONSTRAINT [PK_InterruptionPullRequest_Id] PRIMARY KEY CLUSTERED ([Id] ASC))
GO
DROP INDEX [IX_GitHubRepositoryCacheEntry_RepositoryIdSpaceId] on [dbo].[GitHubRepositoryCacheEntry]
GO
ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] DROP CONSTRAINT [UQ_GitHubRepositoryCacheEntryUniquePerRepositorySpace]
GO
ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] ADD CONSTRAINT [UQ_GitHubRepositoryCacheEntryUniquePerRepository] UNIQUE NONCLUSTERED ([RepositoryId] ASC)
GO
CREATE NONCLUSTERED INDEX [IX_GitHubRepositoryCacheEntry_RepositoryId] ON [dbo].[GitHubRepositoryCacheEntry] ([RepositoryId] ASC)
GO
ALTER TABLE [dbo].[GitHubRepositoryCacheEntry] DROP COLUMN SpaceId
GO
CREATE TABLE [PlatformHub].[GitHubAppConnection] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_PlatformHubGitHubAppConnection_Id] PRIMARY KEY CLUSTERED,
    [ExternalConnectionId] [nvarchar](50) NOT NULL,
    [InstallationId] [nvarchar](50) NOT NULL,
    [Token] [nvarchar](400) NULL,
    [TokenExpiry] [datetimeoffset](7) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_PlatformHubGitHubAppConnection_InstallationId] ON [PlatformHub].[GitHubAppConnection] ([InstallationId] ASC)

ALTER TABLE [PlatformHub].[GitHubAppConnection] ADD  CONSTRAINT [UQ_PlatformHubGitHubAppConnectionUniquePerInstallation] UNIQUE NONCLUSTERED ([InstallationId] ASC)
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [ProjectId] [nvarchar](50)
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [EnvironmentId] [nvarchar](50)
GO
ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [TenantId] [nvarchar](50)
GO
CREATE TABLE [dbo].[InterruptionArgoCDApplicationSync](
[SpaceId] nvarchar(50) NOT NULL,
[Id] uniqueidentifier NOT NULL,
[InterruptionId] nvarchar(50) NOT NULL,
[TimeoutSeconds] int NULL,
[ApplicationSources] nvarchar(max) NOT NULL,
[LastModified] DATETIMEOFFSET(7) NOT NULL,
[DataVersion] ROWVERSION NOT NULL,
CONSTRAINT [PK_InterruptionArgoCDApplicationSync_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
CONSTRAINT [FK_InterruptionArgoCDApplicationSync_Interruption_InterruptionId] FOREIGN KEY ([InterruptionId]) REFERENCES [dbo].[Interruption] ([Id])
)
GO
CREATE UNIQUE INDEX [UQ_InterruptionArgoCDApplicationSync_InterruptionId] ON [dbo].[InterruptionArgoCDApplicationSync] ([InterruptionId]);
GO
ALTER TABLE [dbo].[ServerTask] ADD [CorrelationId] NVARCHAR(100) NULL
GO
CREATE UNIQUE INDEX [UQ_ServerTask_CorrelationId]
ON [dbo].[ServerTask] ([CorrelationId])
WHERE ([CorrelationId] IS NOT NULL)
GO
ALTER TABLE [dbo].[UserSession] DROP CONSTRAINT [FK_UserSession_UserId]
GO
ALTER TABLE [dbo].[PkceCodeVerifier] DROP CONSTRAINT [FK_PkceCodeVerifier_UserSessionId]
GO
ALTER TABLE [dbo].[UserSession]  WITH CHECK ADD  CONSTRAINT [FK_UserSession_UserId] FOREIGN KEY([UserId])
REFERENCES [dbo].[User] ([Id])
GO
ALTER TABLE [dbo].[PkceCodeVerifier]  WITH NOCHECK ADD  CONSTRAINT [FK_PkceCodeVerifier_UserSessionId] FOREIGN KEY([UserSessionId])
REFERENCES [dbo].[UserSession] ([Id])
GO
DECLARE @var nvarchar(max);
SELECT @var = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ExpectedProgressUpdateIteration');
IF @var IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT ' + @var + ';');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [ExpectedProgressUpdateIteration];
GO
DECLARE @var1 nvarchar(max);
SELECT @var1 = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'UpdatesReceivedCount');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT ' + @var1 + ';');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [UpdatesReceivedCount];
GO
DECLARE @var2 nvarchar(max);
SELECT @var2 = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'StatusCheckIteration');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT ' + @var2 + ';');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [StatusCheckIteration] int NULL;
GO
DECLARE @var3 nvarchar(max);
SELECT @var3 = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'StartScriptAttemptCompleted');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT ' + @var3 + ';');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [StartScriptAttemptCompleted] bit NULL;
GO
DECLARE @var4 nvarchar(max);
SELECT @var4 = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'OutOfOrderSshProgressUpdates');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT ' + @var4 + ';');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [OutOfOrderSshProgressUpdates] varbinary(max) NULL;
GO
DECLARE @var5 nvarchar(max);
SELECT @var5 = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'MachineId');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT ' + @var5 + ';');
ALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [MachineId] nvarchar(max) NULL;
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [Discriminator] nvarchar(34) NOT NULL CONSTRAINT DF_ScriptExecution_Discriminator DEFAULT N'TentacleScriptExecution';
GO
ALTER TABLE [Executions].[ScriptExecution] ADD [LongRunningOperation] varbinary(max) NULL;
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_LongRunningNetworkBoundAtMostOnceEndpoint_Row_Version] ON [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_LongRunningNetworkBoundAtMostOnceEndpoint_Expires] ON [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed] (
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        Due datetime NOT NULL,
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_LongRunningNetworkBoundAtMostOnceEndpointDelayed_Due] ON [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]
    (
        [Due]
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint.Delayed]_lock'
GO
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error] (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX [IX_NSB_LongRunningNetworkBoundAtMostOnceEndpoint_Error_Row_Version] ON [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX [IX_NSB_LongRunningNetworkBoundAtMostOnceEndpoint_Error_Expires] ON [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '[NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error]_lock'
GO
CREATE NONCLUSTERED INDEX [IX_Deployment_Timeline] ON [dbo].[Deployment]
(
 [SpaceId] ASC,
	[ProjectId] ASC,
	[EnvironmentId] ASC,
	[TenantId] ASC,
	[ReleaseId] ASC,
	[TaskId] ASC
)
INCLUDE (Created, Name)
GO
CREATE NONCLUSTERED INDEX [IX_DeploymentHistory_Timeline] ON [dbo].[DeploymentHistory]
(
 [SpaceId] ASC,
	[ProjectId] ASC,
	[EnvironmentId] ASC,
	[TenantId] ASC,
	[ReleaseId] ASC,
	[TaskId] ASC
)
INCLUDE (Created, DeploymentName)
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] DROP CONSTRAINT [PK_ActiveGrpcStreamConnection_Id]
GO
EXEC sp_rename 'dbo.ActiveGrpcStreamConnection.Id', 'StreamConnectionId', 'COLUMN'
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD [Id] UNIQUEIDENTIFIER NULL
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ALTER COLUMN [Id] UNIQUEIDENTIFIER NOT NULL
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD CONSTRAINT [PK_ActiveGrpcStreamConnection_Id] PRIMARY KEY CLUSTERED ([Id])
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD [TransientServerNodeId] UNIQUEIDENTIFIER NULL
GO
ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ALTER COLUMN [TransientServerNodeId] UNIQUEIDENTIFIER NOT NULL
GO
CREATE UNIQUE NONCLUSTERED INDEX [UQ_ActiveGrpcStreamConnection_StreamConnectionId_TransientServerNodeId_Type]
ON [dbo].[ActiveGrpcStreamConnection] ([StreamConnectionId], [TransientServerNodeId], [Type])
GO
DROP INDEX [dbo].[DeploymentHistory].[IX_DeploymentHistory_Timeline]
GO
CREATE NONCLUSTERED INDEX [IX_DeploymentHistory_Timeline] ON [dbo].[DeploymentHistory]
(
    [SpaceId] ASC,
    [ProjectId] ASC,
    [EnvironmentId] ASC,
    [TenantId] ASC
)
INCLUDE (Created, DeploymentName, ReleaseId, ReleaseVersion, TaskId, TaskState, CompletedTime)
GO
ALTER TABLE [dbo].[InterruptionPullRequest]
ADD [RepositoryUrl] nvarchar(250) NOT NULL DEFAULT '',
    [Status] nvarchar(50) NOT NULL DEFAULT ''
GO
CREATE TABLE [dbo].[RunbookWebhookTrigger] (
    [Id]                   [nvarchar](50)        NOT NULL,
    [SpaceId]              [nvarchar](50)        NOT NULL,
    [Name]                 [nvarchar](200)       NOT NULL,
    [Secret]               [nvarchar](200)       NULL,
    [ProjectId]            [nvarchar](50)        NOT NULL,
    [RunbookId]            [nvarchar](50)        NOT NULL,
    [EnvironmentIds]       [nvarchar](max)       NOT NULL,
    [TenantIds]            [nvarchar](max)       NOT NULL,
    [LastModified]         [datetimeoffset](7)   NOT NULL,
    [DataVersion]          [timestamp]           NOT NULL,
    CONSTRAINT [PK_RunbookWebhookTrigger] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_RunbookWebhookTrigger_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]),
    CONSTRAINT [FK_RunbookWebhookTrigger_Runbook] FOREIGN KEY ([RunbookId]) REFERENCES [dbo].[Runbook] ([Id])
)
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment]
ALTER COLUMN [RolloutPercentage] [int] NOT NULL;
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment]
DROP COLUMN [ToggleStrategy];
GO
ALTER TABLE [dbo].[FeatureToggleEnvironment]
DROP COLUMN [TenantTargetingStrategy];
GO
