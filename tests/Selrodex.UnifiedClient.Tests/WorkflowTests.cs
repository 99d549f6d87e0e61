using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The workflows wait for the Flow sign-in; once signed in to Flow they are listed.</summary>
[Collection("app")]
public class WorkflowTests(AppHost app)
{
    [Fact]
    public async Task WorkflowsAreListedAfterTheFlowSignIn()
    {
        var flow = app.Get<IFlowAuthenticationViewModel>();
        Assert.False(flow.IsAuthorized);
        Assert.True(flow.StartAuthorizationCommand.CanExecute(null));

        var workflows = app.Get<IWorkflowViewModel>();
        await workflows.GetWorkflowsCommand.ExecuteAsync(null);
        Assert.Empty(workflows.Workflows);

        // With no pop-up window the sign-in becomes a redirect request; the identity provider answers it with the login callback.
        await flow.StartAuthorizationCommand.ExecuteAsync(null);
        var authenticator = app.Get<IAuthenticatorViewModel>();
        using var browser = app.Browser();
        using var answer = await browser.GetAsync(authenticator.AuthorizationRequest);
        await authenticator.CompleteAuthorizationCommand.ExecuteAsync(answer.Headers.Location!.ToString());
        for (var i = 0; i < 50 && !flow.IsAuthorized; i++) await Task.Delay(100);
        Assert.True(flow.IsAuthorized);

        await workflows.GetWorkflowsCommand.ExecuteAsync(null);
        Assert.Equal(["Pump inspection", "Valve replacement"], workflows.Workflows.Select(w => w.Name));
    }
}
