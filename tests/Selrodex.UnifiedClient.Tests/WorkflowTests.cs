using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Job 26: the workflows page offers the Flow sign-in and lists no workflow until Flow is signed in.</summary>
[Collection("app")]
public class WorkflowTests(AppHost app)
{
    [Fact]
    public async Task WorkflowsWaitForTheFlowSignIn()
    {
        var flow = app.Get<IFlowAuthenticationViewModel>();
        Assert.False(flow.IsAuthorized);
        Assert.True(flow.StartAuthorizationCommand.CanExecute(null));

        var workflows = app.Get<IWorkflowViewModel>();
        await workflows.GetWorkflowsCommand.ExecuteAsync(null);
        Assert.Empty(workflows.Workflows);
    }
}
