/*
 * Holds one annotation set for a drawing canvas and keeps it in sync with the annotation service.
 * CreateSetAsync and GetSet first decide whether the set belongs to a call, which applies to
 * Spotlight and SharedScreen types. In a call, creation waits until the service reports its call
 * container ready, and lookup matches a set by type and user id. HandleSetsChanged remaps Set
 * whenever the service's Sets list changes. DisposeAsync unregisters every callback and, outside a
 * call, removes the set from the service.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Annotation;
using Selrodex.UnifiedClient.Utility.Extensions;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Drawing;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class AnnotationCanvasViewModel : ViewModelBase, IAnnotationCanvasViewModel
    {
        private readonly IAnnotationService _annotationService;
        private readonly ICallService _callService;
        private readonly IMapper _mapper;

        private AnnotationTypeDM _type;
        /// <summary>
        /// Pending creation request kept until the call container is ready. A non-null
        /// _createUserId marks a request as pending.
        /// </summary>
        private AnnotationSetTypeDM _createType;
        private string? _createUserId;
        /// <summary>
        /// Lookup criteria that HandleSetsChanged uses to find an in-call set before its Id is
        /// known.
        /// </summary>
        private AnnotationSetTypeDM _getType;
        private string? _getUserId;

        [ObservableProperty]
        private AnnotationSetDM _set = new();

        [ObservableProperty]
        private Size _videoSize;

        public event EventHandler<AnnotationAddedEventArgs> ItemAdded;
        public event EventHandler<AnnotationRemovedEventArgs> ItemsRemoved;

        /// <summary>
        /// Guards DisposeAsync, so the callbacks are removed and the set deleted at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Set by CreateSetAsync and GetSet, and true only for Spotlight and SharedScreen types.
        /// </summary>
        public bool IsInCall { get; private set; }
        public AnnotationTypeDM Type
        {
            get => _type;
            set
            {
                if (value != _type)
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        /// <summary>
        /// Read straight from the service. HandleColorChanged raises the notification when the
        /// service's value changes.
        /// </summary>
        public Color Color => _annotationService.Color;

        public int Thickness => _annotationService.Thickness;

        public AnnotationCanvasViewModel(IAnnotationService annotationService,
                                         ICallService callService,
                                         IMapper mapper)
        {
            _annotationService = annotationService;
            _callService = callService;
            _mapper = mapper;

            ((INotifyPropertyChanged)_annotationService).RegisterPropertyChangedCallback(nameof(IAnnotationService.Sets), HandleSetsChanged);
            ((INotifyPropertyChanged)_annotationService).RegisterPropertyChangedCallback(nameof(IAnnotationService.Color), HandleColorChanged);
            ((INotifyPropertyChanged)_annotationService).RegisterPropertyChangedCallback(nameof(IAnnotationService.Thickness), HandleThicknessChanged);
            ((INotifyPropertyChanged)_annotationService).RegisterPropertyChangedCallback(nameof(IAnnotationService.IsCallContainerReady), HandleCallContainerReadyChanged);
            ((INotifyPropertyChanged)_callService).RegisterPropertyChangedCallback(nameof(ICallService.LocalVideoStream), HandleLocalVideoStreamChanged);
        }

        public async ValueTask DisposeAsync()
        {
            if (!_disposed)
            {
                ((INotifyPropertyChanged)_annotationService).RemovePropertyChangedCallback(nameof(IAnnotationService.Sets), HandleSetsChanged);
                ((INotifyPropertyChanged)_annotationService).RemovePropertyChangedCallback(nameof(IAnnotationService.Thickness), HandleThicknessChanged);
                ((INotifyPropertyChanged)_annotationService).RemovePropertyChangedCallback(nameof(IAnnotationService.Color), HandleColorChanged);
                ((INotifyPropertyChanged)_annotationService).RemovePropertyChangedCallback(nameof(IAnnotationService.IsCallContainerReady), HandleCallContainerReadyChanged);
                ((INotifyPropertyChanged)_callService).RemovePropertyChangedCallback(nameof(ICallService.LocalVideoStream), HandleLocalVideoStreamChanged);

                // Only sets outside a call, with a known local user, are deleted from the service.
                // In-call sets remain there for other participants' views.
                if (!IsInCall && !string.IsNullOrWhiteSpace(_annotationService.LocalUserId))
                {
                    await _annotationService.RemoveAnnotationSetAsync(Set.Id);
                }

                _disposed = true;
            }
        }

        private void HandleSetsChanged()
        {
            AnnotationSet? set = null;
            // While in a call with no Id yet, the set is found by type and by an id containing the
            // user id. Once found, its Id is fixed, and later changes take the exact-id branch
            // below.
            if (IsInCall && string.IsNullOrEmpty(Set.Id) && _getUserId != null)
            {
                var type = _mapper.Map<AnnotationSetType>(_getType);
                set = _annotationService.Sets.FirstOrDefault(s => s.Id.Contains(_getUserId) && s.AnnotationType == type );
                if (set != null)
                {
                    // The Id is written onto the current Set first, so it is kept even though Set
                    // is replaced by the mapped copy below.
                    Set.Id = set.Id;
                }
            }
            else
            {
                set = _annotationService.Sets.FirstOrDefault(s => s.Id == Set.Id);
            }
            if (set != null)
            {
                // Assigning a new instance raises the Set change notification. If no match is
                // found, Set is left untouched.
                Set = _mapper.Map<AnnotationSetDM>(set);
            }
        }

        private async void HandleCallContainerReadyChanged()
        {
            // Replays a creation that CreateSetAsync deferred. Clearing _createUserId afterwards
            // ensures it runs only once.
            if (IsInCall && _annotationService.IsCallContainerReady && _createUserId != null)
            {
                await CreateSetAsync(_createType, _createUserId); 
                _createUserId = null;
            }
        }

        private async void HandleLocalVideoStreamChanged()
        {
            // When the local user owns the set (first listed user) and their local video stream
            // becomes null, all annotations are cleared and listeners are told through
            // ItemsRemoved.
            if (IsInCall && Set.Users.Count > 0 && Set.Users[0].UserId == _annotationService.LocalUserId && _callService.LocalVideoStream == null)
            {
                await _annotationService.RemoveAllAnnotationsAsync(Set.Id);
                ItemsRemoved?.Invoke(this, new AnnotationRemovedEventArgs(this));
            }
        }
        
        private void HandleColorChanged()
        {
            OnPropertyChanged(nameof(Color));
        }

        private void HandleThicknessChanged()
        {
            OnPropertyChanged(nameof(Thickness));
        }

        public async Task CreateSetAsync(AnnotationSetTypeDM type, string userId = "")
        {
            // Example: Spotlight with the container not ready stores type and user and returns
            // with no set. HandleCallContainerReadyChanged completes the creation later.
            IsInCall = type == AnnotationSetTypeDM.Spotlight || type == AnnotationSetTypeDM.SharedScreen;
            if (string.IsNullOrWhiteSpace(userId))
            {
                // A blank userId falls back to the local user id, or to Strings.Unknown when that
                // is null.
                userId = _annotationService.LocalUserId ?? Strings.Unknown;
            }
            if (!IsInCall || _annotationService.IsCallContainerReady)
            {
                var set = await _annotationService.CreateAnnotationSetAsync(_mapper.Map<AnnotationSetType>(type), userId);
                Set = _mapper.Map<AnnotationSetDM>(set);
                // Outside a call this finds the new set by exact Id and remaps it from the
                // service's list.
                HandleSetsChanged();
            }
            else
            {
                _createType = type;
                _createUserId = userId;
            }
        }

        /// <summary>
        /// Outside a call type this only resets IsInCall to false and looks nothing up.
        /// </summary>
        public void GetSet(AnnotationSetTypeDM type, string userId = "")
        {
            IsInCall = type == AnnotationSetTypeDM.Spotlight || type == AnnotationSetTypeDM.SharedScreen;
            if (IsInCall)
            {
                if (string.IsNullOrWhiteSpace(userId))
                {
                    userId = _annotationService.LocalUserId ?? Strings.Unknown;
                }
                _getType = type;
                _getUserId = userId;
                HandleSetsChanged();
            }
        }
        
        public async Task AddItemAsync(AnnotationItemDM item)
        {
            await _annotationService.AddLocalAnnotationItemAsync(Set.Id, _mapper.Map<AnnotationItem>(item));
            // Raised only after the service call completes. If that call throws, no event fires.
            ItemAdded?.Invoke(this, new AnnotationAddedEventArgs(this, item)); 
        }
    }
}
