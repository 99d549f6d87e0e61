/*
 * Keeps annotation sets in memory and mirrors the call-based ones to a shared map container so
 * other call participants see the same drawings. Each set holds users, and each user holds items.
 * Messenger messages drive the lifecycle: login and logout reset the sets, call connect registers
 * remote callbacks and loads existing annotations, disconnect drops call-based sets, and
 * screen-share or spotlight stop clears a set. Public async methods change local state, raise a
 * Sets notification, then push to the container when the set is call-based and a container is
 * attached. Remote callbacks are posted to the synchronization context captured at construction
 * before they touch Sets, and items travel as JSON using the nested Color and PointF converters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Annotation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
  public partial class AnnotationService : ServiceBase<AnnotationNotificationCode>, IAnnotationService
  {
#pragma warning disable CA1416 // Validate platform compatibility
    /// <summary>
    /// Starting value of Color, and the fallback when no saved annotation color is found at login.
    /// </summary>
    public static readonly Color DefaultColor = Color.Yellow;
#pragma warning restore CA1416 // Validate platform compatibility
    public const int DefaultThickness = 2;
    public const string AnnotationColorKey = "AnnotationColor";
    public const string AnnotationThicknessKey = "AnnotationThickness";
    /// <summary>
    /// Set to true only after remote callbacks are registered and existing call annotations have
    /// loaded; set back to false on disconnect.
    /// </summary>
    [ObservableProperty] private bool _isCallContainerReady = false;
    private bool _disposedValue;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IContactsServiceSingleton _contactsServiceSingleton;
    private readonly IAcsAccessTokenService _acsTokenService;
    private readonly ILogger<AnnotationService> _logger;
    private ICallSharedMapContainer? _callSharedMapContainer;
    /// <summary>
    /// Captured from the constructing thread. When present, remote callbacks are posted to it so
    /// Sets is only mutated there; when null, callbacks run on whatever thread the container uses.
    /// </summary>
    private readonly System.Threading.SynchronizationContext? _syncContext;
    /// <summary>
    /// The same options are used to serialize local items for the container and to deserialize
    /// remote ones, so both sides depend on the two converters' string formats.
    /// </summary>
    private JsonSerializerOptions _serializerOptions;
    /// <summary>
    /// Holds the result of the "VideoAnnotation" feature check made when the app configuration
    /// reports Configured.
    /// </summary>
    private bool _annotationFeatureEnabled = false;

    /// <summary>
    /// Key used to find the local AnnotationUser in every set and to tag items sent to the
    /// container; it is empty until login and after logout.
    /// </summary>
    [ObservableProperty] private string _localUserId = string.Empty;
    /// <summary>
    /// The list is changed in place, and list mutation raises nothing by itself, so every change
    /// here is followed by an explicit OnPropertyChanged(nameof(Sets)).
    /// </summary>
    [ObservableProperty] private List<AnnotationSet> _sets = new();
#pragma warning disable CA1416 // Validate platform compatibility
    [ObservableProperty] private Color _color = DefaultColor;
#pragma warning restore CA1416 // Validate platform compatibility
    [ObservableProperty] private int _thickness = DefaultThickness;

    /// <summary>
    /// Copied onto each AnnotationUser the service creates for the local user; users already
    /// created keep the value they were given.
    /// </summary>
    private string _localAcsUserId = string.Empty;

    public AnnotationService(IBaseServices baseServices,
                               IUserSettingsService userSettingsService,
                               IAppConfigurationService appConfigService,
                               IContactsServiceSingleton contactsServiceSingleton,
                               IAcsAccessTokenService acsAccessTokenService,
                               ILogger<AnnotationService> logger) : base(baseServices)
    {
      _userSettingsService = userSettingsService;
      _appConfigurationService = appConfigService;
      _contactsServiceSingleton = contactsServiceSingleton;
      _acsTokenService = acsAccessTokenService;
      _logger = logger;
      // Must run on the thread that should own Sets updates, normally the UI thread, since remote
      // callbacks are posted back to this context.
      _syncContext = System.Threading.SynchronizationContext.Current;

      // Task.Delay(0) is already complete, so the await continues synchronously and the message
      // handlers are registered before the constructor goes on to build the serializer options.
      Initialization = InitializeAsync();

      _serializerOptions = new()
      {
        Converters = { new ColorJsonConverter(), new PointFJsonConverter() }
      };
    }

    private async Task InitializeAsync()
    {
      // Already-completed delay; the method still returns a Task that the Initialization property
      // can expose.
      await Task.Delay(0);

      RegisterEvents();
    }

    ~AnnotationService()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(false);
    }

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(true);
      // Stops the finalizer from calling Dispose(false) after an explicit Dispose.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called with true from Dispose and with false from the finalizer; once _disposedValue is set,
    /// later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposedValue)
      {
        if (disposing)
        {
          return;
        }

        _disposedValue = true;
      }
    }

    /// <summary>
    /// Each message type is routed to one handler, with this instance as the recipient.
    /// </summary>
    private void RegisterEvents()
    {
      // Register for events here.
      MessengerService.Register<CallContainerMessage>(this, HandleCallContainerMessage);
      MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
      MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
      MessengerService.Register<CallServiceIdentifierMessage>(this, HandleCallServiceIdentifierMessage);
      MessengerService.Register<SpotlightImageMessage>(this, HandleSpotlightImageMessage);
      MessengerService.Register<AcsTokenMessage>(this, HandleAcsTokenMessage);
    }

    /// <summary>
    /// Because this is async void, the caller cannot observe failures, so everything is wrapped in
    /// the catch that logs.
    /// </summary>
    private async void HandleCallContainerMessage(object s, CallContainerMessage callContainerMessage)
    {
      try
      {
        if (callContainerMessage.Type == CallContainerMessageType.Connect)
        {
          // The field is assigned before the null check, so a Connect message carrying no
          // container leaves it null and readiness unchanged.
          _callSharedMapContainer = callContainerMessage.Container;

          if (_callSharedMapContainer != null)
          {
            // Register callbacks -- they should be unregistered when the call ends.
            _callSharedMapContainer.RegisterAnnotationCallbacks(LocalUserId,
                                                    HandleAddAnnotationSetRemote,
                                                    HandleRemoveAnnotationSetRemote,
                                                    HandleClearAnnotationSetRemote,
                                                    HandleAddAnnotationUserRemote,
                                                    HandleAddAnnotationItemRemote,
                                                    HandleRemoveAnnotationItemRemote,
                                                    HandleClearAnnotationRemote);

            // Existing annotations are loaded only after callbacks are registered with
            // LocalUserId, so login should already have set that id. If this throws, the catch
            // logs the error and IsCallContainerReady is not set.
            await _callSharedMapContainer.LoadAnnotationForExistingCallAsync();
            IsCallContainerReady = true;
          }
        }
        else if (callContainerMessage.Type == CallContainerMessageType.Disconnect)
        {
          // Clearing readiness first lets bound consumers stop using the container before its sets
          // are dropped.
          IsCallContainerReady = false;

          // unregister callbacks
          _callSharedMapContainer = null;

          // Clear annotation data for shared screen, spotlight, call annotation
          Sets.RemoveAll(a => a.IsCallBased);
          // Only call-based sets are removed; sets that were never shared survive the disconnect.
          OnPropertyChanged(nameof(Sets));
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "HandleCallContainerMessage: Call Container Message could not be handled: {Message}", ex.Message);
      }
    }

    private void HandleLoginMessage(object s, LoginMessage loginMessage)
    {
      if (loginMessage.Type == LoginMessageType.LoggedIn)
      {
        // A missing user or user id gives an empty id, which is then used as the local key in
        // every set.
        LocalUserId = loginMessage.User?.UserId is not null ? loginMessage.User.UserId : string.Empty;
        // Sets from a previous session are dropped so they are not attributed to the new user.
        Sets.Clear(); // Reset annotation data
        OnPropertyChanged(nameof(Sets));

        // Load settings
        Task.Run(async () =>
        {
          Color = await _userSettingsService.GetAsync<Color>(AnnotationColorKey, DefaultColor);
          Thickness = await _userSettingsService.GetAsync<int>(AnnotationThicknessKey, DefaultThickness);
        });
      }
      else if (loginMessage.Type == LoginMessageType.LoggedOut)
      {
        // After logout, new sets get an empty local user id until the next login.
        LocalUserId = string.Empty; // Clear local user Id
        Sets.Clear(); // Reset annotation data
        OnPropertyChanged(nameof(Sets));
      }
    }

    private async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
    {
      if (appConfigMessage.Type == AppConfigurationMessageType.Configured)
      {
        // Records whether the "VideoAnnotation" feature is enabled each time configuration
        // completes.
        _annotationFeatureEnabled = await _appConfigurationService.IsEnabledAsync("VideoAnnotation");
      }
    }

    /// <summary>
    /// A stopped screen share clears the drawings on that share's set, but the set itself stays in
    /// Sets.
    /// </summary>
    private async void HandleCallServiceIdentifierMessage(object o, CallServiceIdentifierMessage callServiceMessage)
    {
      if (callServiceMessage.Type == CallServiceMessageType.ScreenShareStopped)
      {
        try
        {
          // Remove screenshare when screenshare is stopped.
          AnnotationSet screenShareToRemove = new(AnnotationSetType.SharedScreen, callServiceMessage.Id);
          await RemoveAllAnnotationsAsync(screenShareToRemove.Id);
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "HandleCallServiceIdentifierMessage: Call Service Message could not be handled: {Message}", ex.Message);
        }
      }
    }

    private async void HandleSpotlightImageMessage(object o, SpotlightImageMessage spotlightImageMessage)
    {
      // Only spotlights stopped from this client clear their set here, so a remote stop leaves the
      // local copy as it is.
      if (spotlightImageMessage.Type == SpotlightImageMessageType.SpotlightStopped && spotlightImageMessage.InitiatedLocally)
      {
        try
        {
          AnnotationSet spotlightToRemove = new(AnnotationSetType.Spotlight, spotlightImageMessage.SpotlightedImage.SpotlightId);
          await RemoveAllAnnotationsAsync(spotlightToRemove.Id);
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "HandleSpotlightImageMessage: Spotlight Image Message could not be handled: {Message}", ex.Message);
        }
      }
    }

    private void HandleAcsTokenMessage(object o, AcsTokenMessage acsTokenMessage)
    {
      if (acsTokenMessage.Type == AcsTokenMessageType.TokenAvailable)
      {
        // Only affects AnnotationUser entries created from now on.
        _localAcsUserId = acsTokenMessage.AcsUserId;
      }
    }

    /// <summary>
    /// The new color is saved, then every local item in each set is recolored. For call-based sets,
    /// each local item is removed from the container first and then re-added with the new color.
    /// For example, a shared set with 3 local items causes 3 removals and 3 additions, while a
    /// local-only set is just recolored in memory. All of this runs on the thread pool.
    /// </summary>
    partial void OnColorChanged(Color value)
    {
      Task.Run(async () =>
      {
        await _userSettingsService.SetAsync<Color>(AnnotationColorKey, value);

        foreach (var annotationSet in Sets)
        {
          var localUser = annotationSet.Users.FirstOrDefault(s => s.UserId.Equals(LocalUserId));

          if (localUser is not null)
          {
            if (annotationSet.IsCallBased && _callSharedMapContainer != null)
            {
              foreach (var item in localUser.Items)
              {
                await _callSharedMapContainer.RemoveAnnotationItemForUserAsync(annotationSet.Id, LocalUserId, item.Guid.ToString());
              }
            }

            foreach (var item in localUser.Items)
            {
              item.Color = value;
            }

            if (annotationSet.IsCallBased && _callSharedMapContainer != null)
            {
              foreach (var item in localUser.Items)
              {
                string annotationItemSerialized = JsonSerializer.Serialize<AnnotationItem>(item, _serializerOptions);
                await _callSharedMapContainer.AddAnnotationItemForUserAsync(annotationSet.Id, LocalUserId, item.Guid.ToString(), annotationItemSerialized);
              }
            }
          }

          // Raised once per set, including sets where the local user has no entry.
          OnPropertyChanged(nameof(Sets));
        }
      });
    }

    partial void OnThicknessChanged(int value)
    {
      // The save task is not awaited, so this returns before the setting is written.
      _userSettingsService.SetAsync<int>(AnnotationThicknessKey, value);
    }

    // Annotation Set handling
    /// <summary>
    /// Creates a new <see cref="AnnotationSet"/> and adds it to the collection of <see cref="Sets"/>. If a type
    /// is specified, the <see cref="AnnotationSet"/> will be of that type and will use the provided Id. The provided
    /// type must not be user. The provided ID must be not null, empty, or consist only of whitespace.
    /// </summary>
    /// <param name="type"><see cref="AnnotationSetType"/></param>
    /// <param name="providedId">An existing AnnotationSet.Id (like AnnotationItem.UploadId)</param>
    /// <returns>The created annotation set. If the id already exists in the collection of sets, the <see cref="AnnotationSet"/> containing that id is returned.</returns>
    public async Task<AnnotationSet> CreateAnnotationSetAsync(AnnotationSetType type, string? providedId = null)
    {
      // The constructor derives Id from the type and providedId, and that Id is what the duplicate
      // check below compares.
      AnnotationSet newSet = new(type, providedId);

      AnnotationSet? match = Sets.FirstOrDefault(s => s.Id == newSet.Id);
      if (match == null)
      {
        // The creator is always the first user of a new set, using the current local user id and
        // ACS id.
        newSet.Users.Add(new AnnotationUser(LocalUserId, _localAcsUserId)); // Add yourself as an annotation user.
        Sets.Add(newSet);

        // The set is registered in the container before the user, so the user is added to a set
        // that already exists there.
        if (newSet.IsCallBased && _callSharedMapContainer != null)
        {
          await _callSharedMapContainer.AddAnnotationLocalSetAsync(newSet.Id);
          await _callSharedMapContainer.AddlAnnotationUserLocalAsync(newSet.Id, LocalUserId);
        }

        OnPropertyChanged(nameof(Sets));

        return newSet;
      }
      else
      {
        // A set first added by a remote callback starts with no users, so the local user is added
        // here. This branch raises no Sets notification.
        if (!match.Users.Exists(u => u.UserId == LocalUserId))
        {
          match.Users.Add(new AnnotationUser(LocalUserId, _localAcsUserId)); // A set that a remote user created first gets yourself too.

          if (match.IsCallBased && _callSharedMapContainer != null)
          {
            await _callSharedMapContainer.AddlAnnotationUserLocalAsync(match.Id, LocalUserId);
          }
        }

        return match;
      }
    }

    /// <summary>
    /// The set is removed locally first, and the container is told only when a set with that id
    /// existed and is call-based; an unknown id makes no container call.
    /// </summary>
    public async Task RemoveAnnotationSetAsync(string setId)
    {
      var removedAnnotationSet = RemoveAnnotationSet(setId);

      if (removedAnnotationSet is not null && removedAnnotationSet.IsCallBased && _callSharedMapContainer != null)
      {
        await _callSharedMapContainer.RemoveAnnotationSetLocalAsync(setId);
      }
    }

    //
    // Remote callback handling for annotation calls.
    // Calls could be async.  Could call async functions here.
    // We need to be on the UI thread to update the UI/data bound containers
    //
    private void HandleAddAnnotationSetRemote(string setId)
    {
      // Post queues the work and returns immediately, so the remote side is not blocked while
      // waiting for the UI thread; the other remote handlers below follow the same pattern.
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          AddAnnotationSetRemote(setId);
        }, null);
      }
      else
      {
        AddAnnotationSetRemote(setId);
      }
    }

    private void HandleRemoveAnnotationSetRemote(string setId)
    {
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          RemoveAnnotationSet(setId);
        }, null);
      }
      else
      {
        RemoveAnnotationSet(setId);
      }
    }

    private void HandleClearAnnotationSetRemote(string setId)
    {
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          ClearAnnotationSetRemote(setId);
        }, null);
      }
      else
      {
        ClearAnnotationSetRemote(setId);
      }
    }

    private void HandleAddAnnotationUserRemote(string setId, string userId)
    {
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          AddAnnotationUserRemote(setId, userId);
        }, null);
      }
      else
      {
        AddAnnotationUserRemote(setId, userId);
      }
    }

    private void HandleAddAnnotationItemRemote(string setId, string userId, string itemGuid, string jsonItem)
    {
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          AddAnnotationItemForUserRemote(setId, userId, itemGuid, jsonItem);
        }, null);
      }
      else
      {
        AddAnnotationItemForUserRemote(setId, userId, itemGuid, jsonItem);
      }
    }

    private void HandleRemoveAnnotationItemRemote(string setId, string userId, string itemGuid)
    {
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          RemoveAnnotationItemFromUserRemote(setId, userId, itemGuid);
        }, null);
      }
      else
      {
        RemoveAnnotationItemFromUserRemote(setId, userId, itemGuid);
      }
    }

    private void HandleClearAnnotationRemote(string setId, string userId)
    {
      if (_syncContext != null)
      {
        _syncContext.Post(ob =>
        {
          ClearAnnotationForUserRemote(setId, userId);
        }, null);
      }
      else
      {
        ClearAnnotationForUserRemote(setId, userId);
      }
    }

    /// <summary>
    /// Creates an empty set with no users from the id alone; an id already present is ignored, so
    /// repeated notifications for one set are harmless.
    /// </summary>
    private void AddAnnotationSetRemote(string setId)
    {
      AnnotationSet? match = Sets.FirstOrDefault(s => s.Id == setId);
      if (match is null)
      {
        Sets.Add(new AnnotationSet(setId));

        OnPropertyChanged(nameof(Sets));
      }
    }

    /// <summary>
    /// Shared by local removal and remote removal. It returns the removed set, or null when no set
    /// matched, so the local caller can decide whether to tell the container.
    /// </summary>
    private AnnotationSet? RemoveAnnotationSet(string setId)
    {
      AnnotationSet? match = Sets.FirstOrDefault(s => s.Id == setId);
      if (match is not null)
      {
        Sets.Remove(match);

        OnPropertyChanged(nameof(Sets));
      }

      return match;
    }

    /// <summary>
    /// Removes the users themselves, not just their items; by contrast, RemoveAllAnnotationsAsync
    /// keeps the users and empties their item lists.
    /// </summary>
    private void ClearAnnotationSetRemote(string setId)
    {
      AnnotationSet? sharedAnnotation = Sets.FirstOrDefault(s => s.Id == setId);

      if (sharedAnnotation is not null)
      {
        sharedAnnotation.Users.Clear();

        OnPropertyChanged(nameof(Sets));
      }
    }

    /// <summary>
    /// An empty user id or an unknown set is ignored, and a user already in the set is not added
    /// twice.
    /// </summary>
    private void AddAnnotationUserRemote(string setId, string userid)
    {
      AnnotationSet? sharedAnnotation = Sets.FirstOrDefault(s => s.Id == setId);

      if (sharedAnnotation is not null && !string.IsNullOrEmpty(userid))
      {
        // Add user to shared annotations if it doesn't already exist.
        AnnotationUser? match = sharedAnnotation.Users.FirstOrDefault(s => s.UserId == userid);
        if (match is null)
        {
          CreateUserAndAddToSet(userid, sharedAnnotation);
        }
      }
    }

    // Annotation Item handling
    public async Task AddLocalAnnotationItemAsync(string setId, AnnotationItem annotationItem)
    {
      // The local user must already be in the set, for example through CreateAnnotationSetAsync,
      // or the item is dropped.
      await AddAnnotationItemAsync(setId, LocalUserId, annotationItem);
    }

    /// <summary>
    /// Does nothing when the set is unknown, the user id is empty, the item Guid is Guid.Empty, or
    /// the user is not in the set. Unlike the remote path, it never creates the user.
    /// </summary>
    public async Task AddAnnotationItemAsync(string setId, string userId, AnnotationItem annotationItem)
    {
      _logger.LogTrace($"AnnotationService.AddAnnotationItemAsync - guid={annotationItem.Guid} [");

      var annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null && !string.IsNullOrEmpty(userId) && annotationItem.Guid != Guid.Empty)
      {
        var matchingUser = annotationSet.Users.FirstOrDefault(s => s.UserId.Equals(userId));

        if (matchingUser is not null)
        {
          // Replace if it already exists.
          AddOrReplaceAnnotationItemForUser(matchingUser, annotationItem);

          _logger.LogTrace($"AnnotationService.AddAnnotationItemAsync - {matchingUser.UserId} count={matchingUser.Items.Count}");

          if (annotationSet.IsCallBased && _callSharedMapContainer != null)
          {
            // Serialize AnnotationItem
            string annotationItemSerialized = JsonSerializer.Serialize<AnnotationItem>(annotationItem, _serializerOptions);
            _logger.LogTrace($"AnnotationService.AddAnnotationItemAsync: user={userId} guid={annotationItem.Guid} itemjson={annotationItemSerialized}");

            // The container entry is keyed by set id, user id, and the item Guid in default string
            // form, which RemoveAnnotationItemFromUserRemote later compares against.
            await _callSharedMapContainer.AddAnnotationItemForUserAsync(annotationSet.Id, userId, annotationItem.Guid.ToString(), annotationItemSerialized);
          }
        }
      }

      _logger.LogTrace($"AnnotationService.AddAnnotationItemAsync - guid={annotationItem.Guid} ]");
    }


    // If an item with the same Guid exists, it replaces that item, so we don't have to remove before add for Grid sizing, polygon points, etc.
    private void AddOrReplaceAnnotationItemForUser(AnnotationUser annoUser, AnnotationItem newAnnoItem)
    {
      var itemToReplace = annoUser.Items.FirstOrDefault(i => i.Guid == newAnnoItem.Guid);

      if (itemToReplace is not null)
      {
        int indexOfItemToReplace = annoUser.Items.IndexOf(itemToReplace);

        if (indexOfItemToReplace >= 0)
        {
          _logger.LogTrace($"AnnotationService.AddOrReplace - REPLACE - guid={newAnnoItem.Guid}");

          annoUser.Items[indexOfItemToReplace] = newAnnoItem;  // Replace

          OnPropertyChanged(nameof(Sets));
        }
      }
      else
      {
        _logger.LogTrace($"AnnotationService.AddOrReplace - ADD - guid={newAnnoItem.Guid} ]");
        // Add if item doesn't exist.
        annoUser.Items.Add(newAnnoItem);

        OnPropertyChanged(nameof(Sets));
      }
    }

    /// <summary>
    /// Handles an item sent by another participant. An author who is not yet in the set is created
    /// and added on the fly. Malformed JSON is caught and logged instead of being raised on the
    /// synchronization context.
    /// </summary>
    private void AddAnnotationItemForUserRemote(string setId, string userid, string itemguid, string jsonitem)
    {
      _logger.LogTrace($"AnnotationService.AddAnnotationItemForUser - s={setId} u={userid} ig={itemguid} [");

      AnnotationSet? annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null && !string.IsNullOrEmpty(userid) && !string.IsNullOrEmpty(itemguid) && !string.IsNullOrEmpty(jsonitem))
      {
        try
        {
          _logger.LogTrace($"AnnotationService.AddAnnotationItemForUser: user={userid} guid={itemguid} itemjson={jsonitem}");

          // The replace-or-add decision uses the Guid inside the JSON; the itemguid parameter is
          // only checked for being non-empty.
          AnnotationItem? annoItem = JsonSerializer.Deserialize<AnnotationItem>(jsonitem, _serializerOptions);

          if (annoItem is not null)
          {
            _logger.LogTrace($"AnnotationService.AddAnnotationItemForUser: user={userid} guid={itemguid} item={annoItem.ToString()}");

            AnnotationUser? matchingUser = annotationSet.Users.FirstOrDefault(s => s.UserId.Equals(userid));

            if (matchingUser is null)
            {
              matchingUser = CreateUserAndAddToSet(userid, annotationSet);
            }

            if (matchingUser is not null)
            {
              // Replace if it already exists.
              AddOrReplaceAnnotationItemForUser(matchingUser, annoItem);

              _logger.LogTrace($"AnnotationService.AddAnnotationItemForUser - {matchingUser.UserId} count={matchingUser.Items.Count}");
            }
          }
        }
        catch (Exception ex)
        {
          _logger.LogError($"AnnotationService::AddAnnotationItemForUser: {ex.Message}");
        }
      }
      _logger.LogTrace("AnnotationService.AddAnnotationItemForUser - " + userid + " ]");
    }

    /// <summary>
    /// Once the user is found, the container removal is sent even if the item was not present
    /// locally, so a stale shared entry can still be deleted.
    /// </summary>
    public async Task RemoveAnnotationItemAsync(string setId, string userId, Guid itemGuid)
    {
      _logger.LogTrace($"AnnotationService.RemoveAnnotationItemAsync - s={setId} u={userId} ig={itemGuid} [");

      AnnotationSet? annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null && !string.IsNullOrEmpty(userId) && itemGuid != Guid.Empty)
      {
        AnnotationUser? matchingUser = annotationSet.Users.FirstOrDefault(s => s.UserId.Equals(userId));

        if (matchingUser is not null)
        {
          // Find item to delete.
          var foundItem = matchingUser.Items.FirstOrDefault(i => i.Guid == itemGuid);

          // Remove if it already exists.
          if (foundItem is not null)
          {
            matchingUser.Items.Remove(foundItem);

            OnPropertyChanged(nameof(Sets));

            _logger.LogTrace($"AnnotationService.RemoveAnnotationItemAsync - REMOVED - {matchingUser.Items.Count} - {itemGuid} [");
          }

          if (annotationSet.IsCallBased && _callSharedMapContainer != null)
            await _callSharedMapContainer.RemoveAnnotationItemForUserAsync(annotationSet.Id, userId, itemGuid.ToString());
        }
      }

      _logger.LogTrace($"AnnotationService.RemoveAnnotationItemAsync - {userId} {itemGuid} ]");
    }

    /// <summary>
    /// Empties one user's items in a set and, for a call-based set, removes each of those items
    /// from the container one by one.
    /// </summary>
    public async Task RemoveUserAnnotationsAsync(string setId, string userId)
    {
      _logger.LogTrace($"AnnotationService.RemoveUserAnnotationsAsync - s={setId} u={userId} [");

      AnnotationSet? annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null && !string.IsNullOrEmpty(userId))
      {
        var matchingUser = annotationSet.Users.FirstOrDefault(s => s.UserId.Equals(userId));

        if (matchingUser is not null)
        {
          // Save off our item list
          List<AnnotationItem> annoItems = new(matchingUser.Items);

          // Clear local list
          matchingUser.Items.Clear();

          OnPropertyChanged(nameof(Sets));

          _logger.LogTrace("AnnotationService.RemoveUserAnnotationsAsync - REMOVED");

          if (annotationSet.IsCallBased && _callSharedMapContainer != null)
          {
            // Remove what was in our list
            foreach (var anno in annoItems)
            {
              await _callSharedMapContainer.RemoveAnnotationItemForUserAsync(annotationSet.Id, userId, anno.Guid.ToString());
            }
          }
        }
      }

      _logger.LogTrace("AnnotationService.RemoveUserAnnotationsAsync - " + userId + " ]");
    }

    /// <summary>
    /// Applies a removal made by another participant and only changes local state; nothing is sent
    /// back to the container.
    /// </summary>
    private void RemoveAnnotationItemFromUserRemote(string setId, string userid, string itemguid)
    {
      _logger.LogTrace($"AnnotationService.RemoveAnnotationItemFromUser - s={setId} u={userid} ig={itemguid} [");
      AnnotationSet? annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null && !string.IsNullOrEmpty(userid) && !string.IsNullOrEmpty(itemguid))
      {
        AnnotationUser? matchingUser = annotationSet.Users.FirstOrDefault(s => s.UserId.Equals(userid));

        if (matchingUser is not null)
        {
          // Find item to delete.
          var foundItem = matchingUser.Items.FirstOrDefault(i => i.Guid.ToString() == itemguid);

          // Remove if it already exists.
          if (foundItem is not null)
          {
            matchingUser.Items.Remove(foundItem);

            OnPropertyChanged(nameof(Sets));

            _logger.LogTrace($"AnnotationService.RemoveAnnotationItemFromUser - REMOVED - {matchingUser.Items.Count} - {itemguid} [");
          }
        }
      }

      _logger.LogTrace($"AnnotationService.RemoveAnnotationItemFromUser - {userid} {itemguid} ]");
    }

    /// <summary>
    /// Users stay in the set with empty item lists, and for a call-based set the container receives
    /// a single clear call for the set instead of one call per item.
    /// </summary>
    public async Task RemoveAllAnnotationsAsync(string setId)
    {
      _logger.LogTrace("AnnotationService.RemoveAllAnnotationAsync s=" + setId + " [");
      // Which annotation set are we working with?
      AnnotationSet? annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null)
      {
        annotationSet.Users.ForEach(s => s.Items.Clear());

        OnPropertyChanged(nameof(Sets));

        if (annotationSet.IsCallBased && _callSharedMapContainer != null)
          await _callSharedMapContainer.ClearAnnotationSetLocalAsync(annotationSet.Id);
      }

      _logger.LogTrace("AnnotationService.RemoveAllAnnotationAsync ]");
    }

    /// <summary>
    /// Applies a remote clear of one user's items and then notifies subscribers.
    /// </summary>
    private void ClearAnnotationForUserRemote(string setId, string userid)
    {
      _logger.LogTrace("AnnotationService.ClearAnnotationForUser - " + userid + " [");
      AnnotationSet? annotationSet = Sets.FirstOrDefault(s => s.Id == setId);

      if (annotationSet is not null && !string.IsNullOrEmpty(userid))
      {
        // Which user? find user in list.
        AnnotationUser? matchingUser = annotationSet.Users.Find(s => s.UserId == userid);

        if (matchingUser is not null)
        {
          matchingUser.Items.Clear();

          OnPropertyChanged(nameof(Sets));

          _logger.LogTrace($"AnnotationService.ClearAnnotationForUser - CLEARED - {matchingUser.Items.Count} - {userid} ]");
        }

        // Notify subscribers per user.
        NotificationHelper.RaiseNormal(AnnotationNotificationCode.UserAnnotationsCleared, setId, userid);
      }

      _logger.LogTrace("AnnotationService.ClearAnnotationForUser - " + userid + " ]");
    }

    /// <summary>
    /// The ACS id is taken from contacts when the user is known there. Otherwise the user is
    /// returned at once with no ACS id, and a background lookup through the token service fills it
    /// in later and raises a Sets notification from the thread pool.
    /// </summary>
    private AnnotationUser CreateUserAndAddToSet(string userid, AnnotationSet set)
    {
      AnnotationUser newUser = new(userid, _contactsServiceSingleton.Instance.FindContactByUserId(userid)?.AcsId);

      set.Users.Add(newUser);
      OnPropertyChanged(nameof(Sets));

      if (string.IsNullOrEmpty(newUser.AcsUserId))
      {
        Task.Run(async () =>
        {
          var users = await _acsTokenService.GetAcsUserIdsAsync(new List<string>() { newUser.UserId });
          var acsUser = users.FirstOrDefault(a => a.UserId == newUser.UserId);
          // The comparison avoids raising a notification when the lookup returns the value the
          // user already has.
          if (acsUser is not null && acsUser.AcsId != newUser.AcsUserId)
          {
            newUser.AcsUserId = acsUser.AcsId;
            OnPropertyChanged(nameof(Sets));                  // Notify subcribers something changed.
          }
        });
      }

      return newUser;
    }
    /// <summary>
    /// Stores a Color as an HTML hex string. Writing emits only the red, green and blue channels,
    /// so alpha is not carried; Color.Yellow, for example, is written as "#FFFF00". When reading, a
    /// null or empty string becomes Yellow, and any other string is parsed by
    /// ColorTranslator.FromHtml.
    /// </summary>
    private sealed class ColorJsonConverter : JsonConverter<Color>
    {
      public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
      {
        string? colorhex = reader.GetString();

#pragma warning disable CA1416 // Validate platform compatibility
        return !string.IsNullOrEmpty(colorhex) ? ColorTranslator.FromHtml(colorhex!) : Color.Yellow;
#pragma warning restore CA1416 // Validate platform compatibility
      }

      public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
      {
        writer.WriteStringValue("#" + value.R.ToString("X2") + value.G.ToString("X2") + value.B.ToString("X2").ToLower());
      }
    }

    /// <summary>
    /// Stores a PointF as "x,y" using the invariant culture, so the decimal separator is always a
    /// point and the comma only separates the two values. For example, (12.5, 3) is written as
    /// "12.5,3". When reading, any string that does not split into exactly two parseable floats
    /// becomes (0, 0); "1,2,3", for instance, has three parts.
    /// </summary>
    private sealed class PointFJsonConverter : JsonConverter<PointF>
    {
      public override PointF Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
      {
        string? point = reader.GetString();

        PointF returnValue = new(0f, 0f);

        if (!string.IsNullOrEmpty(point))
        {
          string[] pointArray = point.Split(",");

          if (pointArray.Length == 2 &&
              float.TryParse(pointArray[0], CultureInfo.InvariantCulture, out float xValue) &&
              float.TryParse(pointArray[1], CultureInfo.InvariantCulture, out float yValue))
          {
            returnValue = new PointF(xValue, yValue);
          }
        }

        return returnValue;
      }

      public override void Write(Utf8JsonWriter writer, PointF value, JsonSerializerOptions options)
      {
        writer.WriteStringValue(value.X.ToString(CultureInfo.InvariantCulture) + "," + value.Y.ToString(CultureInfo.InvariantCulture));
      }
    }
  }
}
