/*
 * Searches feedback documents in a chosen index, pages the results and records state feedback for
 * each document. The indices are the document sources plus one extra entry that searches
 * collection, call and image documents by type. The constructor subscribes to changes in the
 * source list and the effective settings. A source change rebuilds Indices and the URL map and may
 * move IndexId to a valid entry. Changing the index, search text, ordering, page size, page or
 * excluded types runs ReloadCommand, and Dispose removes both subscriptions.
 */
using System.Collections.ObjectModel;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.IdentityModel.Tokens;
using CognitiveSearch = Selrodex.UnifiedClient.Services.Models.CognitiveSearch;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class IdaContentCuratorViewModel : ViewModelBase, IIdaContentCuratorViewModel
{
    private readonly IMapper _mapper;

    private readonly IIdaFeedbackService _idaFeedbackService;
    private readonly IIdaDocumentSourceService _documentSourceService;
    private readonly IAppConfigurationService _appConfigurationService;

    [ObservableProperty]
    private int _page;
    [ObservableProperty]
    private int _totalCount;

    /// <summary>
    /// A new list is built on every read, so the labels pick up the current resource strings;
    /// OnEffectiveSettingsChanged raises a change for this property so bound views read it again.
    /// </summary>
    public IList<KeyValuePair<DocumentTypeDM, string>> DocumentTypes => new List<KeyValuePair<DocumentTypeDM, string>>()
    {
        new(DocumentTypeDM.Collection, PluralCollectionDetails),
        new(DocumentTypeDM.Call, Resources.Strings.Call),
        new(DocumentTypeDM.Image, Resources.Strings.Image)
    };

    [ObservableProperty]
    private IReadOnlyCollection<DocumentTypeDM> _excludedDocumentTypes;

    private CollectionsTerm _collectionTerm;

    public IdaContentCuratorViewModel(IMapper mapper, IIdaFeedbackService idaFeedbackService, IIdaDocumentSourceService documentSourceService, IAppConfigurationService appConfigurationService)
    {
        _mapper = mapper;

        _idaFeedbackService = idaFeedbackService;
        _documentSourceService = documentSourceService;
        _appConfigurationService = appConfigurationService;

        _documentSourceService.RegisterPropertyChangedCallback(s => s.Sources, UpdateIndices);
        _appConfigurationService.RegisterPropertyChangedCallback(x => x.EffectiveSettings, OnEffectiveSettingsChanged);

        // Every type starts excluded, and ReloadAsync treats "all excluded" as "search all types",
        // so the initial filter covers everything.
        _excludedDocumentTypes = DocumentTypes.Select(x => x.Key).ToList();

        _collectionTerm = _appConfigurationService.EffectiveSettings?.CollectionsTerm?.EffectiveValue ?? CollectionsTerm.Collections;
    }

    private CancellationTokenSource _searchCts = new();
    /// <summary>
    /// This key is created per instance and stands for the extra index entry; it is never sent to
    /// the service, which receives an empty source id in its place.
    /// </summary>
    public string OnsightNowIndexKey { get; } = Guid.NewGuid().ToString();

    [ObservableProperty]
    private ObservableCollection<KeyValuePair<string, string>> _indices = new();
    [ObservableProperty]
    private string _indexId = string.Empty;
    [ObservableProperty]
    private string _search = string.Empty;
    [ObservableProperty]
    private ObservableCollection<string> _orderBy = new();
    [ObservableProperty]
    private int _pageSize = 10;
    [ObservableProperty]
    private ObservableCollection<IdaFeedbackSearchResultDM> _documents = new();

    private bool _disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _documentSourceService.RemovePropertyChangedCallback(nameof(_documentSourceService.Sources), UpdateIndices);
            _appConfigurationService.RemovePropertyChangedCallback(nameof(_appConfigurationService.EffectiveSettings), OnEffectiveSettingsChanged);
        }

        _disposed = true;
    }

    [RelayCommand]
    private async Task ReloadAsync()
    {
        // A negative page skips the search entirely and leaves IsBusy and the current results
        // untouched.
        if (Page < 0)
        {
            return;
        }

        IsBusy = true;

        // Cancels the token of any search still running and then creates a fresh one for this
        // request; a cancelled search ends in TaskCanceledException, which is caught below.
        await _searchCts.CancelAsync();
        _searchCts.Dispose();
        _searchCts = new();

        IList<DocumentTypeDM> types = new List<DocumentTypeDM>();
        // The type filter is only built for the extra entry; a real source index sends an empty
        // type list.
        if (IndexId == OnsightNowIndexKey)
        {
            IReadOnlyCollection<DocumentTypeDM> excludedTypes =
                !ExcludedDocumentTypes.IsNullOrEmpty() ? ExcludedDocumentTypes : DocumentTypes.Select(x => x.Key).ToList();

            // For example, if only Image is excluded, types becomes Collection and Call; if all
            // three are excluded, the list is empty and the fallback below restores all three.
            types = _mapper.Map<IReadOnlyList<DocumentTypeDM>>(DocumentTypes.Where(x => !excludedTypes.Contains(x.Key)).Select(x => x.Key)).ToList();

            if (types.IsNullOrEmpty())
            {
                types = DocumentTypes.Select(x => x.Key).ToList();
            }
        }

        try
        {
            var results = await _idaFeedbackService.SearchDocumentsAsync(IndexId == OnsightNowIndexKey ? string.Empty : IndexId, Search, _mapper.Map<IList<CognitiveSearch.DocumentType>>(types), OrderBy, Page, PageSize, _searchCts.Token);

            if (results != null!)
            {
                // The service's count is narrowed to int here.
                TotalCount = (int)results!.TotalCount;
                Documents = new ObservableCollection<IdaFeedbackSearchResultDM>(_mapper.Map<ObservableCollection<IdaFeedbackSearchResultDM>>(results.Documents));
            }

            else
            {
                TotalCount = 0;
                Documents = new ObservableCollection<IdaFeedbackSearchResultDM>();
            }
        }
        catch (TaskCanceledException)
        {
            // catch cancels
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The command is disabled while IsBusy is set, which includes while a reload is running.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    public async Task DocumentStateAsync(IdaFeedbackSearchResultDM document)
    {
        IsBusy = true;

        try
        {
            await _idaFeedbackService.AddOrUpdateDocumentFeedbackAsync(new DocumentFeedback
            {
                DocumentId = document.Type == null ? document.CorrelationId : document.DocumentId,
                DocumentSourceId = IndexId == OnsightNowIndexKey ? string.Empty : IndexId,
                Id = Guid.NewGuid().ToString(),
                Type = DocumentFeedback.FeedbackType.State,
                Value = (int)document.State
            });
        }
        finally
        {
            IsBusy = false;
        }
    }

    private Dictionary<string, string> _indexSourceUrlMap = new();
    public bool IsDocumentIndex => IndexId == OnsightNowIndexKey;
    /// <summary>
    /// Returns an empty string when the current IndexId has no entry in the map, for example before
    /// UpdateIndices has run.
    /// </summary>
    public string DocumentSourceUrl => !_indexSourceUrlMap.ContainsKey(IndexId) ? string.Empty : _indexSourceUrlMap[IndexId];

    private void OnEffectiveSettingsChanged()
    {
        CollectionsTerm? incomingTerm = _appConfigurationService.EffectiveSettings?.CollectionsTerm?.EffectiveValue;
        // When the incoming value is null and the stored term is Collections, they still compare
        // unequal, so the stored term is reset to the Collections default and the indices are
        // rebuilt.
        if (_collectionTerm == incomingTerm)
        {
            return;
        }

        _collectionTerm = _appConfigurationService.EffectiveSettings?.CollectionsTerm?.EffectiveValue ?? CollectionsTerm.Collections;

        UpdateIndices();
        OnPropertyChanged(nameof(DocumentTypes));
    }

    private void UpdateIndices()
    {
        // Sources keep their order, and the extra entry is always added last under the plural
        // collections label.
        Indices = new ObservableCollection<KeyValuePair<string, string>>(_documentSourceService.Sources.Select(x => new KeyValuePair<string, string>(x.Id, x.Name)).Concat(new[]
        {
            new KeyValuePair<string, string>(OnsightNowIndexKey, PluralCollectionsTerm)
        }));

        // SharePoint sources map to their document library URL and other sources map to an empty
        // string; ToDictionary throws if two sources share an Id.
        _indexSourceUrlMap = _documentSourceService.Sources.Select(x => new KeyValuePair<string, string>(x.Id, x is IdaSharePointDocumentSource sharePointDocumentSource ? new IdaSharepointDocumentSourceDM(sharePointDocumentSource).SharePointDocumentLibraryUrl : string.Empty)).ToDictionary();
        _indexSourceUrlMap.Add(OnsightNowIndexKey, string.Empty);
        OnPropertyChanged(nameof(DocumentSourceUrl));

        // If the selected id is no longer listed, selection moves to the first entry, which is the
        // extra entry when there are no sources. The generated setter only raises a change and
        // triggers a reload when the value differs.
        IndexId = !HasValidSource() ? Indices.FirstOrDefault().Key ?? string.Empty : IndexId;
    }

    private bool HasValidSource() => Indices.Any(x => x.Key == IndexId);

    partial void OnIndexIdChanged(string value)
    {
        OnPropertyChanged(nameof(IsDocumentIndex));
        OnPropertyChanged(nameof(DocumentSourceUrl));
        // Selecting a new index also refreshes the URL and index-kind bindings before the reload
        // runs.
        ReloadCommand.Execute(null);
    }

    partial void OnSearchChanged(string value) => ReloadCommand.Execute(null);

    partial void OnOrderByChanged(ObservableCollection<string> value) => ReloadCommand.Execute(null);

    partial void OnPageSizeChanged(int value) => ReloadCommand.Execute(null);

    partial void OnPageChanged(int value) => ReloadCommand.Execute(null);

    partial void OnExcludedDocumentTypesChanged(IReadOnlyCollection<DocumentTypeDM> value) => ReloadCommand.Execute(null);
}
