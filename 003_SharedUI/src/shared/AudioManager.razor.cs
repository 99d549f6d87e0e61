/*
 * Starts tracking on initialization and, once the component has first rendered, asks the injected
 * audio view model to initialize audio.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class AudioManager : NowComponent
    {
        [Inject] private IAudioManagerViewModel viewModel { get; set; } = default!;

        protected override void OnInitialized()
        {
            InitializeTracking("shared", "audioManager");
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // This runs only on the first render; later renders skip it and go straight to the
                // base call.
                await viewModel.InitializeAudioAsync();
            }

            await base.OnAfterRenderAsync(firstRender);
        }
    }
}
