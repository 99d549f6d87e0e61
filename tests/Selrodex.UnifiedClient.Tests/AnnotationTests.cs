/*
 * Tests that a shared-screen annotation set first announced by another call participant is taken
 * over when the local user opens it. A DispatchProxy stands in for the call's shared map. It
 * records each method name called on it and keeps the set-added callback the annotation service
 * registers. The test connects the proxy through the messenger, fires that callback, waits for the
 * set, then opens it locally and adds a line. Disconnect is sent in the finally block.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Annotation;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Annotations shared in a call through the call's shared map.</summary>
[Collection("app")]
public class AnnotationTests(AppHost app)
{
    [Fact]
    public async Task CallAnnotationSetThatAnotherParticipantOpenedFirstTakesTheLocalUsersDrawings()
    {
        var annotations = app.Get<IAnnotationService>();
        // Every call on the returned ICallSharedMapContainer goes to SharedMap.Invoke; the next
        // line casts it back to reach AddSet and Calls.
        var container = DispatchProxy.Create<ICallSharedMapContainer, SharedMap>();
        var sharedMap = (SharedMap)(object)container;
        var messenger = app.Get<IMessengerService>();
        messenger.Send(new CallContainerMessage(CallContainerMessageType.Connect, container));
        try
        {
            // The other participant's set reaches this client before it opens the same set itself.
            sharedMap.AddSet!("sharedscreen-screen-1");
            // Polls every 20 ms and throws a timeout after 5 seconds if the remote set never
            // appears.
            await Task.Run(async () => { while (!annotations.Sets.Exists(s => s.Id == "sharedscreen-screen-1")) await Task.Delay(20); }).WaitAsync(TimeSpan.FromSeconds(5));

            var set = await annotations.CreateAnnotationSetAsync(AnnotationSetType.SharedScreen, "screen-1");
            await annotations.AddLocalAnnotationItemAsync(set.Id, new AnnotationItem(AnnotationType.Line));

            Assert.Single(set.Users.Single(u => u.UserId == annotations.LocalUserId).Items);
            Assert.Contains(nameof(ICallSharedMapContainer.AddlAnnotationUserLocalAsync), sharedMap.Calls);
        }
        finally
        {
            // Sent even when an assertion fails, so the shared app fixture does not stay connected
            // to this proxy.
            messenger.Send(new CallContainerMessage(CallContainerMessageType.Disconnect));
        }
    }

    /// <summary>The call's shared map as the Fluid relay hands it on: it keeps the callbacks and records the calls.</summary>
    public class SharedMap : DispatchProxy
    {
        public AddAnnotationSetDelegate? AddSet;
        public readonly List<string> Calls = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Calls.Add(method!.Name);
            // The second argument of the registration is the set-added callback; other arguments
            // are ignored.
            if (method.Name == nameof(ICallSharedMapContainer.RegisterAnnotationCallbacks)) AddSet = (AddAnnotationSetDelegate)args![1]!;
            // Gives a completed Task for Task methods, a default instance for value types, and
            // null otherwise.
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
