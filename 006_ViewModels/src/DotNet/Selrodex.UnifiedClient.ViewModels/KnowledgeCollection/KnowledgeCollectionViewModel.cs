/*
 * Holds the list of knowledge collections shown to the user and the commands that create, search,
 * filter and page through them. The search and filter commands only ask the service to load
 * results. The visible list is rebuilt later, when the service reports a change to
 * FilteredCollectionIds through the callback registered in the constructor. Service notifications
 * are mapped to view-model codes and raised again, and a deletion first moves the selection to a
 * neighbouring collection. Dispose removes both service subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Humanizer;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionsViewModel : IViewModelBase<KnowledgeCollectionNotificationCodeDM>
{
    string ActiveCallCollectionId { get; set; }
    string ActiveCallId { get; set; }
    List<KnowledgeCollectionDM> FilteredKnowledgeCollections { get; set; }
    bool HasMoreResults { get; set; }
    KnowledgeCollectionDM LastCreatedKnowledgeCollection { get; set; }
    string SelectedKnowledgeCollectionId { get; set; }

    string SearchTerm { get; set; }

    KnowledgeCollectionsListFilters ListFilter { get; set; }

    IAsyncRelayCommand<bool> CreateNewCollectionCommand { get; }

    IAsyncRelayCommand SearchCollectionsCommand { get; }

    IAsyncRelayCommand<KnowledgeCollectionsListFilters> SetCollectionsFilterCommand { get; }

    Task CreateNewCollectionAsync(bool navigateToNewCollection);

    Task SearchCollectionsAsync();

    Task SetCollectionsFilterAsync(KnowledgeCollectionsListFilters filter);

    Task<bool> GetNextPageAsync();
    event EventHandler<KnowledgeCollectionsEventArgs> CreateNewCollectionInvoked;
}

public partial class KnowledgeCollectionsViewModel : ViewModelBase<KnowledgeCollectionNotificationCodeDM>, IKnowledgeCollectionsViewModel, IDisposable
{
    /// <summary>
    /// Makes a second Dispose call do nothing.
    /// </summary>
    private bool _disposed;

    [ObservableProperty]
    private string _activeCallCollectionId = string.Empty;

    [ObservableProperty]
    private List<KnowledgeCollectionDM> _filteredKnowledgeCollections = new List<KnowledgeCollectionDM>();

    [ObservableProperty]
    private KnowledgeCollectionDM _lastCreatedKnowledgeCollection;

    [ObservableProperty]
    private string _selectedKnowledgeCollectionId = string.Empty;

    [ObservableProperty]
    private string _searchTerm = string.Empty;

    [ObservableProperty]
    private bool _hasMoreResults;

    [ObservableProperty]
    private KnowledgeCollectionsListFilters _listFilter;

    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IMapper _mapper;

    public KnowledgeCollectionsViewModel(IKnowledgeCollectionService knowledgeCollectionService, IMapper mapper)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _mapper = mapper;
        // This callback is the only place FilteredKnowledgeCollections is reassigned. The list
        // therefore follows the service's filtered ids, not the return value of any single
        // command.
        _knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(_knowledgeCollectionService.FilteredCollectionIds), HandleFilteredCollectionsChanged);
        _knowledgeCollectionService.NotificationRaised += KnowledgeCollectionService_NotificationRaised;
        // Ties ActiveCallCollectionId to the service property of the same name through the Bind
        // extension.
        this.Bind(vm => vm.ActiveCallCollectionId, _knowledgeCollectionService, s => s.ActiveCallCollectionId);
    }

    public event EventHandler<KnowledgeCollectionsEventArgs> CreateNewCollectionInvoked;

    #region IDisposable
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Unsubscribes only when called from Dispose(). The flag is set in either case, so later calls
    /// return early.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _knowledgeCollectionService.RemovePropertyChangedCallback(nameof(_knowledgeCollectionService.FilteredCollectionIds), HandleFilteredCollectionsChanged);
            _knowledgeCollectionService.NotificationRaised -= KnowledgeCollectionService_NotificationRaised;
        }

        _disposed = true;
    }
    #endregion


    #region RelayCommands
    /// <summary>
    /// Returns early when busy, even if called directly rather than through the command.
    /// LastCreatedKnowledgeCollection is set to null when the service creates nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCreateNewCollection))]
    public async Task CreateNewCollectionAsync(bool navigateToNewCollection)
    {
        if (IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;
            var newCollection = await _knowledgeCollectionService.CreateNewCollection();
            if (newCollection != null)
            {
                LastCreatedKnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(newCollection);
                // The new collection is mapped before this refresh. Its Id is what
                // CreateNewCollectionInvoked handlers receive when navigateToNewCollection is
                // true.
                await _knowledgeCollectionService.GetNewCollections();
                if (navigateToNewCollection)
                {
                    CreateNewCollectionInvoked?.Invoke(this, new KnowledgeCollectionsEventArgs { NewCollectionId = LastCreatedKnowledgeCollection.Id });
                }
            }
            else
            {
                LastCreatedKnowledgeCollection = null;
            }
        }
        catch (Exception ex)
        {
            // Errors from creation or the refresh are written to the console and not rethrown, so
            // the returned task completes either way.
            Console.WriteLine("Problem starting a new Knowledge collection: " + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanExecuteSearch))]
    public async Task SearchCollectionsAsync()
    {
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            await LoadFilteredCollectionsAsync();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Stores the filter before loading so that LoadFilteredCollectionsAsync reads the new value.
    /// ListFilter stays changed even if loading throws.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteSearch))]
    public async Task SetCollectionsFilterAsync(KnowledgeCollectionsListFilters filter)
    {
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            ListFilter = filter;
            await LoadFilteredCollectionsAsync();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Has no busy check. HasMoreResults mirrors whatever the service's GetNextPage returns.
    /// </summary>
    public async Task<bool> GetNextPageAsync()
    {
        HasMoreResults = await _knowledgeCollectionService.GetNextPage();
        return HasMoreResults;
    }

    #endregion

    #region KnowledgeCollection service

    private void HandleFilteredCollectionsChanged()
    {                
        var filteredKnowledgeCollections = _knowledgeCollectionService.KnowledgeCollections
                .Where(kc => _knowledgeCollectionService.FilteredCollectionIds.Contains(kc.Id));
        // Wrapping the mapped, ordered result in a new list gives the property a new reference, so
        // the generated setter raises a change notification.
        FilteredKnowledgeCollections = new(_mapper.Map<List<KnowledgeCollectionDM>>(filteredKnowledgeCollections).OrderCollections());
    }

    private void KnowledgeCollectionService_NotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
    {
        var vmKCNotification = _mapper.Map<KnowledgeCollectionNotificationCodeDM>(args.Code);

        // The neighbouring collection is looked up in the current FilteredKnowledgeCollections
        // before the notification is passed on.
        if (vmKCNotification == KnowledgeCollectionNotificationCodeDM.CollectionDeleted)
        {
            SetSelectedCollectionIdAfterDeletion();
        }
        // A payload that is not a KCItemResult is replaced by an empty one, so the mapper always
        // gets an object.
        NotificationHelper.Raise(args.Severity, vmKCNotification, null, 
            _mapper.Map<KCItemResultDM>(args.Payload as KCItemResult ?? new KCItemResult()));
    }

    private async Task LoadFilteredCollectionsAsync()
    {
        bool showListFilterMyCollections = false;
        bool showListFilterSharedCollections = false;

        // None and All both send false for both flags. Otherwise each flag is read on its own; for
        // example, MyCollections alone gives true for own collections and false for shared.
        if (ListFilter != KnowledgeCollectionsListFilters.None && ListFilter != KnowledgeCollectionsListFilters.All)
        {
            showListFilterMyCollections = ListFilter.HasFlag(KnowledgeCollectionsListFilters.MyCollections);
            showListFilterSharedCollections = ListFilter.HasFlag(KnowledgeCollectionsListFilters.Shared);
        }
        // The search term is trimmed, and a null term stays null.
        var hasMoreResults = await _knowledgeCollectionService.GetFilteredCollectionsAsync(SearchTerm?.Trim(), showListFilterMyCollections, showListFilterSharedCollections);
        HasMoreResults = hasMoreResults;
    }

    /// <summary>
    /// Picks the item after the selected one, or the one before when the selected item is last. For
    /// example, with three items, index 0 gives 1 and index 2 gives 1. An Id that isn't found gives
    /// index 0 in a non-empty list. A single-item or empty list leaves the selection empty.
    /// </summary>
    private void SetSelectedCollectionIdAfterDeletion()
    {
        var newSelectedKcId = string.Empty;

        if (!string.IsNullOrEmpty(SelectedKnowledgeCollectionId))
        {
            var currentIndex = FilteredKnowledgeCollections.ToList().FindIndex(c => c.Id == SelectedKnowledgeCollectionId);
            currentIndex = currentIndex == FilteredKnowledgeCollections.Count - 1 ? --currentIndex : ++currentIndex;
            if (currentIndex > -1 && currentIndex < FilteredKnowledgeCollections.Count)
            {
                newSelectedKcId = FilteredKnowledgeCollections[currentIndex].Id;
            }
        }

        SelectedKnowledgeCollectionId = newSelectedKcId;
    }

    #endregion KnowledgeCollection service

    #region Command helpers

    /// <summary>
    /// Both command checks test only IsBusy, which the commands set themselves while running.
    /// </summary>
    private bool CanCreateNewCollection()
    {
        return !IsBusy;
    }

    private bool CanExecuteSearch()
    {
        return !IsBusy;
    }

    #endregion
}
