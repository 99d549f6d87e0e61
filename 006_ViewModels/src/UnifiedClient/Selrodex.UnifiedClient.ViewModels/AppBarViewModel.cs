/*
 * Mirrors service state for an app bar: whether the user is a guest, whether a call is active, and
 * the knowledge collection id from the current call or camera context. The constructor binds
 * IsCallActive one-way to the call service and registers callbacks that update the observable
 * properties when call info, camera context or the signed-in user changes. The call and camera
 * handlers both write KnowledgeCollectionId, so whichever source changed last decides its value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class AppBarViewModel : ViewModelBase, IAppBarViewModel
    {
        private readonly ICallService _callService;
        private readonly ICameraService _cameraService;
        private readonly IAuthService _authService;

        /// <summary>
        /// Starts true; the user callback also yields true when no user is signed in.
        /// </summary>
        [ObservableProperty]
        private bool isGuest = true;

        [ObservableProperty] 
        private bool isCallActive;

        [ObservableProperty] 
        private string knowledgeCollectionId;
        
        public AppBarViewModel(ICallService callService, ICameraService cameraService, IAuthService authService)
        {
            _callService = callService;
            _cameraService = cameraService;
            _authService = authService;

            this.Bind(vm => vm.IsCallActive, _callService, s => s.IsCallActive, BindingMode.OneWay);
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), HandleActiveCallInfoChanged);
            _cameraService.RegisterPropertyChangedCallback(s => s.Context, CameraService_HandleContextChanged);
            _authService.RegisterPropertyChangedCallback(s => s.User, () => IsGuest = _authService.User?.IsGuest ?? true);
        }

        private void HandleActiveCallInfoChanged()
        {
            // A context that is not a KnowledgeCollectionContext yields an empty string here.
            KnowledgeCollectionId = (_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
        }

        private void CameraService_HandleContextChanged()
        {
            // Unlike the call handler, a non-collection camera context leaves the id null rather
            // than empty.
            KnowledgeCollectionId = (_cameraService.Context as KnowledgeCollectionContext)?.CollectionId;
        }
        
    }
}
