/*
 * Tests the built-in approvals provider inside the running server, in a scope with its own task
 * queue. Deploy stores an approval policy with a minimum approver count, a change-controlled
 * project, an environment naming that policy, and a release. DeployAgain adds each further
 * deployment with its own manifest variable set, which can hold a manual change number. Tests then
 * resolve a change, record Approval documents and publish the approval-check event, or run queue
 * passes, and read back the change state, the approval document and the task.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.ApprovalPolicy;
using Octopus.Core.Model.Approvals;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.OctopusApprovals.Model;
using Octopus.Server.Extensibility.OctopusApprovals.Precondition;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Tests;

/// <summary>
/// The built-in approvals provider in the start's container: a change-controlled deployment (its
/// project and environment name an approval policy) is linked to a change kept in the server's
/// own store, and the change's state follows the approvals recorded for it.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part015OctopusApprovalsTests(ServerFactory server)
{
    static readonly CancellationToken None = CancellationToken.None;
    readonly string suffix = Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Every resolution in this class, the task queue included, comes from this scope.
    /// </summary>
    readonly ILifetimeScope scope = server.BeginScopeWithOwnTaskQueue();

    T Get<T>() where T : notnull => scope.Resolve<T>();
    Task Add<TDocument, TKey>(TDocument document) where TDocument : class, Octopus.Data.Model.IId<TKey> => Get<IDocumentStore<TDocument, TKey>>().Add(document, None);

    /// <summary>A change-controlled project and environment, a release, and one deployment of it.</summary>
    async Task<Deployment> Deploy(string? manualChangeNumber = null, int minimumApprovers = 1)
    {
        // The minimum approver count decides how many approvals turn the change from Pending to
        // Approved; with 2, a single approval leaves it Pending.
        var policy = new ApprovalPolicy(("ApprovalPolicies-" + suffix).ToApprovalPolicyId(), "Two eyes", minimumApprovers);
        var project = new Project("Projects-" + suffix, "Web " + suffix, new SpaceId("Spaces-1"));
        project.ExtensionSettings.Add(new ExtensionSettingsValues("octopus-approvals", JObject.FromObject(new { OctopusApprovalsChangeControlled = true })));
        var environment = new DeploymentEnvironmentBase("Environments-" + suffix, "Production");
        // Only the environment names the policy, while the project just opts into change control.
        environment.ExtensionSettings.Add(new ExtensionSettingsValues("octopus-approvals", JObject.FromObject(new { OctopusApprovalsChangeControlled = true, OctopusApprovalsPolicyId = policy.Id.Value })));
        var release = new Release(("Releases-" + suffix).ToReleaseId(), "1.2.0", project.Id.ToProjectId());
        await Add<ApprovalPolicy, ApprovalPolicyId>(policy);
        await Add<Project, string>(project);
        await Add<DeploymentEnvironmentBase, string>(environment);
        await Add<Release, ReleaseId>(release);
        return await DeployAgain(release, manualChangeNumber);
    }

    async Task<Deployment> DeployAgain(Release release, string? manualChangeNumber = null)
    {
        // A fresh random number per call gives each deployment distinct deployment, task and
        // variable-set ids, while all of them share the instance's environment.
        var number = Guid.NewGuid().ToString("N")[..8];
        var deployment = new Deployment(("Deployments-" + number).ToDeploymentId(), "Deploy to Production", release.ProjectId, release.Id,
            ("Environments-" + suffix).ToDeploymentEnvironmentId(), "ServerTasks-" + number) { ManifestVariableSetId = "Variables-" + number };
        var variables = new VariableSet(new VariableSetDatabaseId(deployment.ManifestVariableSetId));
        if (manualChangeNumber != null)
            variables.AddOrReplaceVariable("Octopus.OctopusApprovals.ChangeRequest.Number", manualChangeNumber);
        await Add<VariableSet, VariableSetIdentifier>(variables);
        await Add<Deployment, DeploymentId>(deployment);
        await Add<ServerTask, string>(new ServerTask(deployment.TaskId, "Deploy", JObject.FromObject(new { DeploymentId = deployment.Id.Value }), DateTimeOffset.UtcNow)
        {
            ProjectId = release.ProjectId, EnvironmentId = deployment.EnvironmentId
        });
        return deployment;
    }

    async Task<Change?> Resolve(Deployment deployment)
    {
        // Builds the context for the deployment, then asks the resolver for its change, and the
        // tests show this also records the approval document that ApprovalOf queries.
        var context = await Get<IItsmContextBuilder<OctopusApprovalsContext>>().Create(deployment.Id, None);
        return await Get<IChangeRequestResolver<OctopusApprovalsCreateChangeRequest, OctopusApprovalsContext>>().FindBestChange(context, None);
    }

    ServerTaskApproval ApprovalOf(Deployment deployment)
        => Get<IDocumentStore<ServerTaskApproval, ServerTaskApprovalId>>().Query().Single(a => a.ServerTaskId.Value == deployment.TaskId);

    [Fact]
    public async Task WithTheToggleOnAGatedDeploymentWaitsForThePolicysApprovalsAndARejectionEndsIt()
    {
        var settings = server.Services.GetRequiredService<IConfiguration>();
        // The feature toggle is switched on through the shared configuration and cleared in
        // finally, so tests run after this one do not have it.
        settings["Octopus:FeatureToggles:OctopusApprovalsFeatureToggle"] = "true";
        try
        {
            var tasks = Get<IDocumentStore<ServerTask, string>>();
            async Task<ServerTaskState> Pass(Deployment deployment)
            {
                await Get<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);
                return (await tasks.GetAsync(deployment.TaskId, None)).State;
            }

            var rejected = await Deploy(minimumApprovers: 2);
            // With two approvers required and none recorded, the task stays Queued and the change
            // Pending.
            Assert.Equal(ServerTaskState.Queued, await Pass(rejected));
            Assert.Equal(ChangeRequestApprovalState.Pending, ApprovalOf(rejected).Change.State);
            await Approve(ApprovalOf(rejected), ApprovalStatusType.Rejected);
            // One rejection is enough to fail the task on the next pass, and the task log has a
            // line ending with the rejected change's number.
            Assert.Equal(ServerTaskState.Failed, await Pass(rejected));
            var log = Get<Octopus.Core.Diagnostics.TaskLogFactory>().LogAndBlocks(new(rejected.TaskId));
            Assert.Contains(log.SelectMany(l => l.Entries), e => e.Message.EndsWith($"Change request '{ApprovalOf(rejected).Change.Number}' is rejected"));

            var release = await Get<IDocumentStore<Release, ReleaseId>>().GetAsync(rejected.ReleaseId, None);
            var approved = await DeployAgain(release);
            Assert.Equal(ServerTaskState.Queued, await Pass(approved));
            // A second deployment of the same release is not linked to the rejected change.
            Assert.NotEqual(ApprovalOf(rejected).ApprovalId, ApprovalOf(approved).ApprovalId);
            await Approve(ApprovalOf(approved));
            // One approval of two keeps the task queued, and the second lets the next pass take it
            // off the queue and completes the approval.
            Assert.Equal(ServerTaskState.Queued, await Pass(approved));
            await Approve(ApprovalOf(approved));
            Assert.NotEqual(ServerTaskState.Queued, await Pass(approved));
            Assert.True(ApprovalOf(approved).IsComplete);
        }
        finally
        {
            settings["Octopus:FeatureToggles:OctopusApprovalsFeatureToggle"] = null;
        }
    }

    async Task Approve(ServerTaskApproval approval, ApprovalStatusType decision = ApprovalStatusType.Approved)
    {
        // Records one decision by Users-1 against the approval, and the change state is then
        // refreshed from such records when the check event is published.
        await Add<Approval, ApprovalId>(new Approval(new ApprovalId(Guid.NewGuid().ToString()), approval.Id, decision, "Users-1"));
        approval.LastModifiedTime = null;
        await Get<IDomainEventPublisher>().Publish(new ServerTaskApprovalCheckTimeHasPassedDomainEvent(approval), None);
    }

    [Fact]
    public async Task AChangeIsTakenByNumberThenFromAnApprovedEarlierDeploymentThenCreated()
    {
        var first = await Deploy();
        var created = await Resolve(first);
        // A created change's number is OCT followed by the rest of the task id, so
        // ServerTasks-1a2b3c4d gives OCT1a2b3c4d.
        Assert.Equal("OCT" + first.TaskId.Replace("ServerTasks-", ""), created!.Number);
        Assert.Equal($"Octopus: Deploy \"Web {suffix}\" version 1.2.0 to \"Production\"", created.Description);

        // Once the first change is approved, a redeployment of the same release reuses it, and its
        // approval document points at that change's id.
        await Approve(ApprovalOf(first));
        var release = await Get<IDocumentStore<Release, ReleaseId>>().GetAsync(first.ReleaseId, None);
        var redeploy = await DeployAgain(release);
        Assert.Equal(created.Number, (await Resolve(redeploy))!.Number);
        Assert.Equal(created.Id, ApprovalOf(redeploy).ApprovalId);

        var manual = await DeployAgain(release, created.Number);
        Assert.Equal(created.Number, (await Resolve(manual))!.Number);
        // A manual number that matches no change makes resolving throw instead of creating a
        // change.
        var unknown = await DeployAgain(release, "OCT-none");
        var error = await Assert.ThrowsAsync<Exception>(() => Resolve(unknown));
        Assert.Equal("Manually specified Change Request 'OCT-none' does not exist", error.Message);
    }

    [Fact]
    public async Task TheQueueHandsOnATaskItsPreconditionsLetRunAndClosesItsApproval()
    {
        var deployment = await Deploy();
        await Resolve(deployment);

        // No toggle is set here and no approval is recorded, yet one pass moves the task off
        // Queued and completes the approval.
        await Get<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);

        Assert.NotEqual(ServerTaskState.Queued, (await Get<IDocumentStore<ServerTask, string>>().GetAsync(deployment.TaskId, None)).State);
        Assert.True(ApprovalOf(deployment).IsComplete);
    }

    [Fact]
    public async Task TheCheckTimeEventRefreshesTheChangeFromTheRecordedApprovalsAndCompletesFinishedTasks()
    {
        var deployment = await Deploy(minimumApprovers: 2);
        await Resolve(deployment);
        var approval = ApprovalOf(deployment);
        var publisher = Get<IDomainEventPublisher>();
        // Adds each decision as an Approval record, publishes the check event, and returns the
        // change state as re-read from the store.
        async Task<ChangeRequestApprovalState> Decide(params ApprovalStatusType[] decisions)
        {
            foreach (var decision in decisions)
                await Add<Approval, ApprovalId>(new Approval(new ApprovalId(Guid.NewGuid().ToString()), approval.Id, decision, "Users-1"));
            approval.LastModifiedTime = null;
            await publisher.Publish(new ServerTaskApprovalCheckTimeHasPassedDomainEvent(approval), None);
            return ApprovalOf(deployment).Change.State;
        }

        // With two approvers needed, one approval gives Pending, a second gives Approved, and a
        // later rejection gives Rejected despite the two approvals.
        Assert.Equal(ChangeRequestApprovalState.Pending, await Decide(ApprovalStatusType.Approved));
        Assert.Equal(ChangeRequestApprovalState.Approved, await Decide(ApprovalStatusType.Approved));
        Assert.Equal(ChangeRequestApprovalState.Rejected, await Decide(ApprovalStatusType.Rejected));

        (await Get<IDocumentStore<ServerTask, string>>().GetAsync(deployment.TaskId, None)).State = ServerTaskState.Success;
        // Once the task reads as Success, the next check completes the approval.
        await publisher.Publish(new ServerTaskApprovalCheckTimeHasPassedDomainEvent(approval), None);
        Assert.True(ApprovalOf(deployment).IsComplete);
    }
}
