using System.Drawing;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Annotation;
using Selrodex.UnifiedClient.Services.Models.Token;
using Selrodex.UnifiedClient.Utility.Extensions;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class AnnotationTestViewModel : ViewModelBase<AnnotationNotificationCodeDM>, IAnnotationTestViewModel
{
    private readonly IAuthService _authService;
    private readonly IAcsAccessTokenService _tokenService;
    private readonly ICallService _callService;
    private readonly IAnnotationService _annotationService;
    private readonly IMapper _mapper;

    private CancellationTokenSource _cancellationTokenSource;

    [ObservableProperty]
    private bool _isCallContainerConnected;

    [ObservableProperty]
    private List<Models.AnnotationSetDM> _sets = new List<Models.AnnotationSetDM>();

    [ObservableProperty]
    private Models.AnnotationSetDM _set = new Models.AnnotationSetDM();

    private List<AcsUserModel> _userModels = new List<AcsUserModel>();

    public AnnotationTestViewModel(IAuthService authService, IAcsAccessTokenService tokenService, ICallService callService, IAnnotationService annotationService, IMapper mapper)
    {
        _authService = authService;
        _tokenService = tokenService;
        _callService = callService;
        _annotationService = annotationService;
        _mapper = mapper;

        _cancellationTokenSource = new CancellationTokenSource();

        _annotationService.RegisterPropertyChangedCallback(nameof(_annotationService.Sets), HandleSetsChangedAsync);
    }

    private AnnotationSetType AnnotationSetStringToEnum(string type)
    {
        AnnotationSetType setType = default;

        if (type == "Image")
            setType = AnnotationSetType.Image;
        else if (type == "Spotlight")
            setType = AnnotationSetType.Spotlight;
        else if (type == "SharedScreen")
            setType = AnnotationSetType.SharedScreen;

        return setType;
    }

    /// <summary>
    /// Create a new set and use it in this view model.
    /// </summary>
    public async Task CreateAnnotationSetAsync(string type, string userId)
    {
        AnnotationSetType setType = AnnotationSetStringToEnum(type);

        AnnotationSet set = await _annotationService.CreateAnnotationSetAsync(setType, setType == AnnotationSetType.Spotlight ? userId : null);

        Set = _mapper.Map<Models.AnnotationSetDM>(set);
        await RefreshSetsAsync();
    }

    /// <summary>
    /// Remove the specified set
    /// </summary>
    public async Task RemoveAnnotationSetAsync(string setid)
    {
        Set = new Models.AnnotationSetDM();
        await _annotationService.RemoveAnnotationSetAsync(setid);
    }

    /// <summary>
    /// Add a handler for when the annotation service indicates there are new annotation sets
    /// </summary>
    private async void HandleSetsChangedAsync()
    {
        await RefreshSetsAsync();
    }

    /// <summary>
    /// Get the annotation sets from the annotation service and map them for display in a grid.
    /// </summary>
    private async Task RefreshSetsAsync()
    {
        IEnumerable<AnnotationSet> setM = _annotationService.Sets.FindAll(s => !String.IsNullOrEmpty(s.Id));
        Sets = _mapper.Map<List<Models.AnnotationSetDM>>(setM);

        //Give the current set id first crack at being active
        Models.AnnotationSetDM? setDM = String.IsNullOrWhiteSpace(Set.Id) ? null : Sets.FirstOrDefault(s => s.Id == Set.Id);

        //If the set we want isn't there, then select the first if there is one or else create an empty set
        if (setDM == null)
        {
            setDM = Sets.Count > 0 ? Sets[0] : new Models.AnnotationSetDM();
        }

        Set = setDM;

        if (Set != null)
        {
            //Get names for all the user ids
            List<string> userIds = Set.Users.Select(s => s.UserId).ToList();
            _userModels = await _tokenService.GetAcsUserIdsAsync(userIds, false, _cancellationTokenSource.Token);
        } 
        else
        {
            _userModels.Clear();
        }
    }

    /// <summary>
    /// Select the specified annotation set
    /// </summary>
    public async Task SelectSetAsync(string setid)
    {
        Set.Id = setid;
        await RefreshSetsAsync();
    }

    private static AnnotationItem? GetAnnotationItem(string annotationPoints)
    {
        string[] pointStrs = annotationPoints.Split(' ');
        if (pointStrs.Length < 2)
            return null;
        List<PointF> points = new List<PointF>();
        foreach (string pointStr in pointStrs)
        {
            string[] coords = pointStr.Split(',');
            if (coords.Length != 2)
                return null;
            if (!float.TryParse(coords[0], out float x) || !float.TryParse(coords[1], out float y))
                return null;
            points.Add(new PointF(x, y));
        }

        return new AnnotationItem(AnnotationType.Freehand, points);
    }

    /// <summary>
    /// Check if the specified string is valid drawing input
    /// </summary>
    public bool CanAddAnnotationItem(string annotationPoints) => GetAnnotationItem(annotationPoints) != null;

    /// <summary>
    /// Create a scribble annotation at the specified x, y float coordinates and add it to the active annotation set and usr
    /// </summary>
    public async Task<bool> AddAnnotationItemAsync(string annotationPoints)
    {
        AnnotationItem? annotationItem = GetAnnotationItem(annotationPoints);
        if (annotationItem == null)
            return false;

        await _annotationService.AddLocalAnnotationItemAsync(Set.Id, _mapper.Map<AnnotationItem>(annotationItem));
        return true;
    }

    /// <summary>
    /// Remove all the annotation items on the active annotation set
    /// </summary>
    public async Task RemoveAllAnnotationsAsync()
    {
        await _annotationService.RemoveAllAnnotationsAsync(Set.Id);
    }

    /// <summary>
    /// Remove only this users annotations from the active annotation set
    /// </summary>
    public async Task RemoveUserAnnotationsAsync(string userId)
    {
        await _annotationService.RemoveUserAnnotationsAsync(Set.Id, userId);
    }

    public async Task RemoveAnnotationItemAsync(string userId, Guid itemGuid)
    {
        await _annotationService.RemoveAnnotationItemAsync(Set.Id, userId, itemGuid);
    }

    /// <summary>
    /// Get a name to display for the userid
    /// </summary>
    public string GetUsername(string userId)
    {
        if (userId == _authService.User?.UserId)
            return _authService.User.Name ?? Strings.Unknown;

        AcsUserModel? userModel = _userModels.Find(acm => acm.UserId == userId);
        if (userModel is not null) 
        {
            var participant = _callService.RemoteParticipantInfos.Find(rp => rp.UserId == userModel.AcsId);
            if (participant != null)
                return participant.Name;
        }

        return Strings.Unknown;
    }


}
