/*
 * Calls four platform web providers against the shared host: push registration, photo analysis,
 * call events and Ida chat threads. Where the client reads nothing back, the test checks the
 * backend's Store directly under its Gate lock. Each test checks a separate feature, and each
 * asserts on data it created or on the first user's stored photo.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.CallEvents;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Services.Services.AI;
using Selrodex.UnifiedClient.Services.Services.PushNotifications;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Push registration, photo analysis, call events and Ida chat threads through their web providers.</summary>
[Collection("app")]
public class PlatformProviderTests(AppHost app)
{
    [Fact]
    public async Task WebPushDeviceIsRegisteredWithTheServersKeyAndUnregistered()
    {
        var push = app.Get<IPushNotificationsApiWebProvider>();
        // The server must offer a non-empty public key for the "app" scope before a device
        // registers with it.
        Assert.NotEmpty(await push.GetWebPushPublicKeyAsync("app"));
        Assert.True(await push.RegisterAsync("app", "browser-1", "p256dh-key", "https://push.example/endpoint-1", PushRegistrationPlatform.Web));
        // The Store's collections are also written by the backend's request handling, so they are
        // read under its Gate lock.
        lock (app.Store.Gate) Assert.Contains("browser-1", app.Store.PushDevices.Keys);

        // UnregisterAsync takes no device id, yet browser-1 must disappear. The provider therefore
        // acts on the device it registered itself.
        await push.UnregisterAsync();
        lock (app.Store.Gate) Assert.DoesNotContain("browser-1", app.Store.PushDevices.Keys);
    }

    [Fact]
    public async Task PhotoAnalysisTagsTheImage()
    {
        // The first stored user's photo is base64 text and is decoded to raw bytes for the vision
        // call.
        var png = Convert.FromBase64String(app.Store.Users[0]["photo"]!.ToString());
        // The endpoint comes from configuration, which AppHost rewrote to point at the test
        // backend's origin.
        var results = await app.Get<IComputerVisionWebProvider>().GetVisionResultsAsync(app.Configuration["UnifiedClient:ComputerVisionEndpoint:Url"]!, png, default);
        Assert.Contains(results.AnalyzeResults!.Tags!, t => t.Name == "png");
        Assert.Contains(results.AnalyzeResults.Tags!, t => t.Name == "square");
    }

    [Fact]
    public async Task CallEventsAreReported()
    {
        var result = await app.Get<ICallingEventWebProvider>().CreateCallEventsAsync(
            [new CallEvent { EventType = CallEventType.CallStarted, ServerCallId = "call-events" }, new CallEvent { EventType = CallEventType.CallEnded, ServerCallId = "call-events" }]);
        // The result is the number of events accepted as a string, here 2 for the two sent. The
        // store must hold exactly that many for this call id.
        Assert.Equal("2", result.ResultObj);
        lock (app.Store.Gate) Assert.Equal(2, app.Store.CallEvents.Count(e => e["ServerCallId"]?.ToString() == "call-events"));
    }

    [Fact]
    public async Task IdaChatThreadIsCreatedAskedAndCleared()
    {
        await app.Get<IKnowledgeCollectionWebProvider>().CreateKnowledgeCollectionAsync(new() { Name = "Turbine bearings" });
        var ida = app.Get<IIdaChatProvider>();
        var thread = await ida.CreateChatThreadAsync("Turbines", default);
        var answer = await ida.SendChatMessageAsync("Which turbine bearings were replaced?", "Alex Wilber", thread!.Id, new IdaRequestSettings(), default);
        Assert.Contains("Turbine bearings", answer.Value);
        var messages = await ida.GetChatMessages(thread.Id, default);
        Assert.Contains(messages, m => m.Content == "Which turbine bearings were replaced?");
        // A message is built from the answer and the first stored message's references. Its single
        // reference's link label must name the collection created above.
        Assert.Contains("Turbine bearings", new IdaChatMessage("1", "ida", "Ida", answer.Value, null, null, DateTime.UtcNow, messages[0].References).References!.Single().LinkLabel);

        // Clearing the thread must also remove it from the list of all chats.
        Assert.True(await ida.ClearChatMessagesAsync(thread.Id, default));
        Assert.DoesNotContain(await ida.GetAllChatsAsync(default), t => t.Id == thread.Id);
    }
}
