/*
 * Renders a closed-captions strip under the call gallery, but only on a mobile layout when the
 * call view model reports captions enabled, turned on and shown.
 */
namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
    using Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;
    using Selrodex.UnifiedClient.ViewModels.Call;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using System;

    public class ParticipantsGalleryBottomCaptionArea : NowComponent, IDisposable
    {
        private const string CaptionAreaStyle =
            "<style>\r\n    .bottom-caption-area {\r\n        height: 15%;\r\n        width: 100%;\r\n        display: flex;\r\n        justify-content: center;\r\n    }\r\n</style>";

        [Inject]
        private ICallViewModel viewModel { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block is emitted on every render, even when no caption div follows it.
            builder.AddMarkupContent(0, CaptionAreaStyle);

            // All four flags must hold; on non-mobile layouts nothing but the style is rendered.
            bool showCaptions = LayoutViewModel.IsMobile &&
                                viewModel.IsClosedCaptionsEnabled &&
                                viewModel.IsClosedCaptionsOn &&
                                viewModel.ShowClosedCaptions;
            if (showCaptions)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "bottom-caption-area");
                builder.OpenComponent<ClosedCaptions>(3);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", new[] { "gridLayout", "participantsGalleryBottomCaptionArea" });
            SetBindingContext(viewModel);
            StartProcessingBreakpointChanges(null);
        }

        /// <summary>
        /// Re-declares Dispose so that disposal through the re-listed IDisposable reaches this
        /// method, which only forwards to the base.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
