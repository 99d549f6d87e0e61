/*
 * Renders a round overlay record button that starts or stops local call recording through the
 * injected ILocalCallRecordingViewModel. Each render reads the view model's IsLocalRecordingActive
 * flag to set the active look and the tooltip, and to pick whose CanExecute decides the disabled
 * state. A click goes through ToggleLocalRecordingAsync to the Start or Stop command.
 * OnInitialized sets up tracking and hands the view model to the base class before the first
 * render.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public class LocalCallRecordingButton : NowComponent, IDisposable
    {
        /// <summary>
        /// SVG path markup passed as the CircularButton Icon; the same string is repeated in the
        /// sibling recording components.
        /// </summary>
        private const string c_localCallRecordingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

        #region Settings

        [Inject]
        private ILocalCallRecordingViewModel _localCallRecordingViewModel { get; set; }

        #endregion Settings
        #region Properties
        /// <summary>
        /// Disabled follows the command a click would run: while recording,
        /// StopLocalRecordingCommand.CanExecute decides, otherwise
        /// StartLocalRecordingCommand.CanExecute does.
        /// </summary>
        private bool ButtonDisabled =>
            _localCallRecordingViewModel.IsLocalRecordingActive
            ? !CanStopLocalRecording()
            : !CanStartLocalRecording();

        private bool IsActive => _localCallRecordingViewModel.IsLocalRecordingActive;
        #endregion
        #region Rendering
        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals so Blazor's diff can match each parameter across
            // renders.
            builder.OpenComponent<CircularButton>(0);
            builder.AddComponentParameter(1, "Id", BuildId(string.Empty));
            builder.AddComponentParameter(2, "Type", CircularButtonType.OverlayRecord);
            builder.AddComponentParameter(3, "Icon", c_localCallRecordingIcon);
            builder.AddComponentParameter(4, "IsActive", IsActive);
            builder.AddComponentParameter(5, "IsDisabled", ButtonDisabled);
            builder.AddComponentParameter(6, "IsActivityAware", true);
            // The tooltip names the action a click would take: stop when active, record otherwise.
            builder.AddComponentParameter(7, "Tooltip", IsActive ? Strings.StopVideoClip : Strings.RecordVideoClip);
            // Passing this as receiver makes Blazor re-render this component after the handler
            // completes, so IsActive and the disabled state are read again.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLocalRecordingAsync));
            builder.CloseComponent();
        }
        #endregion
        #region Component Lifecycle Methods
        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            InitializeTracking("localCallRecording", "localCallRecordingButton");
            SetBindingContext(_localCallRecordingViewModel);
        }

        /// <inheritdoc/>
        public new void Dispose()
        {
            base.Dispose();
        }
        #endregion
        #region Event Handlers
        private async Task ToggleLocalRecordingAsync()
        {
            // Reads the view model's flag at click time, so the chosen command matches the current
            // state rather than the last render.
            if (_localCallRecordingViewModel.IsLocalRecordingActive)
            {
                await StopLocalRecordingAsync();
            }
            else
            {
                await StartLocalRecordingAsync();
            }
        }

        private async Task StartLocalRecordingAsync()
        {
            await _localCallRecordingViewModel.StartLocalRecordingCommand.ExecuteAsync(null);
        }

        private async Task StopLocalRecordingAsync()
        {
            await _localCallRecordingViewModel.StopLocalRecordingCommand.ExecuteAsync(null);
        }

        private bool CanStartLocalRecording()
        {
            return _localCallRecordingViewModel.StartLocalRecordingCommand.CanExecute(null);
        }

        private bool CanStopLocalRecording()
        {
            return _localCallRecordingViewModel.StopLocalRecordingCommand.CanExecute(null);
        }

        #endregion
    }
}
