using Microsoft.Extensions.DependencyInjection;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.ViewModels.Call;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The call's view models show the state that the call service owns and never write it.</summary>
[Collection("app")]
public class CallBindingTests(AppHost app)
{
    [Fact]
    public void ScreenShareViewModelFollowsTheCallServiceAndLeavesItsStateAlone()
    {
        // The call client sets it once it knows the platform (CallService.InitializeClientAsync).
        var callService = (CallService)app.Get<ICallService>();
        callService.IsScreenShareSupported = true;
        try
        {
            var viewModel = ActivatorUtilities.CreateInstance<LocalScreenShareViewModel>(app.Services);
            Assert.True(callService.IsScreenShareSupported);
            Assert.True(viewModel.IsScreenShareSupported);

            callService.IsScreenShareSupported = false;
            Assert.False(viewModel.IsScreenShareSupported);

            // A two-way binding gives back only what the service's interface lets others set.
            var callViewModel = ActivatorUtilities.CreateInstance<CallViewModel>(app.Services);
            callService.IsScreenShareSupported = true;
            Assert.True(callViewModel.IsScreenShareSupported);
            callViewModel.IsScreenShareSupported = false;
            Assert.True(callService.IsScreenShareSupported);
        }
        finally
        {
            callService.IsScreenShareSupported = false;
        }
    }
}
