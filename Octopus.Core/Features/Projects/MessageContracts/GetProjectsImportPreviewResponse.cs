/*
 * The names of what an import archive holds, by kind, with its projects and worker pools given as
 * summaries.
 */
namespace Octopus.Core.Features.Projects.MessageContracts;

public record GetProjectsImportPreviewResponse(
    string[] Accounts,
    string[] Certificates,
    string[] Environments,
    string[] Feeds,
    string[] Lifecycles,
    ProjectSummary[] Projects,
    WorkerPoolSummary[] WorkerPools,
    string[] GitCredentials);
