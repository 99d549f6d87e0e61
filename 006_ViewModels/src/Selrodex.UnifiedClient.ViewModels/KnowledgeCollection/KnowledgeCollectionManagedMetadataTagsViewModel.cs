/*
 * Keeps the managed metadata tags of one knowledge item in step with the UI.
 * RefreshMetadataTagsAsync loads the tags through IKnowledgeCollectionService and maps them with
 * AutoMapper, while UpdateMetadataTagAsync and SearchForMetadataTagsAsync send edits and lookups
 * for the current collection and item. Notifications from the service then drive optimistic UI
 * state: an adding notification appends a tag marked unsaved, a removing notification marks the
 * matching tag unsaved, and a failure notification undoes either change. Each operation needs both
 * IDs set, IsBusy false and the ManagedMetadata feature flag, which is read only when an
 * AppConfigurationMessage arrives. MetadataTags is usually replaced with a new collection rather
 * than changed in place, so bindings receive a property-change notification.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;
using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionManagedMetadataTagsViewModel : ViewModelBase, IKnowledgeCollectionManagedMetadataTagsViewModel
{
    /// <summary>
    /// The ID of the collection that holds the current item; the guards treat null and empty the
    /// same.
    /// </summary>
    [ObservableProperty] string? _currentKnowledgeCollectionId;
    [ObservableProperty] string? _currentKnowledgeItemId;
    /// <summary>
    /// The tags shown for the current item; ManagedMetadataTagDM.IsSaved is false while an add or
    /// remove is still pending.
    /// </summary>
    [ObservableProperty] ObservableCollection<Models.KnowledgeCollection.ManagedMetadataTagDM> _metadataTags = [];
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IAuthService _authService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IMessengerService _messengerService;
    private readonly IMapper _mapper;
    private bool _disposed;
    /// <summary>
    /// Stays false until HandleAppConfigMessage has run at least once, so until then every command,
    /// search and Can* check below does nothing or reports false.
    /// </summary>
    private bool _managedMetadataEnabled;

    public KnowledgeCollectionManagedMetadataTagsViewModel(
        IKnowledgeCollectionService knowledgeCollectionService,
        IAuthService authService,
        IAppConfigurationService appConfigurationService,
        IMessengerService messengerService,
        IMapper mapper)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _authService = authService;
        _appConfigurationService = appConfigurationService;
        _messengerService = messengerService;
        _mapper = mapper;

        // Lets a configuration change turn the managed metadata feature on or off while the view
        // model is alive.
        _messengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
        // A single handler receives every service notification and dispatches on its code; Dispose
        // detaches it.
        _knowledgeCollectionService.NotificationRaised += HandleKnowledgeCollectionServiceNotificationRaised;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Makes repeated Dispose calls harmless.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            // Detaches the handler so that later service notifications no longer run against this
            // disposed instance.
            _knowledgeCollectionService.NotificationRaised -= HandleKnowledgeCollectionServiceNotificationRaised;
        }

        _disposed = true;
    }

    /// <summary>
    /// Event handler for all <see cref="IKnowledgeCollectionService.NotificationRaised"/> events.
    /// </summary>
    private void HandleKnowledgeCollectionServiceNotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
    {
        // Codes not listed here are ignored.
        switch (args.Code)
        {
            case KnowledgeCollectionNotificationCode.AddingNewTag:
                HandleAddingManagedMetadataTag(args);
                break;
            case KnowledgeCollectionNotificationCode.RemovingExistingTag:
                HandleRemovingManagedMetadataTag(args);
                break;
            case KnowledgeCollectionNotificationCode.ManagedMetadataTagsUpdated:
                HandleManagedMetadataTagsUpdated(args);
                break;
            case KnowledgeCollectionNotificationCode.UpdateManagedMetadataTagsFailed:
            case KnowledgeCollectionNotificationCode.UpdateManagedMetadataTagsFailedFileLocked:
                HandleUpdateManagedMetadataTagsFailed(args);
                break;
        }
    }

    [RelayCommand]
    public async Task RefreshMetadataTagsAsync()
    {
        // Returns silently instead of throwing, so the refresh is a no-op while another operation
        // holds IsBusy or before an item is selected.
        if (IsBusy || string.IsNullOrEmpty(CurrentKnowledgeCollectionId) || string.IsNullOrEmpty(CurrentKnowledgeItemId) || !_managedMetadataEnabled)
        {
            return;
        }

        try
        {
            IsBusy = true;
            var results = await _knowledgeCollectionService.GetManagedTagsForItemAsync(CurrentKnowledgeCollectionId, CurrentKnowledgeItemId);
            // This is a deferred projection; the mapping runs once, when the spread below copies
            // it into the new collection.
            var dmItems = results.Select(result => _mapper.Map<ManagedMetadataTagDM>(result));
            // By assigning a new collection we are more explicitly triggering the UI update binding behavior.
            MetadataTags = [.. dmItems];
        }
        finally
        {
            // Runs even when the service call throws, so a failed fetch does not leave the view
            // model stuck in the busy state.
            IsBusy = false;
        }
    }

    /// <summary>
    /// The generated command's CanExecute uses CanAddMetadataTag, which also requires a signed-in
    /// user; the method's own guard does not check for one.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddMetadataTag))]
    public async Task UpdateMetadataTagAsync(UpdateMetadataTagsArgsDM? updateArgs, CancellationToken cancellationToken = default)
    {
        if (IsBusy || string.IsNullOrEmpty(CurrentKnowledgeCollectionId) || string.IsNullOrEmpty(CurrentKnowledgeItemId) || !_managedMetadataEnabled)
        {
            return;
        }

        try
        {
            IsBusy = true;
            // The null-forgiving operators are backed by the IsNullOrEmpty guard above; the
            // UI-side args are mapped to the service's UpdateMetadataTagsArgs type.
            await _knowledgeCollectionService.UpdateManagedTagsForFileAsync(CurrentKnowledgeCollectionId!, CurrentKnowledgeItemId!, _mapper.Map<UpdateMetadataTagsArgs>(updateArgs));
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task<IEnumerable<string>> SearchForMetadataTagsAsync(string? searchTerm, CancellationToken cancellationToken)
    {
        // Return an empty result when the search cannot be performed.
        if (IsBusy || string.IsNullOrEmpty(CurrentKnowledgeCollectionId) || string.IsNullOrEmpty(CurrentKnowledgeItemId) || !_managedMetadataEnabled)
        {
            return [];
        }

        // The cancellation token is passed through so that an abandoned search can stop the
        // service call.
        IEnumerable<ManagedMetadataTag>? results = await _knowledgeCollectionService.SearchMetadataTagsAsync(CurrentKnowledgeCollectionId!, CurrentKnowledgeItemId!, searchTerm, cancellationToken);
        
        // Only tag names are returned, as a lazy projection over the service result.
        return results.Select(tag => tag.Name);
    }

    public bool CanAddMetadataTag
    {
        get
        {
            return IsBusy is false
                && string.IsNullOrEmpty(CurrentKnowledgeCollectionId) is false
                && string.IsNullOrEmpty(CurrentKnowledgeItemId) is false
                && _managedMetadataEnabled
                && _authService.User is not null;
        }
    }

    /// <summary>
    /// Uses exactly the same conditions as CanAddMetadataTag.
    /// </summary>
    public bool CanRemoveMetadataTag
    {
        get
        {
            return IsBusy is false
                && string.IsNullOrEmpty(CurrentKnowledgeCollectionId) is false
                && string.IsNullOrEmpty(CurrentKnowledgeItemId) is false
                && _managedMetadataEnabled
                && _authService.User is not null;
        }
    }

    /// <summary>
    /// Handle a <see cref="KnowledgeCollectionNotificationCode.AddingManagedMetadataTag"/> notification.
    /// </summary>
    private void HandleAddingManagedMetadataTag(NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
    {
        // Acts only on KCItemResult payloads for the item currently shown; notifications about
        // other items leave the list untouched.
        if (args.Payload is KCItemResult kcItemResult)
        {
            if (kcItemResult.Item?.Id == CurrentKnowledgeItemId && kcItemResult.UpdateMetadataTagsArgs is not null && kcItemResult.UpdateMetadataTagsArgs.AffectedTag is not null)
            {
                var managedMetadataDM = _mapper.Map<ManagedMetadataTagDM>(kcItemResult.UpdateMetadataTagsArgs.AffectedTag);
                // The tag is shown at once but flagged as unsaved until the service confirms it; a
                // failure notification then removes it again.
                managedMetadataDM.IsSaved = false;
                var items = new List<ManagedMetadataTagDM>();
                items.AddRange(MetadataTags);
                items.Add(managedMetadataDM);
                // Building a new list and assigning it goes through the generated setter, which
                // raises PropertyChanged for MetadataTags.
                MetadataTags = [.. items];
            }
        }
    }

    /// <summary>
    /// Handle a <see cref="KnowledgeCollectionNotificationCode.RemovingManagedMetadataTag"/> notification.
    /// </summary>
    private void HandleRemovingManagedMetadataTag(NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
    {
        if (args.Payload is KCItemResult kcItemResult)
        {
            if (kcItemResult.Item?.Id == CurrentKnowledgeItemId && kcItemResult.UpdateMetadataTagsArgs is not null && kcItemResult.UpdateMetadataTagsArgs.AffectedTag is not null)
            {
                var managedMetadataDM = _mapper.Map<ManagedMetadataTagDM>(kcItemResult.UpdateMetadataTagsArgs.AffectedTag);
                // The removed tag stays visible and is only marked unsaved; on failure it is
                // marked saved again.
                SetExistingTagIsSaved(false, managedMetadataDM);
            }
        }
    }

    /// <summary>
    /// Handle a <see cref="KnowledgeCollectionNotificationCode.AddingManagedMetadataTagFailed"/> and
    /// <see cref="KnowledgeCollectionNotificationCode.RemovingManagedMetadataTagFailed"/> notification.
    /// </summary>
    private void HandleUpdateManagedMetadataTagsFailed(NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
    {
        if (args.Payload is KCItemResult kcItemResult)
        {
            if (kcItemResult.Item?.Id == CurrentKnowledgeItemId && kcItemResult.UpdateMetadataTagsArgs is not null && kcItemResult.UpdateMetadataTagsArgs.AffectedTag is not null)
            {
                // Adding == true means the optimistic append from HandleAddingManagedMetadataTag
                // has to be undone; otherwise a pending removal is reverted.
                if (kcItemResult.UpdateMetadataTagsArgs.Adding)
                {
                    // We need to remove the last tag from the list in this case.
                    MetadataTags.RemoveAt(MetadataTags.Count - 1);
                    // RemoveAt changes the existing collection, so the notification is raised by
                    // hand here; the setter does it everywhere else.
                    base.OnPropertyChanged(nameof(MetadataTags));
                }
                else
                {
                    var managedMetadataDM = _mapper.Map<ManagedMetadataTagDM>(kcItemResult.UpdateMetadataTagsArgs.AffectedTag);
                    SetExistingTagIsSaved(true, managedMetadataDM);
                }
            }
        }
    }

    /// <summary>
    /// Update IsSaved
    /// </summary>
    private void SetExistingTagIsSaved(bool isSaved, ManagedMetadataTagDM tag)
    {
        var items = new List<ManagedMetadataTagDM>();
        items.AddRange(MetadataTags);
        // Tags are matched by Name and the first match wins; for example, with tags "A" and "B"
        // and an incoming tag "B", index 1 is updated.
        var existing = items.FirstOrDefault(t => t.Name == tag.Name);

        if (existing is not null)
        {
            int index = items.IndexOf(existing);
            if (index > -1)
            {
                items[index].IsSaved = isSaved;
            }

            // The list holds the same tag objects as before, so the IsSaved change is already
            // visible; assigning a new collection makes the bindings re-read it. Nothing is
            // reassigned when no tag matches.
            MetadataTags = [.. items];
        }
    }

    /// <summary>
    /// Handle the app config message notification, which occurs when the app configurations are updated.
    /// </summary>
    private async void HandleAppConfigMessage(object _, AppConfigurationMessage appConfigMessage)
    {
        // Disable the Managed Metadata functionalities if disabled in the Admin settings.
        _managedMetadataEnabled = await _appConfigurationService.IsEnabledAsync("ManagedMetadata");
    }
}
