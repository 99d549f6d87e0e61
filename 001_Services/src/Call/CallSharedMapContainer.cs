/*
 * Bridges a shared-map container and the call UI. Local changes are written to the container:
 * annotation sets, users and items, spotlight images, call settings, pan/zoom transforms and a
 * collection timestamp. Change events coming back from the container are filtered, re-read and
 * handed to delegates the caller registers. Apart from pan/zoom, events marked Local are skipped,
 * so a client does not re-apply its own writes; remote events are re-read to decide between add
 * and remove. The delegate fields stay null until a Register method sets them, and each invocation
 * checks for null, so events before registration reach no delegate. The Load…ForExistingCall
 * methods replay current state through the same remote paths for a client joining a running call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PiModels = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

public class CallSharedMapContainer : ObservableObject, ICallSharedMapContainer
{
    /// <summary>
    /// Key in the general shared map that holds the collection's last-updated DateTime;
    /// _container_CollectionUpdatedValueChanged reacts only to this key.
    /// </summary>
    private const string CollectionLastUpdatedKey = "collectionLastUpdated";
    private readonly ISharedMapContainer _container;
    private AddAnnotationSetDelegate? AddAnnotationSetCallback;
    private RemoveAnnotationSetDelegate? RemoveAnnotationSetCallback;
    private ClearAnnotationSetDelegate? ClearAnnotationSetCallback;
    private AddAnnotationUserDelegate? AddAnnotationUserCallback;
    private AddAnnotationItemDelegate? AddAnnotationItemForUserCallback;
    private RemoveAnnotationItemDelegate? RemoveAnnotationItemForUserCallback;
    private ClearAnnotationUserDelegate? ClearAnnotationForUserCallback;
    private AddSpotlightImageDelegate? AddSpotlightImageCallback;
    private RemoveSpotlightImageDelegate? RemoveSpotlightImageCallback;
    private CallSettingsUpdatedDelegate? CallSettingsUpdatedCallback;
    private PanZoomTransformationUpdatedDelegate? PanZoomTransformationUpdatedCallback;
    private CollectionUpdatedDelegate? CollectionUpdatedCallback;
    /// <summary>
    /// Each pan/zoom method checks this first; when it is false they write nothing and return an
    /// empty dictionary or null.
    /// </summary>
    public bool IsPanZoomAvailable { get => _container != null && _container.IsPanZoomAvailable; }

    /// <summary>
    /// Id of the local user, set by RegisterAnnotationCallbacks. It is added to each remotely
    /// created annotation set in AddOrRemoveAnnotationSetRemoteAsync.
    /// </summary>
    private string _localLibreUserId = string.Empty;

    public CallSharedMapContainer(ISharedMapContainer container)
    {
        _container = container;
        _container.AnnotationSharedMapValueChanged += _container_AnnotationSharedMapValueChanged;
        _container.AnnotationSetSharedMapValueChanged += _container_AnnotationSetSharedMapValueChanged;
        _container.AnnotationSetSharedMapClear += _container_AnnotationSetSharedMapClear;
        _container.AnnotationUserSharedMapValueChanged += _container_AnnotationUserSharedMapValueChanged;
        _container.AnnotationUserSharedMapClear += _container_AnnotationUserSharedMapClear;
        _container.SpotlightImageSharedMapValueChanged += _container_SpotlightImageSharedMapValueChanged;
        _container.CallSettingsSharedMapValueChanged += _container_CallSettingsSharedMapValueChanged;
        // SharedMapValueChanged fires for any key of the general map; the handler filters it down
        // to CollectionLastUpdatedKey.
        _container.SharedMapValueChanged += _container_CollectionUpdatedValueChanged;

        // Pan/zoom changes are subscribed only if available at construction. DisconnectAsync
        // re-checks the same property to decide whether to unsubscribe, so the two results must
        // agree.
        if (IsPanZoomAvailable)
        {
            _container.PanZoomSharedMapValueChanged += _container_PanZoomSharedMapValueChanged;
        }
    }

    public async Task DisconnectAsync()
    {
        if (_container != null)
        {
            _container.AnnotationSharedMapValueChanged -= _container_AnnotationSharedMapValueChanged;
            _container.AnnotationSetSharedMapValueChanged -= _container_AnnotationSetSharedMapValueChanged;
            _container.AnnotationSetSharedMapClear -= _container_AnnotationSetSharedMapClear;
            _container.AnnotationUserSharedMapValueChanged -= _container_AnnotationUserSharedMapValueChanged;
            _container.AnnotationUserSharedMapClear -= _container_AnnotationUserSharedMapClear;
            _container.SpotlightImageSharedMapValueChanged -= _container_SpotlightImageSharedMapValueChanged;
            _container.CallSettingsSharedMapValueChanged -= _container_CallSettingsSharedMapValueChanged;
            _container.SharedMapValueChanged -= _container_CollectionUpdatedValueChanged;

            if (IsPanZoomAvailable)
            {
                _container.PanZoomSharedMapValueChanged -= _container_PanZoomSharedMapValueChanged;
            }

            AddAnnotationSetCallback = null;
            RemoveAnnotationSetCallback = null;
            ClearAnnotationSetCallback = null;
            AddAnnotationUserCallback = null;
            AddAnnotationItemForUserCallback = null;
            RemoveAnnotationItemForUserCallback = null;
            ClearAnnotationForUserCallback = null;
            CallSettingsUpdatedCallback = null;
            PanZoomTransformationUpdatedCallback = null;
            CollectionUpdatedCallback = null;
            // Handlers are detached and callbacks cleared before awaiting the container's own
            // disconnect, so later container events no longer reach this object.
            await _container.DisconnectAsync();
        }
    }

    public void RegisterAnnotationCallbacks(string libreUserId, AddAnnotationSetDelegate addAnnoSet, RemoveAnnotationSetDelegate removeAnnoSet, ClearAnnotationSetDelegate clearAnnotationSet, AddAnnotationUserDelegate addAnnoUser, AddAnnotationItemDelegate addAnnoItem, RemoveAnnotationItemDelegate removeAnnoItem, ClearAnnotationUserDelegate clearAnnotation)
    {
        // The user id is kept even without a container, while the callbacks are stored only when
        // one exists.
        _localLibreUserId = libreUserId;

        if (_container != null)
        {
            AddAnnotationSetCallback = addAnnoSet;
            RemoveAnnotationSetCallback = removeAnnoSet;
            ClearAnnotationSetCallback = clearAnnotationSet;
            AddAnnotationUserCallback = addAnnoUser;
            AddAnnotationItemForUserCallback = addAnnoItem;
            RemoveAnnotationItemForUserCallback = removeAnnoItem;
            ClearAnnotationForUserCallback = clearAnnotation;
        }
    }

    public async Task AddAnnotationLocalSetAsync(string setid)
    {
        if (_container != null)
        {
            await _container.AddAnnotationSetAsync(setid);
        }
    }

    public async Task RemoveAnnotationSetLocalAsync(string setid)
    {
        if (_container != null)
        {
            await _container.RemoveAnnotationSetAsync(setid);
        }
    }

    public async Task AddlAnnotationUserLocalAsync(string setid, string userId)
    {
        if (_container != null)
        {
            await _container.AddAnnotationUserAsync(setid, userId);
        }
    }

    /// <summary>
    /// Existing sets and their users go through the same remote handlers as live events, so entries
    /// the loader flags as local are skipped. User items are loaded afterwards in a separate call
    /// that passes no callback.
    /// </summary>
    public async Task LoadAnnotationForExistingCallAsync()
    {
        if (_container != null)
        {
            await _container.LoadExistingAnnotationSetsAsync(
                async (setid, local) =>
                {
                    await AddOrRemoveAnnotationSetRemoteAsync(setid, local);
                },
                async (setid, userid, local) =>
                {
                    await AddOrRemoveAnnotationUserRemoteAsync(setid, userid, local);
                });

            await _container.LoadExistingAnnotationUserItemsAsync();
        }
    }

    /// <summary>
    /// An empty key or empty JSON makes this a no-op; setid and userId are passed on without
    /// checks.
    /// </summary>
    public async Task AddAnnotationItemForUserAsync(string setid, string userId, string key, string jsonitem)
    {
        if (_container != null && !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(jsonitem))
        {
            await _container.AddLocalAnnotationItem(setid, userId, key, jsonitem);
        }
    }

    public async Task RemoveAnnotationItemForUserAsync(string setid, string userId, string key)
    {
        if (_container != null && !string.IsNullOrEmpty(key))
        {
            await _container.RemoveLocalAnnotationItem(setid, userId, key);
        }
    }

    public async Task ClearAnnotationSetLocalAsync(string setid)
    {
        if (_container != null)
        {
            await _container.ClearAnnotationAsync(setid);
        }
    }

    /// <summary>
    /// async void event handler: the container cannot await it, and an exception thrown here goes
    /// to the synchronization context rather than to the code raising the event.
    /// </summary>
    private async void _container_AnnotationSharedMapValueChanged(object? sender, SharedMapValueChangedEventArgs e)
    {
        await AddOrRemoveAnnotationSetRemoteAsync(e.Key, e.Local);
    }

    /// <summary>
    /// Example: a remote client creates set "s1". The set exists, so it is added locally and
    /// AddAnnotationSetCallback("s1") fires. The set's existing users are replayed, then the local
    /// user is added and reported. If "s1" no longer exists, it is removed locally and
    /// RemoveAnnotationSetCallback fires. If the set exists but no add callback is registered,
    /// neither branch runs.
    /// </summary>
    private async Task AddOrRemoveAnnotationSetRemoteAsync(string setId, bool local)
    {
        if (_container != null && !local)
        {
            var setExists = await _container.GetAnnotationSetSharedMapValueExistsAsync(setId);

            if (setExists && AddAnnotationSetCallback != null)
            {
                await _container.AddAnnotationSetAsync(setId);
                AddAnnotationSetCallback.Invoke(setId);

                await _container.LoadExistingAnnotationUsersAsync(setId, async (setid, userid, local) =>
                {
                    await AddOrRemoveAnnotationUserRemoteAsync(setid, userid, local);
                });

                // This callback is set only by RegisterAnnotationCallbacks, which also set
                // _localLibreUserId, so the id here is the registered one.
                if (AddAnnotationUserCallback != null)
                {
                    await _container.AddAnnotationUserAsync(setId, _localLibreUserId);
                    AddAnnotationUserCallback.Invoke(setId, _localLibreUserId);
                }
            }
            else if (!setExists)
            {
                await _container.RemoveAnnotationSetAsync(setId);

                if (RemoveAnnotationSetCallback != null)
                {
                    RemoveAnnotationSetCallback.Invoke(setId);
                }
            }
        }
    }

    private async void _container_AnnotationSetSharedMapValueChanged(object? sender, AnnotationSetSharedMapValueChangedEventArgs e)
    {
        await AddOrRemoveAnnotationUserRemoteAsync(e.SetId, e.Key, e.Local);
    }

    /// <summary>
    /// Handles additions only: if the user key is no longer in the set's map, nothing happens.
    /// </summary>
    private async Task AddOrRemoveAnnotationUserRemoteAsync(string setId, string useridKey, bool local)
    {
        if (_container != null && !local)
        {
            if (await _container.GetAnnotationUserSharedMapValueExistsAsync(setId, useridKey) && AddAnnotationUserCallback != null)
            {
                await _container.AddAnnotationUserAsync(setId, useridKey);
                AddAnnotationUserCallback.Invoke(setId, useridKey);
            }
        }
    }

    /// <summary>
    /// No Local check here: a clear is forwarded for any non-empty SetId.
    /// </summary>
    private void _container_AnnotationSetSharedMapClear(object? sender, AnnotationSetSharedMapClearEventArgs e)
    {
        if (_container != null && !string.IsNullOrEmpty(e.SetId) && ClearAnnotationSetCallback != null)
        {
            ClearAnnotationSetCallback.Invoke(e.SetId);
        }
    }

    private async void _container_AnnotationUserSharedMapValueChanged(object? sender, AnnotationUserSharedMapValueChangedEventArgs e)
    {
        await AddAnnotationItemForUserAsync(e);
    }

    /// <summary>
    /// The item is re-read from the container. Non-empty JSON goes to the add callback as an add or
    /// update; an empty or missing value counts as removal. Example: key "k1" deleted remotely
    /// reads back empty, so RemoveAnnotationItemForUserCallback(setId, userId, "k1") fires.
    /// </summary>
    private async Task AddAnnotationItemForUserAsync(AnnotationUserSharedMapValueChangedEventArgs e)
    {
        if (_container != null && !string.IsNullOrEmpty(e.UserId) && !e.Local)
        {
            var json = await _container.GetAnnotationUserSharedMapItemAsync(e.SetId, e.UserId, e.Key);

            if (!string.IsNullOrEmpty(json) && AddAnnotationItemForUserCallback != null)
            {
                AddAnnotationItemForUserCallback.Invoke(e.SetId, e.UserId, e.Key, json);
            }
            else if (string.IsNullOrEmpty(json) && RemoveAnnotationItemForUserCallback != null)
            {
                RemoveAnnotationItemForUserCallback.Invoke(e.SetId, e.UserId, e.Key);
            }
        }
    }

    private void _container_AnnotationUserSharedMapClear(object? sender, AnnotationUserSharedMapClearEventArgs e)
    {
        if (_container != null && !string.IsNullOrEmpty(e.UserId) && ClearAnnotationForUserCallback != null)
        {
            ClearAnnotationForUserCallback.Invoke(e.SetId, e.UserId);
        }
    }

    /// <summary>
    /// Stored without a container check, unlike the annotation callbacks.
    /// </summary>
    public void RegisterSpotlightImageCallbacks(AddSpotlightImageDelegate addSpotlightImageCallback, RemoveSpotlightImageDelegate removeSpotlightImageCallback)
    {
        AddSpotlightImageCallback = addSpotlightImageCallback;
        RemoveSpotlightImageCallback = removeSpotlightImageCallback;
    }

    public async Task AddSpotlightImage(string imageKey, string spotlightImageUrl)
    {
        if (_container != null && !string.IsNullOrEmpty(imageKey) && !string.IsNullOrEmpty(spotlightImageUrl))
        {
            await _container.AddSpotlightImageAsync(imageKey, spotlightImageUrl);
        }
    }

    public async Task RemoveSpotlightImage(string imageKey)
    {
        if (_container != null && !string.IsNullOrEmpty(imageKey))
        {
            await _container.RemoveSpotlightImageAsync(imageKey);
        }
    }

    public async Task LoadSpotlightedImagesForExistingCallAsync()
    {
        if (_container != null)
        {
            await _container.LoadExistingSpotlightImagesAsync(async (imageKey, local) =>
            {
                await AddOrRemoveSpotlightImageRemoteAsync(imageKey, local);
            });
        }
    }

    private async void _container_SpotlightImageSharedMapValueChanged(object? sender, SharedMapValueChangedEventArgs e)
    {
        await AddOrRemoveSpotlightImageRemoteAsync(e.Key, e.Local);
    }

    /// <summary>
    /// Existence decides add versus remove. On add, the stored URL string is read, and a null value
    /// is dropped instead of being forwarded.
    /// </summary>
    private async Task AddOrRemoveSpotlightImageRemoteAsync(string imageKey, bool local)
    {
        if (_container != null && !local && !string.IsNullOrEmpty(imageKey))
        {
            var imageExists = await _container.GetSpotlightImageSharedMapValueExistsAsync(imageKey);

            if (imageExists && AddSpotlightImageCallback != null)
            {
                var value = await _container.GetSpotlightImageSharedMapValueAsync<string>(imageKey);

                if (value != null)
                {
                    AddSpotlightImageCallback.Invoke(imageKey, value);
                }
            }
            else if (!imageExists && RemoveSpotlightImageCallback != null)
            {
                RemoveSpotlightImageCallback.Invoke(imageKey);
            }
        }
    }

    public void RegisterCallSettingsCallback(CallSettingsUpdatedDelegate callSettingsUpdatedCallback)
    {
        CallSettingsUpdatedCallback = callSettingsUpdatedCallback;
    }

    /// <summary>
    /// Entries with an empty key or value are skipped; the rest are written one at a time, each
    /// awaited before the next.
    /// </summary>
    public async Task UpdateCallSettings(Dictionary<string, string> callSettings)
    {
        if (_container != null)
        {
            foreach (var item in callSettings.Where(kvp => !string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value)))
            {
                await _container.SetCallSettingsSharedMapValueAsync(item.Key, item.Value);
            }
        }
    }

    public async Task LoadCallSettingsForExistingCallAsync()
    {
        if (_container != null)
        {
            // UpdateCallSettingsRemoteAsync is passed straight in as the loader callback; its
            // local flag filters out settings this client wrote.
            await _container.LoadExistingCallSettingsAsync(UpdateCallSettingsRemoteAsync);
        }
    }

    private async void _container_CallSettingsSharedMapValueChanged(object? sender, SharedMapValueChangedEventArgs e)
    {
        if (_container != null && !e.Local && !string.IsNullOrEmpty(e.Key))
        {
            var settingExists = await _container.GetCallSettingsSharedMapValueExistsAsync(e.Key);

            if (settingExists)
            {
                var callSetting = await _container.GetCallSettingsSharedMapValueAsync(e.Key);

                if (callSetting != null)
                {
                    // A single remote change is wrapped in a one-entry dictionary with local
                    // false, so it reaches the UI the same way as the initial load.
                    await UpdateCallSettingsRemoteAsync(new Dictionary<string, string> { { e.Key, callSetting } }, false);
                }
            }
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task, so it matches the Task-returning callback
    /// that LoadExistingCallSettingsAsync takes.
    /// </summary>
    private Task UpdateCallSettingsRemoteAsync(Dictionary<string, string> callSettings, bool local)
    {
        if (CallSettingsUpdatedCallback != null && !local)
        {
            CallSettingsUpdatedCallback.Invoke(callSettings);
        }
        return Task.CompletedTask;
    }

    public async Task<Dictionary<string, PiModels.StreamPanZoomTransformation>> GetAllPanZoomTransformationsAsync()
    {
        // When pan/zoom is unavailable, this empty dictionary is returned instead of null.
        var results = new Dictionary<string, PiModels.StreamPanZoomTransformation>();

        if (IsPanZoomAvailable)
        {
            results = (await _container.GetAllPanZoomSharedMapValuesAsync())!;
        }

        return results;
    }

    public async Task<PiModels.StreamPanZoomTransformation?> GetPanZoomTransformationAsync(string key)
    {
        PiModels.StreamPanZoomTransformation? result = null;

        if (IsPanZoomAvailable)
        {
            result = await _container.GetPanZoomSharedMapValueAsync(key);
        }

        return result;
    }

    public async Task SetPanZoomTransformationAsync(string key, PiModels.StreamPanZoomTransformation streamPanZoomTransformation)
    {
        // Writes are skipped for a blank key or a transformation whose IsValid is false.
        if (IsPanZoomAvailable && !string.IsNullOrWhiteSpace(key) && streamPanZoomTransformation.IsValid)
        {
            await _container.SetPanZoomSharedMapValue(key, streamPanZoomTransformation);
        }
    }

    public void RegisterPanZoomTransformationUpdatedCallback(PanZoomTransformationUpdatedDelegate panZoomTransformationUpdatedCallback)
    {
        PanZoomTransformationUpdatedCallback = panZoomTransformationUpdatedCallback;
    }

    public void UnregisterPanZoomTransformationUpdatedCallback()
    {
        PanZoomTransformationUpdatedCallback = null;
    }

    /// <summary>
    /// There is no Local filter here, so this client's own writes also come back through the
    /// callback; only non-null, valid values are forwarded.
    /// </summary>
    private async void _container_PanZoomSharedMapValueChanged(object? sender, SharedMapValueChangedEventArgs e)
    {
        if (_container != null && !string.IsNullOrWhiteSpace(e.Key))
        {
            var value = await _container.GetPanZoomSharedMapValueAsync(e.Key);

            if (PanZoomTransformationUpdatedCallback != null && value != null && value.IsValid)
            {
                PanZoomTransformationUpdatedCallback.Invoke(e.Key, value);
            }
        }
    }      

    public void RegisterCollectionUpdatedCallback(CollectionUpdatedDelegate collectionUpdatedCallback)
    {
        CollectionUpdatedCallback = collectionUpdatedCallback;
    }

    /// <summary>
    /// Other clients receive this through _container_CollectionUpdatedValueChanged, which re-reads
    /// the same key.
    /// </summary>
    public async Task SetCollectionUpdatedTimeAsync(DateTime lastUpdated)
    {
        if (_container != null)
        {
            await _container.SetSharedMapValueAsync<DateTime>(CollectionLastUpdatedKey, lastUpdated);
        }
    }

    public async Task<DateTime?> GetCollectionUpdatedTimeAsync()
    {
        return await _container!.GetSharedMapValueAsync<DateTime?>(CollectionLastUpdatedKey);
    }

    /// <summary>
    /// Runs for every change in the general map. Keys other than CollectionLastUpdatedKey and local
    /// writes are ignored. The stored time is re-read and forwarded only when it has a value.
    /// </summary>
    private async void _container_CollectionUpdatedValueChanged(object? sender, SharedMapValueChangedEventArgs e)
    {
        if (_container != null && e.Key == CollectionLastUpdatedKey && !e.Local)
        {
            var collectionUpdateTime = await _container.GetSharedMapValueAsync<DateTime?>(CollectionLastUpdatedKey);

            if (CollectionUpdatedCallback != null && collectionUpdateTime.HasValue)
            {
                CollectionUpdatedCallback.Invoke(collectionUpdateTime.Value);
            }
        }
    }
}
