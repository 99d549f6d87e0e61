/*
 * Keeps the managed metadata categories of one knowledge item in one collection, and keeps that
 * list in step with the knowledge collection service. Loading, updating and searching reach the
 * service only when both ids are set, nothing is busy, and the feature flag read on the last
 * configuration message is on. The service reports outcomes through NotificationRaised. The
 * handlers then append a pending value on add, mark a value unsaved on removal, swap in a whole
 * category on success, and undo the pending change on failure. Each patch assigns a new collection
 * to MetadataCategories, so the generated property raises a change notification.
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

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class KnowledgeCollectionManagedMetadataCategoriesViewModel : ViewModelBase, IKnowledgeCollectionManagedMetadataCategoriesViewModel
    {
        /// <summary>
        /// Both ids must be non-empty before any service call. Incoming notifications are also
        /// ignored unless their item id equals CurrentKnowledgeItemId.
        /// </summary>
        [ObservableProperty]
        private string? _currentKnowledgeCollectionId;
        [ObservableProperty]
        private string? _currentKnowledgeItemId;
        /// <summary>
        /// Refresh clears and refills this collection in place. The notification handlers instead
        /// replace it with a new instance built from the same category objects.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ManagedMetadataCategoryDM> _metadataCategories = new();

        private readonly IKnowledgeCollectionService _knowledgeCollectionService;
        private readonly IAuthService _authService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IMessengerService _messengerService;
        private readonly IMapper _mapper;
        private bool _disposed;
        /// <summary>
        /// Starts false and is set only by HandleAppConfigMessage. Until a configuration message
        /// has arrived and its lookup has finished, every operation here returns early.
        /// </summary>
        private bool _managedMetadataEnabled;

        public KnowledgeCollectionManagedMetadataCategoriesViewModel(IKnowledgeCollectionService knowledgeCollectionService,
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

            // Each AppConfigurationMessage re-reads the feature flag, so enabling or disabling the
            // feature takes effect without recreating the view model.
            _messengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
            // This subscription is what patches MetadataCategories after updates. Dispose removes
            // it.
            _knowledgeCollectionService.NotificationRaised += HandleKnowledgeCollectionServiceNotificationRaised;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _knowledgeCollectionService.NotificationRaised -= HandleKnowledgeCollectionServiceNotificationRaised;
            }

            _disposed = true;
        }

        private void HandleKnowledgeCollectionServiceNotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            // Codes not listed fall to default and leave the list unchanged.
            switch (args.Code)
            {
                case KnowledgeCollectionNotificationCode.AddingNewCategoryValue:
                    HandleAddingManagedMetadataCategoryValue(args);
                    break;
                case KnowledgeCollectionNotificationCode.RemovingExistingCategoryValue:
                    HandleRemovingManagedMetadataCategoryValue(args);
                    break;
                case KnowledgeCollectionNotificationCode.ManagedMetadataCategoryUpdated:
                    HandleManagedMetadataCategoryUpdated(args);
                    break;
                // Both failure codes share the same undo logic.
                case KnowledgeCollectionNotificationCode.UpdateManagedMetadataCategoryFailed:
                case KnowledgeCollectionNotificationCode.UpdateManagedMetadataCategoryFailedFileLocked:
                    HandleUpdateManagedMetadataCategoryFailed(args);
                    break;
                default:
                    break;
            }
        }
        [RelayCommand]
        public async Task RefreshMetadataCategoriesAsync()
        {
            // Returns without touching the list when busy, when either id is missing, or when the
            // feature is off, so a stale list stays visible.
            if (IsBusy
                || string.IsNullOrEmpty(CurrentKnowledgeCollectionId)
                || string.IsNullOrEmpty(CurrentKnowledgeItemId)
                || !_managedMetadataEnabled)
            {
                return;
            }
            try
            {
                // IsBusy is set before the clear, so overlapping calls return at the guard. The
                // finally resets it even if the service throws, and in that case the list is left
                // empty.
                IsBusy = true;
                MetadataCategories.Clear();

                var results = await _knowledgeCollectionService.GetManagedCategoriesForItemAsync(CurrentKnowledgeCollectionId, CurrentKnowledgeItemId);
                var metadataCategories = _mapper.Map<List<ManagedMetadataCategoryDM>>(results);

                foreach (var category in metadataCategories)
                {
                    MetadataCategories.Add(category);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// The command's CanExecute adds a non-null signed-in user to the same checks as the guard
        /// below.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddMetadataCategoryValue))]
        public async Task UpdateMetadataCategoryValueAsync(UpdateMetadataCategoryValuesArgsDM updateArgs, CancellationToken cancellationToken = default)
        {
            if (IsBusy
                || string.IsNullOrEmpty(CurrentKnowledgeCollectionId)
                || string.IsNullOrEmpty(CurrentKnowledgeItemId)
                || !_managedMetadataEnabled)
            {
                return;
            }
            try
            {
                IsBusy = true;
                // Leaves MetadataCategories untouched. Visible changes come only from the
                // notification handlers responding to this update.
                await _knowledgeCollectionService.UpdateManagedCategoryValuesForFileAsync(CurrentKnowledgeCollectionId, CurrentKnowledgeItemId, _mapper.Map<UpdateMetadataCategoryValuesArgs>(updateArgs));
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <inheritdoc />
        public async Task<IEnumerable<ManagedMetadataCategoryValueDM>> SearchForMetadataCategoryValuesAsync(SearchMetadataCategoriesParameters searchParameters, CancellationToken cancellationToken)
        {
            // An empty CategoryIds list returns an empty array without calling the service.
            if (IsBusy
                || string.IsNullOrEmpty(CurrentKnowledgeCollectionId)
                || string.IsNullOrEmpty(CurrentKnowledgeItemId)
                || !_managedMetadataEnabled
                || searchParameters.CategoryIds.Count == 0)
            {
                return Array.Empty<ManagedMetadataCategoryValueDM>();
            }

            var searchResults = await _knowledgeCollectionService.SearchMetadataCategoryValuesAsync(CurrentKnowledgeCollectionId, CurrentKnowledgeItemId, searchParameters.SearchTerm, searchParameters.CategoryIds, cancellationToken);

            List<ManagedMetadataCategoryValueDM> values = new();
            // Flattens the values of every returned category into one list in service order. For
            // example, categories with 3 and 2 matching values give a list of 5 values.
            foreach (ManagedMetadataCategory searchResult in searchResults)
            {
                values.AddRange(_mapper.Map<List<ManagedMetadataCategoryValueDM>>(searchResult.Values));
            }
            return values;
        }

        /// <inheritdoc />
        public bool CanAddMetadataCategoryValue
        {
            get
            {
                // Mirrors the update guard and also requires a signed-in user.
                return !IsBusy
                    && !string.IsNullOrEmpty(CurrentKnowledgeCollectionId)
                    && !string.IsNullOrEmpty(CurrentKnowledgeItemId)
                    && _managedMetadataEnabled
                    && _authService.User != null;
            }
        }
        /// <inheritdoc />
        public bool CanRemoveMetadataCategoryValue
        {
            get
            {
                // Uses the same conditions as CanAddMetadataCategoryValue.
                return !IsBusy
                    && !string.IsNullOrEmpty(CurrentKnowledgeCollectionId)
                    && !string.IsNullOrEmpty(CurrentKnowledgeItemId)
                    && _managedMetadataEnabled
                    && _authService.User != null;
            }
        }
        

        private void HandleAddingManagedMetadataCategoryValue(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            // Acts only on a KCItemResult for the current item that carries an affected value. Any
            // other payload is ignored.
            if (args.Payload is KCItemResult categoryResult
                && categoryResult.Item?.Id == CurrentKnowledgeItemId
                && categoryResult.UpdateMetadataCategoryValuesArgs is not null
                && categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue is not null)
            {
                var argCategoryValue = _mapper.Map<ManagedMetadataCategoryValueDM>(categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue);
                // Marked unsaved so the value can be shown as pending until a success or failure
                // notification arrives.
                argCategoryValue.IsSaved = false;
                var metadataCategories = new List<ManagedMetadataCategoryDM>();
                metadataCategories.AddRange(MetadataCategories);
                // The value is appended to the end of its category's Values. If no category has a
                // matching id, the value is dropped, but the collection is still replaced.
                metadataCategories.FirstOrDefault(cat => cat.Id == argCategoryValue.CategoryId)?.Values.Add(argCategoryValue);
                // A new collection instance is needed for the property change to fire. Category
                // objects are reused, and their Values were changed in place above.
                MetadataCategories = new ObservableCollection<ManagedMetadataCategoryDM>(metadataCategories);
            }

        }
        private void HandleRemovingManagedMetadataCategoryValue(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            if (args.Payload is KCItemResult categoryResult 
                && categoryResult.Item?.Id == CurrentKnowledgeItemId 
                && categoryResult.UpdateMetadataCategoryValuesArgs is not null 
                && categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue is not null)
            {
                var argCategoryValue = _mapper.Map<ManagedMetadataCategoryValueDM>(categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue);
                // The value stays in the list and is only marked unsaved. Its fate is settled by a
                // later updated or failed notification.
                SetExistingCategoryValueIsSaved(false, argCategoryValue);
            }

        }
        private void HandleManagedMetadataCategoryUpdated(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            // Requires the payload to carry the refreshed category itself, not just an affected
            // value.
            if (args.Payload is KCItemResult searchResult 
                && searchResult.Item?.Id == CurrentKnowledgeItemId 
                && searchResult.ManagedMetadataCategory is not null)
            {
                var metadataCategories = new List<ManagedMetadataCategoryDM>();
                foreach(var metdataCategory in MetadataCategories)
                {
                    // Swaps in the mapped category where the ids match and keeps the others as
                    // they are, so the order is preserved. If no id matches, the contents stay the
                    // same.
                    if (metdataCategory.Id == searchResult.ManagedMetadataCategory.Id)
                    {
                        metadataCategories.Add(_mapper.Map<ManagedMetadataCategory, ManagedMetadataCategoryDM>(searchResult.ManagedMetadataCategory));
                    }
                    else
                    {
                        metadataCategories.Add(metdataCategory);
                    }
                }
                MetadataCategories = new ObservableCollection<ManagedMetadataCategoryDM>(metadataCategories);
            }
        }
        private void HandleUpdateManagedMetadataCategoryFailed(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            var payload = args.Payload;
            if (payload is KCItemResult categoryResult 
                && categoryResult.Item?.Id == CurrentKnowledgeItemId 
                && categoryResult.UpdateMetadataCategoryValuesArgs is not null 
                && categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue is not null)
            {
                // An add failed. The last value of the matching category is removed, because
                // HandleAddingManagedMetadataCategoryValue appended the pending value at the end.
                if(categoryResult.UpdateMetadataCategoryValuesArgs.Adding)
                {
                    var metadataCategories = new List<ManagedMetadataCategoryDM>();
                    metadataCategories.AddRange(MetadataCategories);
                    var existingCategory = metadataCategories.FirstOrDefault(cat => cat.Id == categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue.CategoryId);
                    if (existingCategory is not null)
                    {
                        existingCategory.Values.RemoveAt(existingCategory.Values.Count - 1);
                    }
                    MetadataCategories = new ObservableCollection<ManagedMetadataCategoryDM>(metadataCategories);
                }
                else
                {
                    // A removal failed. The value is marked saved again, undoing the unsaved flag
                    // set by HandleRemovingManagedMetadataCategoryValue.
                    var argCategoryValue = _mapper.Map<ManagedMetadataCategoryValueDM>(categoryResult.UpdateMetadataCategoryValuesArgs.AffectedCategoryValue);
                    SetExistingCategoryValueIsSaved(true, argCategoryValue);
                }
            }
        }

        /// <summary>
        /// Finds the value by category id, then by value id. If either lookup misses, nothing is
        /// flagged, but the collection is still replaced and so still raises a change.
        /// </summary>
        private void SetExistingCategoryValueIsSaved(bool isSaved, ManagedMetadataCategoryValueDM categoryValue)
        {
            var metadataCategories = new List<ManagedMetadataCategoryDM>();
            metadataCategories.AddRange(MetadataCategories);
            var existingCategory = metadataCategories.FirstOrDefault(cat => cat.Id == categoryValue.CategoryId);
            if (existingCategory is not null)
            {
                var existingCategoryValue = existingCategory.Values.FirstOrDefault(cv => cv.Id == categoryValue.Id);
                if (existingCategoryValue is not null)
                {
                    existingCategoryValue.IsSaved = isSaved;
                }
            }
            MetadataCategories = new ObservableCollection<ManagedMetadataCategoryDM>(metadataCategories);
        }
        private async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
        {
            // The message content is not read; only the "ManagedMetadata" key is queried. Because
            // the flag changes after the await, checks made while the query is in flight still see
            // the previous value.
            _managedMetadataEnabled = await _appConfigurationService.IsEnabledAsync("ManagedMetadata");
        }
    }
}
