/*
 * Wraps a set of JavaScript shared-map objects, reached through Blazor JS interop, whose values
 * are seen by every client joined to one container: a general session map, an annotation map, a
 * spotlight-image map, a call-settings map and a pan/zoom map, plus per-set and per-user
 * annotation maps made on demand. InitializeAsync must run first; it asks the JS module to create
 * or fetch the container and keeps the object references it returns. Most public methods then
 * check the disposed and initialized flags before they touch a map. JS reports changes through the
 * [JSInvokable] handlers, which raise matching .NET events, and most JS errors are logged and
 * swallowed, so callers get default, false or empty results instead.
 */
using System.Linq;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.JS;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.Fluid;

/// <summary>
/// One instance serves one container. After disposal the guarded methods throw
/// InvalidOperationException, because _disposed is never reset, even if InitializeAsync is called
/// again.
/// </summary>
internal class SharedMapContainer : ISharedMapContainer, IAsyncDisposable
{
  // Events to subscribe to SharedMap events
  // base shared map (session)
  public event EventHandler<SharedMapValueChangedEventArgs>? SharedMapValueChanged;

  // annotation shared map (for inkstrokes & highlights annotations shared with all clients)
  public event EventHandler<SharedMapValueChangedEventArgs>? AnnotationSharedMapValueChanged;
  /// <summary>
  /// Raised from OnSpotlightImageSharedMapValueChanged with the image key that changed in the
  /// spotlight-image map.
  /// </summary>
  public event EventHandler<SharedMapValueChangedEventArgs>? SpotlightImageSharedMapValueChanged;

  // one shared map to overal annotation sets (events for new annotation set created, and one set deleted)
  public event EventHandler<AnnotationSetSharedMapValueChangedEventArgs>? AnnotationSetSharedMapValueChanged;
  /// <summary>
  /// Raised when JS reports that a set's map was cleared; the args carry the set id and whether the
  /// clear was local.
  /// </summary>
  public event EventHandler<AnnotationSetSharedMapClearEventArgs>? AnnotationSetSharedMapClear;

  // a shared map holding annotations for each user
  public event EventHandler<AnnotationUserSharedMapValueChangedEventArgs>? AnnotationUserSharedMapValueChanged;
  /// <summary>
  /// Raised when JS reports that one user's map inside a set was cleared; the args carry the set
  /// id, the user id and the local flag.
  /// </summary>
  public event EventHandler<AnnotationUserSharedMapClearEventArgs>? AnnotationUserSharedMapClear;

  /// <summary>
  /// Raised from OnCallSettingsSharedMapValueChanged with the call-settings key that changed.
  /// </summary>
  public event EventHandler<SharedMapValueChangedEventArgs>? CallSettingsSharedMapValueChanged;

  /// <summary>
  /// Raised from OnPanZoomSharedMapValueChanged with the pan/zoom key that changed.
  /// </summary>
  public event EventHandler<SharedMapValueChangedEventArgs>? PanZoomSharedMapValueChanged;

  /// <summary>
  /// All module-level JS functions (create, connect, key listing, unsubscribe, dispose) go through
  /// this helper. Plain has/get/set/delete/clear calls go straight to the map references.
  /// </summary>
  private readonly IJSModuleHelper _jsFluidModule;
  private readonly ILogger<SharedMapContainer> _logger;
  /// <summary>
  /// Passed to JS so the string-named callbacks reach this instance. It is created once and
  /// disposed only in DisposeAsyncCore.
  /// </summary>
  private readonly DotNetObjectReference<SharedMapContainer> _thisDotNetRef;

  /// <summary>
  /// Given by the caller to InitializeAsync. DisposeAsyncCore disposes it, so the caller must not
  /// use it after this container is disposed.
  /// </summary>
  private IJSObjectReference? _jsClient;
  /// <summary>
  /// Stays null if InitializeAsync caught a JSException. The methods that test it then do nothing
  /// instead of throwing.
  /// </summary>
  private IJSObjectReference? _jsContainer;

  // Shared map to store values that apply to all clients (in contrast to awareness container where values are unique per client)
  private IJSObjectReference? _jsSharedMap;
  /// <summary>
  /// Handle to the JS listener attached to the session map. It is kept so disposal can hand it back
  /// to JS and then release it.
  /// </summary>
  private IJSObjectReference? _jsSharedMapValueChangedCallback;

  // special shared map to track overall annotations
  private IJSObjectReference? _jsAnnotationSharedMap;
  /// <summary>
  /// The keys of the annotation map are set ids; each one names a nested set map opened through
  /// AddAnnotationSetAsync.
  /// </summary>
  private IJSObjectReference? _jsAnnotationSharedMapValueChangedCallback;

  // special shared map to track spotlight images
  private IJSObjectReference? _jsSpotlightImageSharedMap;
  private IJSObjectReference? _jsSpotlightImageSharedMapValueChangedCallback;

  // Shared map to store call settings that apply to all clients
  private IJSObjectReference? _jsCallSettingsSharedMap;
  private IJSObjectReference? _jsCallSettingsSharedMapValueChangedCallback;

  // Shared map to store various stream pan and zoom parameters that apply to remote clients
  private IJSObjectReference? _jsPanZoomSharedMap;
  private IJSObjectReference? _jsPanZoomSharedMapValueChangedCallback;

  /// <summary>
  /// One-way flag: once true, every guarded method throws DisposedException.
  /// </summary>
  private bool _disposed;
  /// <summary>
  /// Set at the start of InitializeAsync so that nested or repeated calls return at once. It is
  /// reset on failure and on disposal.
  /// </summary>
  private bool _initialized;

  /// <summary>
  /// False before initialization, after disposal, and when the JS result held no pan/zoom map.
  /// </summary>
  public bool IsPanZoomAvailable => _jsPanZoomSharedMap != null;

  /// <summary>
  /// Empty until InitializeAsync succeeds. When a new container is created, the id comes back from
  /// JS and can be passed to InitializeAsync on another client to join it.
  /// </summary>
  public string ContainerId { get; private set; } = string.Empty;

  /// <summary>
  /// One context per set id, found by SetId with FirstOrDefault. AddAnnotationSetAsync keeps the
  /// ids unique. Each context holds its map, its callbacks and its own list of user contexts.
  /// </summary>
  private readonly List<AnnotationSetSharedMapContext> _annotationSetSharedMapContexts = new List<AnnotationSetSharedMapContext>();

  public SharedMapContainer(
    IJSModuleHelper jsFluidModule,
    ILogger<SharedMapContainer> logger)
  {
    _jsFluidModule = jsFluidModule;
    _logger = logger;
    // Created up front so that every JS call, from initialization to item loading, passes the same
    // handle.
    _thisDotNetRef = DotNetObjectReference.Create(this);
  }

  /// <summary>
  /// Async disposal entry point. DisconnectAsync also routes here.
  /// </summary>
  public async ValueTask DisposeAsync()
  {
    // Perform async cleanup.
    await DisposeAsyncCore().ConfigureAwait(false);

    // Suppress sync cleanup (unwanted warning -
    // https://learn.microsoft.com/en-us/dotnet/fundamentals/code-analysis/quality-rules/ca1816)
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Releases up to three references in order and skips any that are null. Set and user maps use it
  /// because they carry a clear callback as well as a value callback.
  /// </summary>
  private async ValueTask DisposeSharedMap(IJSObjectReference? sharedmap, IJSObjectReference? valuecallback, IJSObjectReference? clearcallback)
  {
    if (sharedmap != null)
    {
      await sharedmap.DisposeAsync();
    }
    if (valuecallback != null)
    {
      await valuecallback.DisposeAsync();
    }
    if (clearcallback != null)
    {
      await clearcallback.DisposeAsync();
    }
  }

  /// <summary>
  /// Implements the DisposeAsync pattern
  /// </summary>
  protected virtual async ValueTask DisposeAsyncCore()
  {
    // Cleared before the disposed check, so a repeated call still leaves the instance marked
    // uninitialized.
    _initialized = false;
    if (!_disposed)
    {
      _logger.LogTrace("SharedMapContainer.DisposeAsyncCore [");

      // first clean up all annotation-related shared maps
      foreach (var setone in _annotationSetSharedMapContexts)
      {
        await UnsubscribeSetAsync(setone);
      }
      // The JS-side container teardown runs only when the container and the four base maps with
      // their callbacks are all present. The pan/zoom pair is not part of this check and is passed
      // as it stands.
      if (_jsContainer != null && _jsSharedMap != null && _jsSharedMapValueChangedCallback != null
        && _jsAnnotationSharedMap != null && _jsAnnotationSharedMapValueChangedCallback != null
        && _jsSpotlightImageSharedMap != null && _jsSpotlightImageSharedMapValueChangedCallback != null
        && _jsCallSettingsSharedMap != null && _jsCallSettingsSharedMapValueChangedCallback != null)
      {
        await _jsFluidModule.InvokeVoidAsync("disposeSharedMapContainer", _jsContainer, _jsSharedMap, _jsSharedMapValueChangedCallback,
          _jsAnnotationSharedMap, _jsAnnotationSharedMapValueChangedCallback, _jsSpotlightImageSharedMap, _jsSpotlightImageSharedMapValueChangedCallback,
          _jsCallSettingsSharedMap, _jsCallSettingsSharedMapValueChangedCallback, _jsPanZoomSharedMap, _jsPanZoomSharedMapValueChangedCallback);
      }
      // After JS teardown, the .NET references held by every set and user context are released.
      foreach (var settwo in _annotationSetSharedMapContexts)
      {
        await DisposeSetAsync(settwo);
      }
      // Emptied so that later lookups by set id find nothing.
      _annotationSetSharedMapContexts.Clear();

      // Each map is released after its callback, and each field is then set to null, so a value
      // already released is not used again.
      if (_jsSharedMapValueChangedCallback != null)
      {
        await _jsSharedMapValueChangedCallback.DisposeAsync();
        _jsSharedMapValueChangedCallback = null;
      }
      if (_jsSharedMap != null)
      {
        await _jsSharedMap.DisposeAsync();
        _jsSharedMap = null;
      }

      if (_jsAnnotationSharedMapValueChangedCallback != null)
      {
        await _jsAnnotationSharedMapValueChangedCallback.DisposeAsync();
        _jsAnnotationSharedMapValueChangedCallback = null;
      }
      if (_jsAnnotationSharedMap != null)
      {
        await _jsAnnotationSharedMap.DisposeAsync();
        _jsAnnotationSharedMap = null;
      }

      if (_jsSpotlightImageSharedMapValueChangedCallback != null)
      {
        await _jsSpotlightImageSharedMapValueChangedCallback.DisposeAsync();
        _jsSpotlightImageSharedMapValueChangedCallback = null;
      }
      if (_jsSpotlightImageSharedMap != null)
      {
        await _jsSpotlightImageSharedMap.DisposeAsync();
        _jsSpotlightImageSharedMap = null;
      }

      if (_jsCallSettingsSharedMapValueChangedCallback != null)
      {
        await _jsCallSettingsSharedMapValueChangedCallback.DisposeAsync();
        _jsSpotlightImageSharedMapValueChangedCallback = null;
      }
      if (_jsCallSettingsSharedMap != null)
      {
        await _jsCallSettingsSharedMap.DisposeAsync();
        _jsCallSettingsSharedMap = null;
      }

      if (_jsPanZoomSharedMapValueChangedCallback != null)
      {
        await _jsPanZoomSharedMapValueChangedCallback.DisposeAsync();
        _jsPanZoomSharedMapValueChangedCallback = null;
      }
      if (_jsPanZoomSharedMap != null)
      {
        await _jsPanZoomSharedMap.DisposeAsync();
        _jsPanZoomSharedMap = null;
      }

      // The container and the client are released last, after every map that lives in them.
      if (_jsContainer != null)
      {
        await _jsContainer.DisposeAsync();
        _jsContainer = null;
      }
      if (_jsClient != null)
      {
        await _jsClient.DisposeAsync();
        _jsClient = null;
      }
      // After this, JS can no longer reach the handlers through this reference.
      _thisDotNetRef.Dispose();
      _disposed = true;
      _logger.LogTrace("SharedMapContainer.DisposeAsyncCore ]");
    }
  }

  /// <summary>
  /// Disconnecting is the same as disposing: the instance cannot be used again.
  /// </summary>
  public async Task DisconnectAsync()
  {
    await DisposeAsync();
  }

  /// <summary>
  /// A null, empty or whitespace containerId creates a new container; any other value joins an
  /// existing one. The handler names passed as strings must match the [JSInvokable] method names
  /// exactly.
  /// </summary>
  public async Task InitializeAsync(IJSObjectReference jsClient, string containerId = "")
  {
    if (!_initialized)
    {
      // Set before the first await, so a second call made while this one is pending returns at
      // once without waiting for it.
      _initialized = true;
      _jsClient = jsClient;

      try
      {
        _logger.LogTrace("SharedMapContainer.InitializeAsync [");
        SharedMapContainerInfo sharedMapContainerInfo;
        // For example, "" or "   " takes the create path, while an id from another client's
        // ContainerId takes the get path.
        if (string.IsNullOrWhiteSpace(containerId))
        {
          // JS creates the container with its five maps, attaches one listener per map pointing at
          // the named handlers, and returns the references in the SharedMapContainerInfo shape.
          sharedMapContainerInfo = await _jsFluidModule.InvokeAsync<SharedMapContainerInfo>(
            "createSharedMapContainer", _jsClient, _thisDotNetRef,
            "OnSharedMapValueChanged",
            "OnAnnotationSharedMapValueChanged", "OnSpotlightImageSharedMapValueChanged",
            "OnCallSettingsSharedMapValueChanged", "OnPanZoomSharedMapValueChanged");
        }
        else
        {
          // Same result shape as the create path, but this one opens the container with the given
          // id.
          sharedMapContainerInfo = await _jsFluidModule.InvokeAsync<SharedMapContainerInfo>(
              "getSharedMapContainer", _jsClient, containerId, _thisDotNetRef,
              "OnSharedMapValueChanged",
              "OnAnnotationSharedMapValueChanged", "OnSpotlightImageSharedMapValueChanged",
              "OnCallSettingsSharedMapValueChanged", "OnPanZoomSharedMapValueChanged");
        }

        // All references are stored only after the JS call returns, so a failure leaves every
        // field null.
        ContainerId = sharedMapContainerInfo.ContainerId;
        _jsContainer = sharedMapContainerInfo.Container;
        _jsSharedMap = sharedMapContainerInfo.SharedMap;
        _jsSharedMapValueChangedCallback = sharedMapContainerInfo.SharedMapValueChangedCallback;

        _jsAnnotationSharedMap = sharedMapContainerInfo.AnnotationSharedMap;
        _jsAnnotationSharedMapValueChangedCallback = sharedMapContainerInfo.AnnotationSharedMapValueChangedCallback;

        _jsSpotlightImageSharedMap = sharedMapContainerInfo.SpotlightImageSharedMap;
        _jsSpotlightImageSharedMapValueChangedCallback = sharedMapContainerInfo.SpotlightImageSharedMapValueChangedCallback;

        _jsCallSettingsSharedMap = sharedMapContainerInfo.CallSettingsSharedMap;
        _jsCallSettingsSharedMapValueChangedCallback = sharedMapContainerInfo.CallSettingsSharedMapValueChangedCallback;

        _jsPanZoomSharedMap = sharedMapContainerInfo.StreamPanZoomSharedMap;
        _jsPanZoomSharedMapValueChangedCallback = sharedMapContainerInfo.StreamPanZoomSharedMapValueChangedCallback;

        _logger.LogTrace("SharedMapContainer.InitializeAsync - hooked up to base AnnotationSharedMap  ]");
      }
      catch (JSException e)
      {
        // JS failures are logged, not thrown. The flag is reset so that a later call can retry,
        // and ContainerId stays empty.
        _initialized = false;
        _logger.LogError($"SharedMapContainer::InitializeAsync exception: {e.Message}");
      }
      catch
      {
        // Any other exception is thrown again after the flag is reset, so a retry is still
        // possible.
        _initialized = false;
        throw;
      }
    }
  }

  /// <summary>
  /// Writes to the session map, which is shared by all clients.
  /// </summary>
  public async Task SetSharedMapValueAsync<TValue>(string key, TValue value)
  {
    await SetSharedMapValueCommonAsync(_jsSharedMap, key, value);
  }

  public async Task<TValue?> GetSharedMapValueAsync<TValue>(string key)
  {
    return await GetSharedMapValueCommonAsync<TValue>(_jsSharedMap, key);
  }

  /// <summary>
  /// JS calls this by the name passed in InitializeAsync. Renaming it stops session-map events with
  /// no compile error.
  /// </summary>
  [JSInvokable]
  public void OnSharedMapValueChanged(string key, bool local)
  {
    SharedMapValueChanged?.Invoke(this, new SharedMapValueChangedEventArgs(key, local));
  }

  public async Task SetAnnotationSharedMapValueAsync<TValue>(string key, TValue value)
  {
    await SetSharedMapValueCommonAsync(_jsAnnotationSharedMap, key, value);
  }

  public async Task<TValue?> GetAnnotationSharedMapValueAsync<TValue>(string key)
  {
    return await GetSharedMapValueCommonAsync<TValue>(_jsAnnotationSharedMap, key);
  }

  [JSInvokable]
  public void OnAnnotationSharedMapValueChanged(string key, bool local)
  {
    AnnotationSharedMapValueChanged?.Invoke(this, new SharedMapValueChangedEventArgs(key, local));
  }

  /// <summary>
  /// Shared setter. It throws if the instance is disposed or not initialized, does nothing if the
  /// map reference is null, and only logs a JSException. The value is serialized by JS interop
  /// before JS stores it.
  /// </summary>
  private async Task SetSharedMapValueCommonAsync<TValue>(IJSObjectReference? jsSharedMap, string key, TValue value)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (jsSharedMap != null)
      {
        await jsSharedMap.InvokeVoidAsync("set", key, value);
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::SetSharedMapValueCommonAsync exception: {e.Message}");
    }
  }

  /// <summary>
  /// Makes two round trips, "has" and then "get". A missing key, a null map or a JS error returns
  /// default: for example 0 for int and null for a string or class.
  /// </summary>
  private async Task<TValue?> GetSharedMapValueCommonAsync<TValue>(IJSObjectReference? jsSharedMap, string key)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (jsSharedMap != null && await jsSharedMap.InvokeAsync<bool>("has", key))
      {
        return await jsSharedMap.InvokeAsync<TValue>("get", key);
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::GetSharedMapValueCommonAsync exception: {e.Message}");
    }

    return default;
  }

  /**
   * For some shared maps in certain cirumstances ex. PanZoomShareMaps, we need to retreive the entire content of the map
   */
  private async Task<Dictionary<string, TValue>> GetSharedMapDictionaryAsync<TValue>(IJSObjectReference? jsSharedMap)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    // Starts empty, so a null map or a JS error returns an empty dictionary, never null.
    var sharedMapDictionary = new Dictionary<string, TValue>();
    try
    {
      if (jsSharedMap != null)
      {
        // A single module call returns all entries as one JS object, which is deserialized into
        // the dictionary keyed by map key.
        sharedMapDictionary = await _jsFluidModule.InvokeAsync<Dictionary<string, TValue>>("getSharedMapEntriesObject", jsSharedMap);
      }
    }
    catch (JSException e)
    {
      _logger.LogError(e, "Exception in GetSharedMapDictionaryAsync");
    }
    return sharedMapDictionary;
  }

  /// <summary>
  /// Same guards and error handling as the setter. Deleting a key that is missing is simply passed
  /// on to JS.
  /// </summary>
  private async Task DeleteSharedMapValueCommonAsync(IJSObjectReference? jsSharedMap, string key)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (jsSharedMap != null)
      {
        await jsSharedMap.InvokeVoidAsync("delete", key);
      }
    }
    catch (JSException e)
    {
      _logger.LogError(e, "Exception in DeleteSharedMapValueCommonAsync");
    }
  }

  /// <summary>
  /// Simple helper method to get a list of each setid in use (annotation already exists for given setid)
  /// </summary>
  /// <param name="setid"></param>
  /// <returns></returns>
  public async Task<bool> GetAnnotationSetSharedMapValueExistsAsync(string setid)
  {
    // Set ids are the keys of the annotation map. AddAnnotationSetAsync uses this to choose
    // between creating a set map and connecting to one.
    return await GetSharedMapValueExistsAsync(_jsAnnotationSharedMap, setid);
  }

  /// <summary>
  /// Only sets already added locally are searched. An unknown set id returns false without any call
  /// to JS.
  /// </summary>
  public async Task<bool> GetAnnotationUserSharedMapValueExistsAsync(string setid, string userid)
  {
    AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
    if (assmc != null)
    {
      return await GetSharedMapValueExistsAsync(assmc.SharedMap, userid);
    }
    return false;
  }

  /// <summary>
  /// Shared existence check. A null map or a JS error returns false, so false does not tell absence
  /// apart from failure.
  /// </summary>
  private async Task<bool> GetSharedMapValueExistsAsync(IJSObjectReference? sharedMap, string key)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (sharedMap != null)
      {
        return await sharedMap.InvokeAsync<bool>("has", key);
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::GetSharedMapValueExistsAsync exception: {e.Message}");
    }

    return false;
  }

  /// <summary>
  /// Helper method to get a Telestration Item for the given set & user
  /// </summary>
  /// <param name="setid"></param>
  /// <param name="userId"></param>
  /// <param name="key"></param>
  /// <returns></returns>
  public async Task<string> GetAnnotationUserSharedMapItemAsync(string setid, string userId, string key)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      // Returns string.Empty when the set or user has not been added locally, when the key is
      // missing, or on a JS error.
      AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
      if (assmc != null)
      {
        AnnotationUserSharedMapContext? ausmc = assmc.AnnotationUserSharedMapContexts.FirstOrDefault(t => t.UserId == userId);
        if (ausmc != null && ausmc.SharedMap != null && await ausmc.SharedMap.InvokeAsync<bool>("has", key))
        {
          return await ausmc.SharedMap.InvokeAsync<string>("get", key);
        }
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::GetAnnotationUserSharedMapItemAsync exception: {e.Message}");
    }

    return string.Empty;
  }

  /// <summary>
  /// Helper method called from annottion group to get pre-existign annotation sets
  /// </summary>
  /// <returns></returns>
  public async Task LoadExistingAnnotationSetsAsync(Func<string, bool, Task> annotationSetSharedMapCallback, Func<string, string, bool, Task> annotationUserSharedMapCallback)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace("SharedMapContainer.LoadExistingAnnotationSets  [");
      // Does nothing, without error, unless the container and the annotation map are both present.
      if (_jsContainer != null && _jsAnnotationSharedMap != null)
      {
        // get the base shared map & simulate it being born for each setid already in use
        string[] setKeys = (await _jsFluidModule.InvokeAsync<string>("getSharedMapKeys", _jsAnnotationSharedMap))
          .Split(',', StringSplitOptions.RemoveEmptyEntries);

        // "getSharedMapKeys" returns the keys as one comma-joined string. Empty entries are
        // dropped, so "" gives no keys and "a,,b" gives two.
        foreach (var setKey in setKeys)
        {
          _logger.LogTrace("SharedMapContainer.LoadExistingAnnotationSets - set callback for " + setKey);
          // The false flag marks these as existing entries, not local changes. The callback has to
          // add the set to the context list, for example through AddAnnotationSetAsync, or the
          // user lookup below finds nothing.
          await annotationSetSharedMapCallback(setKey, false);   // issue event that we have a new AnnotationSet being used

          // Nested inside AnnotationSet, we will find a list of AnnotationUsers that already exist
          // call the existing AnnotationSet/AnnotationUser shared map subscription callback for any annotationuser found
          // trigger saved annotation load
          await LoadExistingAnnotationUsersAsync(setKey, annotationUserSharedMapCallback);       // will issue event for each user already using this set
        }
      }
      _logger.LogTrace("SharedMapContainer.LoadExistingAnnotationSets  ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer.LoadExistingAnnotationSets exception: {e.Message}");
    }
  }

  /// <summary>
  /// Finds users only for sets already in the context list. For an unknown set id it logs and
  /// returns without calling the callback.
  /// </summary>
  public async Task LoadExistingAnnotationUsersAsync(string setId, Func<string, string, bool, Task> annotationUserSharedMapCallback)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace($"SharedMapContainer.LoadExistingAnnotationUsers {setId} [");
      if (_jsContainer != null && _jsAnnotationSharedMap != null)
      {
        // find the sharedContext for the given setId
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(s => s.SetId == setId);
        // A set whose map reference is null is skipped as if it were unknown.
        if (assmc != null && assmc.SharedMap != null)
        {
          // grab all users inside this set
          string[] userKeys = (await _jsFluidModule.InvokeAsync<string>("getSharedMapKeys", assmc.SharedMap))
            .Split(',', StringSplitOptions.RemoveEmptyEntries);
          // issue events for each user
          foreach (var useKey in userKeys)
          {
            _logger.LogTrace($"SharedMapContainer.LoadExistingAnnotationSets - user callback for {setId}, u={useKey}");
            // Called once per user key with local = false. Items are replayed only later, by
            // LoadExistingAnnotationUserItemsAsync, for users that the callback added.
            await annotationUserSharedMapCallback(setId, useKey, false);    // issue event that we have a new AnnotationUser by same Id
          }
        }
      }
      _logger.LogTrace($"SharedMapContainer.LoadExistingAnnotationUsers  ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer.LoadExistingAnnotationUsers exception: {e.Message}");
    }
  }

  /// <summary>
  /// Walks every set context and user context already added, and asks JS to replay each user map's
  /// items through OnAnnotationUserSharedMapValueChanged. Users not yet added through
  /// AddAnnotationUserAsync are not replayed.
  /// </summary>
  public async Task LoadExistingAnnotationUserItemsAsync()
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace("SharedMapContainer.LoadExistingAnnotationUserItems  [");
      if (_jsContainer != null)
      {
        foreach (AnnotationSetSharedMapContext assmc in _annotationSetSharedMapContexts)
        {
          foreach (AnnotationUserSharedMapContext ausmc in assmc.AnnotationUserSharedMapContexts)
          {
            _logger.LogTrace($"SharedMapContainer.LoadExistingAnnotationUserItems - s={assmc.SetId} u={ausmc.UserId}");
            // The replay uses the same handler name as the live listener, so subscribers see
            // loaded items as ordinary value-changed events.
            await _jsFluidModule.InvokeVoidAsync("loadExistingAnnotationUserItems", ausmc.SharedMap, assmc.SetId, ausmc.UserId,
                _thisDotNetRef, "OnAnnotationUserSharedMapValueChanged");
          }
        }
      }
      _logger.LogTrace("SharedMapContainer.LoadExistingAnnotationUserItems  ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer.LoadExistingAnnotationUserItems exception: {e.Message}");
    }
  }


  /// <summary>
  /// Method that will sub to an annotationset id (get a shared map subscription for new annotationservice page)
  /// </summary>
  /// <param name="setid"></param>
  /// <returns></returns>
  public async Task AddAnnotationSetAsync(string setid)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace($"SharedMapContainer.AddAnnotationSet - {setid} [");
      // Needs the container and the annotation map. Without them the call is a logged no-op.
      if (_jsContainer != null && _jsAnnotationSharedMap != null)
      {
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
        // Idempotent: a set id already in the list is left as it is and no second listener is
        // attached.
        if (assmc == null)
        {
          AnnotationSharedMapInfo annotationSharedMapInfo;
          // If the id is already a key in the annotation map, another client made the set, so this
          // client connects instead of creating.
          if (!(await GetAnnotationSetSharedMapValueExistsAsync(setid)))
          {
            // Creating needs the container as well as the annotation map, because the new set map
            // is made in the container and registered under setid.
            annotationSharedMapInfo = await _jsFluidModule.InvokeAsync<AnnotationSharedMapInfo>(
              "createAnnotationSetSharedMap", _jsContainer, _jsAnnotationSharedMap, setid,
              _thisDotNetRef,
              "OnAnnotationSetSharedMapValueChanged",
              "OnAnnotationSetSharedMapClear");
          }
          else
          {
            annotationSharedMapInfo = await _jsFluidModule.InvokeAsync<AnnotationSharedMapInfo>(
              "connectToAnnotationSetSharedMap", _jsAnnotationSharedMap, setid,
              _thisDotNetRef,
              "OnAnnotationSetSharedMapValueChanged",
              "OnAnnotationSetSharedMapClear");
          }
          // The context owns the set map and both callbacks until RemoveAnnotationSetAsync or
          // disposal releases them.
          assmc = new AnnotationSetSharedMapContext(setid,
            annotationSharedMapInfo.SharedMap, annotationSharedMapInfo.SharedMapValueChangedCallback,
            annotationSharedMapInfo.SharedMapClearCallback);
          _annotationSetSharedMapContexts.Add(assmc);
          _logger.LogTrace("SharedMapContainer.AddAnnotationSet - now hooked up to " + setid);
        }
      }
      _logger.LogTrace($"SharedMapContainer.AddAnnotationSet - {setid} ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::AddAnnotationSetAsync exception: {e.Message}");
    }
  }

  // Just remnoves from JS.  
  // Blazor message handler needs to tell annotationsets to get rid of its local lists
  public async Task RemoveAnnotationSetAsync(string setid)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace("SharedMapContainer.RemoveAnnotationSet - " + setid + " [");
      if (_jsContainer != null && _jsAnnotationSharedMap != null)
      {
        // An unknown set id makes the call a logged no-op.
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
        if (assmc != null)
        {
          // first, make sure we are unsubbed from the setcollection
          await UnsubscribeSetAsync(assmc);
          // Listeners are detached before the key is deleted and the references released, so this
          // instance's set and user handlers are off first.
          _logger.LogTrace("SharedMapContainer.RemoveAnnotationSet - " + setid + " - unsubscribed from Set/User callbacks");

          // Removes the set id from the annotation map shared by all clients, not just from this
          // instance.
          await _jsAnnotationSharedMap.InvokeAsync<bool>("delete", assmc.SetId);

          // Releases the .NET references of the set map and of every user map under it.
          await DisposeSetAsync(assmc);

          // Removed from the list last, so a JSException thrown earlier leaves the context in
          // place.
          _annotationSetSharedMapContexts.Remove(assmc);

          _logger.LogTrace("SharedMapContainer.RemoveAnnotationSet - " + setid + " - DISPOSED ");
        }
      }

      _logger.LogTrace("SharedMapContainer.RemoveAnnotationSet - " + setid + " ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::RemoveAnnotationSetAsync exception: {e.Message}");
    }
  }

  /// <summary>
  /// Needs the set to have been added first; otherwise nothing happens. The user id is a key inside
  /// the set's map.
  /// </summary>
  public async Task AddAnnotationUserAsync(string setid, string userIdKey)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace($"SharedMapContainer.AddAnnotationUser - s={setid} u={userIdKey} [");
      if (_jsContainer != null)
      {
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
        if (assmc != null)
        {
          // Checked in JS before the local lookup, so a user made by another client is joined, not
          // created again.
          bool exists = await GetSharedMapValueExistsAsync(assmc.SharedMap, userIdKey);

          AnnotationUserSharedMapContext? ausmc = assmc.AnnotationUserSharedMapContexts.FirstOrDefault(c => c.UserId == userIdKey);
          // Idempotent per user id within a set.
          if (ausmc == null)
          {
            AnnotationSharedMapInfo annotationSharedMapInfo;
            if (!exists)
            {
              annotationSharedMapInfo = await _jsFluidModule.InvokeAsync<AnnotationSharedMapInfo>(
                "createAnnotationUserSharedMap", _jsContainer, assmc.SharedMap, setid, userIdKey,
                _thisDotNetRef,
                "OnAnnotationUserSharedMapValueChanged", "OnAnnotationUserSharedMapClear");
            }
            else
            {
              annotationSharedMapInfo = await _jsFluidModule.InvokeAsync<AnnotationSharedMapInfo>(
                "connectToAnnotationUserSharedMap", assmc.SharedMap, setid, userIdKey,
                _thisDotNetRef,
                "OnAnnotationUserSharedMapValueChanged", "OnAnnotationUserSharedMapClear");
            }

            // The user context owns its map and both callbacks, and is released with its set.
            ausmc = new AnnotationUserSharedMapContext(userIdKey,
              annotationSharedMapInfo.SharedMap, annotationSharedMapInfo.SharedMapValueChangedCallback,
              annotationSharedMapInfo.SharedMapClearCallback);
            assmc.AnnotationUserSharedMapContexts.Add(ausmc);
            _logger.LogTrace("SharedMapContainer.AddAnnotationUser - all hooked up s=" + setid + " u=" + userIdKey);
          }
        }
      }
      _logger.LogTrace($"SharedMapContainer.AddAnnotationUser - s={setid} u={userIdKey} ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::AddAnnotationUserAsync exception: {e.Message}");
    }
  }

  /// <summary>
  /// Stores jsonitem unchanged under key in the user's map. It is a silent no-op if the set or user
  /// has not been added locally.
  /// </summary>
  public async Task AddLocalAnnotationItem(string setid, string userIdKey, string key, string jsonitem)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace($"SharedMapContainer.AddLocalAnnotationItem - s={setid} u={userIdKey} k={key} [");
      if (_jsContainer != null)
      {
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
        if (assmc != null)
        {
          AnnotationUserSharedMapContext? ausmc = assmc.AnnotationUserSharedMapContexts.FirstOrDefault(t => t.UserId == userIdKey);
          if (ausmc != null && ausmc.SharedMap != null)
          {
            await ausmc.SharedMap.InvokeVoidAsync("set", key, jsonitem);
          }
        }
      }

      _logger.LogTrace($"SharedMapContainer.AddLocalAnnotationItem - s={setid} u={userIdKey} k={key} ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::AddLocalAnnotationUser exception: {e.Message}");
    }
  }

  /// <summary>
  /// Deletes key from the user's map, with the same silent no-op when the set or user is unknown
  /// locally.
  /// </summary>
  public async Task RemoveLocalAnnotationItem(string setid, string userIdKey, string key)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (_jsContainer != null)
      {
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
        if (assmc != null)
        {
          AnnotationUserSharedMapContext? ausmc = assmc.AnnotationUserSharedMapContexts.FirstOrDefault(t => t.UserId == userIdKey);
          if (ausmc != null && ausmc.SharedMap != null)
          {
            await ausmc.SharedMap.InvokeVoidAsync("delete", key);
          }
        }
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::AddLocalTelstrationUser exception: {e.Message}");
    }
  }

  /// <summary>
  /// Clears every user map in the set but keeps the set map and its user entries, so the users stay
  /// registered.
  /// </summary>
  public async Task ClearAnnotationAsync(string setid)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (_jsContainer != null)
      {
        AnnotationSetSharedMapContext? assmc = _annotationSetSharedMapContexts.FirstOrDefault(c => c.SetId == setid);
        if (assmc != null)
        {
          foreach (AnnotationUserSharedMapContext annotationUserSharedMapContext in assmc.AnnotationUserSharedMapContexts)
          {
            // Each user map is cleared in turn; a JSException stops the loop at that user and is
            // logged.
            await annotationUserSharedMapContext.SharedMap.InvokeVoidAsync("clear");
          }
        }
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::AddLocalTelstrationUser exception: {e.Message}");
    }
  }

  /// <summary>
  /// JS calls this for the set maps by the name given in AddAnnotationSetAsync.
  /// </summary>
  [JSInvokable]
  public void OnAnnotationSetSharedMapValueChanged(string setId, string key, bool local)
  {
    AnnotationSetSharedMapValueChanged?.Invoke(this, new AnnotationSetSharedMapValueChangedEventArgs(setId, key, local));
  }

  [JSInvokable]
  public void OnAnnotationSetSharedMapClear(string setId, bool local)
  {
    AnnotationSetSharedMapClear?.Invoke(this, new AnnotationSetSharedMapClearEventArgs(setId, local));
  }

  /// <summary>
  /// Reached both from the live user-map listener and from the replay in
  /// LoadExistingAnnotationUserItemsAsync.
  /// </summary>
  [JSInvokable]
  public void OnAnnotationUserSharedMapValueChanged(string setId, string userIdKey, string key, bool local)
  {
    AnnotationUserSharedMapValueChanged?.Invoke(this, new AnnotationUserSharedMapValueChangedEventArgs(setId, userIdKey, key, local));
  }

  [JSInvokable]
  public void OnAnnotationUserSharedMapClear(string setId, string userIdKey, bool local)
  {
    AnnotationUserSharedMapClear?.Invoke(this, new AnnotationUserSharedMapClearEventArgs(setId, userIdKey, local));
  }

  /// <summary>
  /// Detaches JS listeners only and disposes nothing; DisposeSetAsync does that. A set or user
  /// missing either callback is skipped.
  /// </summary>
  private async Task UnsubscribeSetAsync(AnnotationSetSharedMapContext setContext)
  {
    if (_jsFluidModule != null)
    {
      if (setContext.ValueChangedCallback != null && setContext.ClearCallback != null)
      {
        _logger.LogTrace("SharedMapContainer.UnsubscribeSet - s=" + setContext.SetId);
        await _jsFluidModule.InvokeVoidAsync("unsubscribeFromAnnotationSharedMapEvents",
          setContext.SharedMap, setContext.ValueChangedCallback, setContext.ClearCallback);
      }
      foreach (AnnotationUserSharedMapContext usershareditem in setContext.AnnotationUserSharedMapContexts)
      {
        if (usershareditem.ValueChangedCallback != null && usershareditem.ClearCallback != null)
        {
          _logger.LogTrace("SharedMapContainer.UnsubscribeSet - s=" + setContext.SetId + " u=" + usershareditem.UserId);
          await _jsFluidModule.InvokeVoidAsync("unsubscribeFromAnnotationSharedMapEvents",
          usershareditem.SharedMap, usershareditem.ValueChangedCallback, usershareditem.ClearCallback);
        }
      }
    }
  }

  /// <summary>
  /// Releases references without detaching JS listeners. Both callers run UnsubscribeSetAsync
  /// first.
  /// </summary>
  private async Task DisposeSetAsync(AnnotationSetSharedMapContext setContext)
  {
    _logger.LogTrace("SharedMapContainer.DisposeSetAsync - s=" + setContext.SetId);
    await DisposeSharedMap(setContext.SharedMap, setContext.ValueChangedCallback, setContext.ClearCallback);
    foreach (AnnotationUserSharedMapContext usersharedctx in setContext.AnnotationUserSharedMapContexts)
    {
      _logger.LogTrace("SharedMapContainer.DisposeSetAsync - s=" + setContext.SetId + " u=" + usersharedctx.UserId);
      await DisposeSharedMap(usersharedctx.SharedMap, usersharedctx.ValueChangedCallback, usersharedctx.ClearCallback);
    }
  }

  /// <summary>
  /// Checks if a spotlight image shared map value exists
  /// </summary>
  /// <param name="imageKey"></param>
  /// <returns>true if value exists, false otherwise</returns>
  public async Task<bool> GetSpotlightImageSharedMapValueExistsAsync(string imageKey)
  {
    // Image keys are the keys of the spotlight-image map; a null map returns false.
    return await GetSharedMapValueExistsAsync(_jsSpotlightImageSharedMap, imageKey);
  }

  /// <summary>
  /// Gets a value from the spotlight image shared map
  /// </summary>
  /// <typeparam name="TValue"></typeparam>
  /// <param name="imageKey"></param>
  /// <returns>Value as defined by TValue</returns>
  public async Task<TValue?> GetSpotlightImageSharedMapValueAsync<TValue>(string imageKey)
  {
    return await GetSharedMapValueCommonAsync<TValue>(_jsSpotlightImageSharedMap, imageKey);
  }

  /// <summary>
  /// Sets a value in the spotlight image shared map
  /// </summary>
  /// <typeparam name="TValue"></typeparam>
  /// <param name="imageKey"></param>
  /// <param name="value"></param>
  /// <returns></returns>
  public async Task SetSpotlightImageSharedMapValueAsync<TValue>(string imageKey, TValue value)
  {
    await SetSharedMapValueCommonAsync(_jsSpotlightImageSharedMap, imageKey, value);
  }

  /// <summary>
  /// Stores the JSON text as given under imageKey, with the same guards as the shared setter.
  /// </summary>
  public async Task AddSpotlightImageAsync(string imageKey, string jsonSpotlightImage)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (_jsSpotlightImageSharedMap != null)
      {
        await _jsSpotlightImageSharedMap.InvokeVoidAsync("set", imageKey, jsonSpotlightImage);
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::RemoveSpotlightImageSharedMapValueCommonAsync exception: {e.Message}");
    }
  }

  /// <summary>
  /// Removes imageKey from the spotlight-image map shared by all clients.
  /// </summary>
  public async Task RemoveSpotlightImageAsync(string imageKey)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      if (_jsSpotlightImageSharedMap != null)
      {
        await _jsSpotlightImageSharedMap.InvokeVoidAsync("delete", imageKey);
      }
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer::RemoveSpotlightImageSharedMapValueCommonAsync exception: {e.Message}");
    }
  }

  /// <summary>
  /// Helper method called when sending spotlight images.  Gets overall list of spotlight images already in shared map.
  /// </summary>
  /// <returns></returns>
  public async Task LoadExistingSpotlightImagesAsync(Func<string, bool, Task> spotlightImageSharedMapCallback)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace("SharedMapContainer.LoadExistingSpotlightImagesAsync  [");
      // Without the container and the spotlight map, no callbacks are made.
      if (_jsContainer != null && _jsSpotlightImageSharedMap != null)
      {
        // get the base shared map & simulate it being born for each spotlight key already in use
        string[] spotlightKeys = (await _jsFluidModule.InvokeAsync<string>("getSharedMapKeys", _jsSpotlightImageSharedMap))
          .Split(',', StringSplitOptions.RemoveEmptyEntries);

        foreach (var spotlightKey in spotlightKeys)
        {
          _logger.LogTrace("SharedMapContainer.LoadExistingSpotlightImagesAsync - call callback for " + spotlightKey);
          // Called once per existing image key with local = false, using the same comma-split key
          // list as the annotation loaders.
          await spotlightImageSharedMapCallback(spotlightKey, false);   // issue event for each spotlight image already present
        }
      }
      _logger.LogTrace("SharedMapContainer.LoadExistingSpotlightImagesAsync  ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer.LoadExistingSpotlightImagesAsync exception: {e.Message}");
    }
  }

  [JSInvokable]
  public void OnSpotlightImageSharedMapValueChanged(string imageKey, bool local)
  {
    SpotlightImageSharedMapValueChanged?.Invoke(this, new SharedMapValueChangedEventArgs(imageKey, local));
  }

  public async Task<bool> GetCallSettingsSharedMapValueExistsAsync(string key)
  {
    return await GetSharedMapValueExistsAsync(_jsCallSettingsSharedMap, key);
  }

  public async Task<string?> GetCallSettingsSharedMapValueAsync(string key)
  {
    // Typed as string?, so a missing key returns null instead of throwing.
    return await GetSharedMapValueCommonAsync<string?>(_jsCallSettingsSharedMap, key);
  }

  public async Task SetCallSettingsSharedMapValueAsync(string key, string value)
  {
    await SetSharedMapValueCommonAsync(_jsCallSettingsSharedMap, key, value);
  }

  /// <summary>
  /// Method that will get any preexisting callsettings keys and then read each key for its value
  /// </summary>
  /// <param name="callSettingsSharedMapCallback"></param>
  /// <returns></returns>
  public async Task LoadExistingCallSettingsAsync(Func<Dictionary<string, string>, bool, Task> callSettingsSharedMapCallback)
  {
    if (_disposed)
    {
      throw DisposedException();
    }
    if (!_initialized)
    {
      throw NotInitializedException();
    }

    try
    {
      _logger.LogTrace("SharedMapContainer.LoadExistingCallSettingsAsync  [");
      // Unlike the per-key loaders, this gathers every setting and calls the callback once.
      if (_jsContainer != null && _jsCallSettingsSharedMap != null)
      {
        // get the shared map & simulate it being born for each kay already in use
        var existingCallSettings = new Dictionary<string, string>();

        string[] keys = (await _jsFluidModule.InvokeAsync<string>("getSharedMapKeys", _jsCallSettingsSharedMap))
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

        // Each key costs two more round trips (has, then get). For example, the keys "mute,layout"
        // with layout deleted in the meantime give a dictionary holding only mute.
        foreach (var key in keys)
        {
          var value = await GetCallSettingsSharedMapValueAsync(key);

          if (value != null)
          {
            existingCallSettings[key] = value;
            _logger.LogTrace($"SharedMapContainer.LoadExistingCallSettingsAsync - adding {key} = {value}");
          }
        }

        // Called even when the dictionary is empty, so subscribers always receive an initial
        // state.
        await callSettingsSharedMapCallback(existingCallSettings, false);   // issue event 
      }
      _logger.LogTrace("SharedMapContainer.LoadExistingCallSettingsAsync  ]");
    }
    catch (JSException e)
    {
      _logger.LogError($"SharedMapContainer.LoadExistingCallSettingsAsync exception: {e.Message}");
    }
  }

  [JSInvokable]
  public void OnCallSettingsSharedMapValueChanged(string key, bool local)
  {
    CallSettingsSharedMapValueChanged?.Invoke(this, new SharedMapValueChangedEventArgs(key, local));
  }

  /// <summary>
  /// Removes one pan/zoom entry through the shared delete helper.
  /// </summary>
  public async Task DeletePanZoomSharedMapValueAsync(string key)
  {
    await DeleteSharedMapValueCommonAsync(_jsPanZoomSharedMap, key);
  }

  /// <summary>
  /// Returns every pan/zoom entry in one call, keyed by map key, or an empty dictionary.
  /// </summary>
  public async Task<Dictionary<string, StreamPanZoomTransformation>> GetAllPanZoomSharedMapValuesAsync()
  {
    return await GetSharedMapDictionaryAsync<StreamPanZoomTransformation>(_jsPanZoomSharedMap);
  }

  public async Task<StreamPanZoomTransformation?> GetPanZoomSharedMapValueAsync(string key)
  {
    // A missing key or a JS error returns null.
    return await GetSharedMapValueCommonAsync<StreamPanZoomTransformation?>(_jsPanZoomSharedMap, key);
  }

  /// <summary>
  /// Unlike the other setters, this one has no disposed or initialized guard and no JSException
  /// handling, so a JS failure reaches the caller. A null map makes it a silent no-op.
  /// </summary>
  public async Task SetPanZoomSharedMapValue(string key, StreamPanZoomTransformation streamPanZoomTransformation)
  {
    if (_jsPanZoomSharedMap != null)
    {
      await _jsPanZoomSharedMap.InvokeVoidAsync("set", key, streamPanZoomTransformation);
    }
  }

  /// <summary>
  /// JS calls this by the name passed in InitializeAsync.
  /// </summary>
  [JSInvokable]
  public void OnPanZoomSharedMapValueChanged(string key, bool local)
  {
    PanZoomSharedMapValueChanged?.Invoke(this, new SharedMapValueChangedEventArgs(key, local));
  }

  /// <summary>
  /// Raised if one of the member functions is called after the container has been disposed.
  /// </summary>
  /// <returns>Exceptiion</returns>
  private static InvalidOperationException DisposedException()
  {
    // Returned, not thrown, so callers write "throw DisposedException()" and the throw stays
    // visible at each call site.
    return new InvalidOperationException("SharedMapContainer has been disposed.");
  }

  /// <summary>
  /// Raised if our object has not been initialized properly. Should use SharedMapContainerFactory.
  /// </summary>
  /// <returns>Exceptiion</returns>
  private static InvalidOperationException NotInitializedException()
  {
    // Every guarded method checks this after the disposed check, so disposal takes precedence.
    return new InvalidOperationException("SharedMapContainer has not been initialized properly.");
  }

  /// <summary>
  /// The shape JS returns from createSharedMapContainer and getSharedMapContainer. Properties are
  /// matched by name when the result is deserialized, so renaming one leaves the matching field
  /// empty.
  /// </summary>
  public record SharedMapContainerInfo(
    string ContainerId,
    IJSObjectReference Container,
    IJSObjectReference SharedMap,
    IJSObjectReference SharedMapValueChangedCallback,
    IJSObjectReference AnnotationSharedMap,
    IJSObjectReference AnnotationSharedMapValueChangedCallback,
    IJSObjectReference SpotlightImageSharedMap,
    IJSObjectReference SpotlightImageSharedMapValueChangedCallback,
    IJSObjectReference CallSettingsSharedMap,
    IJSObjectReference CallSettingsSharedMapValueChangedCallback,
    IJSObjectReference StreamPanZoomSharedMap,
    IJSObjectReference StreamPanZoomSharedMapValueChangedCallback);

  /// <summary>
  /// The shape JS returns for a set or user map: the map, its value-changed listener and its clear
  /// listener. All three are kept so they can be unsubscribed and released later.
  /// </summary>
  public record AnnotationSharedMapInfo(
    IJSObjectReference SharedMap,
    IJSObjectReference SharedMapValueChangedCallback,
    IJSObjectReference SharedMapClearCallback);
}
