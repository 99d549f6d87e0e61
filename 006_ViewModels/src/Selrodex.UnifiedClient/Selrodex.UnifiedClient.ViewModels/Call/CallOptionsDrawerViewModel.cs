/*
 * Supplies the in-call options drawer with the active call's meeting, its knowledge collection
 * name, the caption and participant-list flags, and whether the meeting invite may be shared. The
 * flags are bound to the call service. A change to the active call info refreshes the meeting data
 * and the collection name. Both that change and a settings change recompute invite sharing, which
 * reads Meeting.
 */
using System.ComponentModel;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class CallOptionsDrawerViewModel : ObservableObject, ICallOptionsDrawerViewModel, INotifyPropertyChanged
{
    [ObservableProperty] private string _activeCallCollectionName = String.Empty;
    [ObservableProperty] private bool _isClosedCaptionsEnabled;
    [ObservableProperty] private string _meetingId = String.Empty;
    [ObservableProperty] private MeetingDM? _meeting;
    [ObservableProperty] private bool _canShareMeetingInvite;
    [ObservableProperty] private bool _isParticipantsListFeatureEnabled;

    private readonly ICallService _callService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IAuthService _authService;
    private readonly IMapper _mapper;

    public CallOptionsDrawerViewModel(
        ICallService callService,
        IKnowledgeCollectionService knowledgeCollectionService,
        IAppConfigurationService appConfigurationService,
        IAuthService authService,
        IMapper mapper)
    {
        _callService = callService;
        _knowledgeCollectionService = knowledgeCollectionService;
        _appConfigurationService = appConfigurationService;
        _authService = authService;
        _mapper = mapper;

        this.Bind(vm => vm.IsClosedCaptionsEnabled, _callService, s => s.IsClosedCaptionsEnabled);
        this.Bind(vm => vm.IsParticipantsListFeatureEnabled, _callService, s => s.IsParticipantsListFeatureEnabled);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), HandleActiveCallInfoChanged);
        _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.EffectiveSettings), UpdateCanShareMeetingInvite);
    }

    /// <summary>
    /// This is async void so it can be registered as a plain callback. MeetingId and Meeting are
    /// set before the await, while the collection name and the invite flag update only after the
    /// lookup completes.
    /// </summary>
    private async void HandleActiveCallInfoChanged()
    {
        this.MeetingId = _callService.ActiveCallInfo.MeetingId;
        this.Meeting = _mapper.Map<MeetingDM>(_callService.ActiveCallInfo.Meeting);
        string? collectionId = (_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId;
        Services.Models.KnowledgeCollection.KnowledgeCollection? collection = null;
        // A call without a knowledge collection context, or with a blank id, skips the lookup and
        // clears the collection name.
        if (!String.IsNullOrWhiteSpace(collectionId))
            collection = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(collectionId);
        this.ActiveCallCollectionName = collection?.Name ?? String.Empty;
        UpdateCanShareMeetingInvite();
    }

    private void UpdateCanShareMeetingInvite()
    {
        var meetingInviteOnly = _appConfigurationService.EffectiveSettings?.MeetingInviteOnly?.EffectiveValue ?? false;
        // With no meeting, sharing is off. Otherwise it is allowed when the invite-only setting is
        // off or missing. When that setting is on, only a user whose id equals the meeting's owner
        // id may share.
        CanShareMeetingInvite =  Meeting == null ? false : (!meetingInviteOnly || Meeting.OwnerId == _authService.User?.UserId);
    }
    
}
