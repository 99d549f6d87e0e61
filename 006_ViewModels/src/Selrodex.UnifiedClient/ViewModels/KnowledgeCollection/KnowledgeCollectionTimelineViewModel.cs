/*
 * Builds a date-grouped timeline of the current knowledge collection's items. When the collection
 * changes, its calls are fetched into a dictionary keyed by server call id, and the timeline is
 * then rebuilt from the items, the type filter and the "UploadFiles" feature flag. A rebuild also
 * runs when the filter is set and when the app configuration message reports configured, and every
 * rebuild writes the same TimelineEntries property. A load counter lets only the newest collection
 * load clear the busy flag.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;
using KnowledgeCollectionTimelineEntry = Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection.KnowledgeCollectionTimelineEntry;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class KnowledgeCollectionTimelineViewModel : BaseKnowledgeCollectionViewModel, IKnowledgeCollectionTimelineViewModel
    {
        #region Fields
        private readonly IAppConfigurationService _appConfigurationService;

        [ObservableProperty]
        private ObservableCollection<KnowledgeCollectionTimelineEntry> _timelineEntries = new ObservableCollection<KnowledgeCollectionTimelineEntry>();

        [ObservableProperty]
        private KnowledgeCollectionTimelineFilters _timelineFilter;

        /// <summary>
        /// Server call id to mapped call details. It is replaced wholesale on each load. It hides
        /// images and videos that belong to a known call, and it answers GetDetailsForCall.
        /// </summary>
        private Dictionary<string, CallDetailsDM> _callDetails = new Dictionary<string, CallDetailsDM>();

        /// <summary>
        /// Incremented on every collection change, so a load whose captured value no longer matches
        /// has been overtaken by a newer one.
        /// </summary>
        private int _loadVersion;
        #endregion Fields

        #region Constructors
        public KnowledgeCollectionTimelineViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAuthService authService, IAppConfigurationService appConfigurationService, IMapper mapper, IMessengerService messengerService) : base(knowledgeCollectionService, authService, mapper)
        {
            _appConfigurationService = appConfigurationService;
            // File items show once the feature flags are loaded, which may be after the collection.
            messengerService.Register<AppConfigurationMessage>(this, (_, m) => { if (m.Type == AppConfigurationMessageType.Configured) CreateTimelineEntriesAsync(); });
        }
        #endregion


        #region Methods
        //Override OnCurrentKnowledgeCollectionChanged to update the timeline entries when the current knowledge collection changes
        protected override async void OnCurrentKnowledgeCollectionChanged()
        {
            // The number is captured before any await, so later checks can tell whether another
            // change started in the meantime.
            var loadVersion = ++_loadVersion;
            try
            {
                IsBusy = true;

                if (CurrentKnowledgeCollection != null)
                {
                    var calls = await _knowledgeCollectionService.GetKnowledgeCollectionCallsAsync(CurrentKnowledgeCollection.Id);
                    // If the collection changed while calls were loading, this result is dropped
                    // so an older response cannot overwrite newer call details.
                    if (loadVersion != _loadVersion) { return; }
                    // A null result keeps the previous call details, and a duplicate ServerCallId
                    // makes ToDictionary throw.
                    if (calls != null)
                    {
                        _callDetails = calls.ToDictionary(c => c.ServerCallId, c => _mapper.Map<CallDetailsDM>(c));
                    }
                }
                else
                {
                    _callDetails = new Dictionary<string, CallDetailsDM>();
                }

                await CreateTimelineEntriesAsync();
            }
            finally
            {
                // Only the newest load clears IsBusy, so an overtaken load cannot end the busy
                // state of the one still running.
                if (loadVersion == _loadVersion) { IsBusy = false; }
            }
        }

        //Generate the timeline entries from the CurrentKnowledgeCollection items grouped by date
        private async Task CreateTimelineEntriesAsync()
        {
            if (CurrentKnowledgeCollection != null)
            {
                var entries = new List<KnowledgeCollectionTimelineEntry>();

                // The flag is read on every rebuild, which is why the configured message triggers
                // one.
                bool filesEnabled = await _appConfigurationService.IsEnabledAsync("UploadFiles");

                // Items are sorted newest first and then grouped by calendar date, so each group
                // keeps that order, and the groups are then ordered newest date first. For
                // example, items at 09:00 and 15:00 on one day plus one item on the previous day
                // give two entries: the later day comes first, with its 15:00 item ahead of its
                // 09:00 item.
                foreach (var group in CurrentKnowledgeCollection.Items
                    .Where(item =>
                    {
                        // Images and videos pass only when they have no server call id or their
                        // call is not in the call details, so those attached to a known call are
                        // left out.
                        if (ShouldShowItem(KnowledgeItemTypeDM.Image) &&
                          item is ImageKnowledgeItemDM img &&
                            (string.IsNullOrWhiteSpace(img.ServerCallId) || !_callDetails.ContainsKey(img.ServerCallId)))
                        {
                            return true;
                        }

                        if (ShouldShowItem(KnowledgeItemTypeDM.Call) && item is CallKnowledgeItemDM)
                        {
                            return true;
                        }

                        if (ShouldShowItem(KnowledgeItemTypeDM.VideoRecording) &&
                          item is VideoRecordingKnowledgeItemDM video &&
                            (string.IsNullOrWhiteSpace(video.ServerCallId) || !_callDetails.ContainsKey(video.ServerCallId)))
                        {
                            return true;
                        }

                        // Files need both the feature flag and the filter, and any other item type
                        // ends here as false.
                        return filesEnabled && ShouldShowItem(KnowledgeItemTypeDM.File) && item is FileKnowledgeItemDM;
                    })
                    .OrderByDescending(item => item.CreatedDateTime)
                    .GroupBy(item => item.CreatedDateTime.Date)
                    .OrderByDescending(group => group.Key))
                {
                    entries.Add(new KnowledgeCollectionTimelineEntry
                    {
                        DateCollected = group.Key,
                        Items = group.ToList()
                    });
                }
                TimelineEntries = new ObservableCollection<KnowledgeCollectionTimelineEntry>(entries);
            }
            else
            {
                TimelineEntries = new ObservableCollection<KnowledgeCollectionTimelineEntry>();
            }
        }

        //Check if an item should be shown based on the current filter
        private bool ShouldShowItem(KnowledgeItemTypeDM itemType)
        {
            //No filter, show all items
            if (TimelineFilter == KnowledgeCollectionTimelineFilters.None)
            {
                return true;
            }

            //Images
            if (itemType == KnowledgeItemTypeDM.Image && TimelineFilter.HasFlag(KnowledgeCollectionTimelineFilters.Images))
            {
                return true;
            }

            //Calls
            if (itemType == KnowledgeItemTypeDM.Call && TimelineFilter.HasFlag(KnowledgeCollectionTimelineFilters.Calls))
            {
                return true;
            }

            //Videos
            if (itemType == KnowledgeItemTypeDM.VideoRecording && TimelineFilter.HasFlag(KnowledgeCollectionTimelineFilters.Videos))
            {
                return true;
            }

            //Files
            if (itemType == KnowledgeItemTypeDM.File && TimelineFilter.HasFlag(KnowledgeCollectionTimelineFilters.Files))
            {
                return true;
            }

            // A filter with some flags set hides every type it does not name; for example, Images
            // combined with Calls hides videos and files.
            return false;
        }

        public CallDetailsDM GetDetailsForCall(string serverCallId)
        {
            // Returns null for a null id or for an id absent from the current call details; the
            // null check is needed because a Dictionary lookup throws on a null key.
            return serverCallId != null && _callDetails.TryGetValue(serverCallId, out CallDetailsDM item) ? item : null;
        }
        #endregion Methods

        #region Commands
        /// <summary>
        /// Set's up the timeline filter
        /// </summary>
        [RelayCommand]
        public void SetTimelineFilter(KnowledgeCollectionTimelineFilters filter)
        {
            TimelineFilter = filter;
            // The rebuild is not awaited, so the command returns before TimelineEntries is
            // replaced.
            CreateTimelineEntriesAsync();
        }
        #endregion Commands
    }
}
