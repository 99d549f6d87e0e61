/*
 * Shows a floating panel with upload status: a count line, a preview of the current image and a
 * linear progress bar. All of these values are read from the injected upload-progress view model
 * on each render. The panel is visible only while TotalUploads is above zero. OnInitialized passes
 * the view model to the base component's SetBindingContext.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class UploadProgress : NowComponent, IDisposable
    {
        [Inject] private IUploadProgressViewModel uploadProgressViewModel { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DraggableOverlayPaper>(0);
            // Zero uploads hides the panel. With TotalUploads at 3, for example, the panel shows
            // and the count line formats CurrentQueuePosition and 3.
            builder.AddComponentParameter(1, "IsVisible", uploadProgressViewModel.TotalUploads > 0);
            builder.AddComponentParameter(2, "Size", Size.Medium);
            // Anchors the panel bottom-right, 12px from the right edge and 12px above the height
            // held in the MudBlazor app-bar CSS variable.
            builder.AddComponentParameter(3, "Style", "background-color: black; padding: 8px; right: 12px; bottom: calc(var(--mud-appbar-height) + 12px)");
            builder.AddComponentParameter(4, "Content", new RenderFragment(content =>
            {
                content.OpenComponent<MudText>(5);
                content.AddComponentParameter(6, "Class", "fw-bolder mb-3");
                content.AddComponentParameter(7, "Typo", Typo.body2);
                content.AddComponentParameter(8, "Style", "color: white");
                // Arguments go in the order queue position, then total; the resource string
                // decides how they appear.
                content.AddComponentParameter(9, "ChildContent", new RenderFragment(text => text.AddContent(10,
                    string.Format(Strings.UploadStatusUploadingWithCountPartial, uploadProgressViewModel.CurrentQueuePosition, uploadProgressViewModel.TotalUploads))));
                content.CloseComponent();
                content.AddMarkupContent(11, "\r\n        ");

                content.OpenComponent<MudPaper>(12);
                content.AddComponentParameter(13, "Style", "height: 100%; width: 100%;");
                content.AddComponentParameter(14, "Class", "mb-3");
                content.AddComponentParameter(15, "ChildContent", new RenderFragment(paper =>
                {
                    paper.OpenElement(16, "img");
                    paper.AddAttribute(17, "src", uploadProgressViewModel.CurrentImageUrl);
                    paper.AddAttribute(18, "style", "width: inherit; height: inherit; object-fit: cover");
                    paper.CloseElement();
                }));
                content.CloseComponent();
                content.AddMarkupContent(19, "\r\n        ");

                // The bar treats the value as a percentage because Min is 0 and Max is 100, so a
                // value of 42 fills 42 percent of the bar.
                double progress = uploadProgressViewModel.CurrentImageProgress;
                content.OpenComponent<MudProgressLinear>(20);
                content.AddComponentParameter(21, "Color", Color.Info);
                content.AddComponentParameter(22, "Min", 0d);
                content.AddComponentParameter(23, "Max", 100d);
                content.AddComponentParameter(24, "Rounded", true);
                content.AddComponentParameter(25, "Value", progress);
                content.AddComponentParameter(26, "Size", Size.Medium);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", new[]
            {
                "uploadProgress"
            });

            SetBindingContext(uploadProgressViewModel);
        }

        /// <summary>
        /// Forwards to the base disposal; because IDisposable is listed again, interface calls
        /// reach this method.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
