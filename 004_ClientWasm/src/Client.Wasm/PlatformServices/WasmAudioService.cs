/*
 * Plays and stops audio through a JavaScript AudioService module that the constructor registers
 * with IJSModuleHelper. InitializeAsync first registers a .NET callback and then calls the
 * script's initialize. When the script reports a change, OnIsInitializedChanged reads the state
 * back into the observable IsInitialized property. JSException failures in the three public task
 * methods are written to the console, not thrown.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.Services.Models.JS;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;
public partial class WasmAudioService : ObservableObject, IAudioService
{
    [ObservableProperty]
    private bool isInitialized;
    /// <summary>
    /// Keyed by JS attribute name, so a second InitializeAsync call makes Add throw for the same
    /// key; that exception is not a JSException and propagates.
    /// </summary>
    private readonly Dictionary<string, IJSObjectReference> _jsAudioServiceCallbacks = [];

    private readonly IJSModuleHelper _jsAudioService;

    private readonly DotNetObjectReference<WasmAudioService> _thisDotNetRef;

    public WasmAudioService(IJSModuleHelper jsAudioService)
    {
        _jsAudioService = jsAudioService;
        _jsAudioService.Initialize("AudioService", "./_content/Selrodex.UnifiedClient.Services.JS/js/");
        _thisDotNetRef = DotNetObjectReference.Create(this);
    }

    public async Task InitializeAsync()
    {
        try
        {
            // Registration comes first, so the script already holds the .NET reference when
            // initialize runs.
            await AddCallbacksAsync(_thisDotNetRef);
            await _jsAudioService.InvokeVoidAsync("initialize");
        }
        catch (JSException e)
        {
            Console.WriteLine(e.ToString());
        }
    }

    public async Task PlayAudioAsync(string src, bool loop = false)
    {
        try
        {
            await _jsAudioService.InvokeVoidAsync("playAudio", src, loop);
        }
        catch (JSException e)
        {
            Console.WriteLine(e.ToString());
        }
    }

    public async Task StopAudioAsync()
    {
        try
        {
            await _jsAudioService.InvokeVoidAsync("stopAudio");
        }
        catch (JSException e)
        {
            Console.WriteLine(e.ToString());
        }

    }

    [JSInvokable]
    public async void OnIsInitializedChanged()
    {
        // The callback passes no value, so the current state is read back from the script.
        var newVal = await _jsAudioService.InvokeAsync<bool>("getIsInitialized");
        if (IsInitialized != newVal)
        {
            IsInitialized = newVal;
        }
    }

    private async Task AddCallbacksAsync(DotNetObjectReference<WasmAudioService> dotNetRef)
    {
        // Each pair maps a JS attribute name to the name of the [JSInvokable] method the script
        // calls; addCallback returns a JS handle that is kept in _jsAudioServiceCallbacks.
        foreach ((var attribute, var callback) in new[] {
            ("isInitializedChanged", nameof(OnIsInitializedChanged))
            })
        {
            var cb = await _jsAudioService.InvokeAsync<IJSObjectReference>("addCallback",
                                                                           attribute,
                                                                           dotNetRef,
                                                                           callback);

            _jsAudioServiceCallbacks.Add(attribute, cb);
        }
    }
}
