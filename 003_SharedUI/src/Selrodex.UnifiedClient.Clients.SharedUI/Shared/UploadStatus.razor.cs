/*
 * Renders a 48px upload indicator by building the Blazor render tree in code, driven by an
 * injected upload progress view model. The icon appears only while TotalUploads is positive, and
 * clicking it toggles a popover. The popover stacks a local panel, with queue position, a preview
 * image and a progress bar, and a remote panel naming the uploading user; each appears only when
 * its own count is positive. A property callback registered at initialization closes the popover
 * once uploads drop to zero, and Dispose removes that callback.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class UploadStatus : NowComponent, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to elements built here so the component's scoped CSS rules match
    /// them.
    /// </summary>
    private const string CssScope = "b-5yb6kas86r";
    private const string PanelStyle = "background-color: black; padding: 8px;";
    private const string UploadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M5,10h4v6h6v-6h4l-7-7L5,10z\"/></g>";

    /// <summary>
    /// Popover open state; TogglePopover flips it, and OnTotalUploadsChanged forces it false when
    /// uploads reach zero.
    /// </summary>
    private bool _isOpen;

    [Inject] private IUploadProgressViewModel uploadProgressViewModel { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor can diff renders. Each RenderFragment
    /// lambda gets its own builder and starts again at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 0);
        builder.AddComponentParameter(2, "Outlined", false);
        builder.AddComponentParameter(3, "Width", "48px");
        builder.AddComponentParameter(4, "Height", "48px");
        builder.AddComponentParameter(5, "Class", "d-flex align-items-center justify-content-center bg-transparent");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildUploadIndicator);
        builder.CloseComponent();
    }

    private void BuildUploadIndicator(RenderTreeBuilder builder)
    {
        // Zero or negative totals render an empty paper: no icon and no popover.
        if (uploadProgressViewModel.TotalUploads <= 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        // Attribute with no value: it only carries the CSS scope marker.
        builder.AddAttribute(1, CssScope);
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Size", Size.Medium);
        builder.AddComponentParameter(4, "Icon", UploadIcon);
        // The click handler is bound with this component as receiver and runs TogglePopover.
        builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopover));
        builder.AddComponentParameter(6, "Style", "cursor: pointer;");
        builder.AddComponentParameter(7, "Class", "animated-upload-icon");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudPopover>(8);
        // Open is read when the tree is built, so a change to _isOpen shows only on the next
        // render.
        builder.AddComponentParameter(9, "Open", _isOpen);
        // FlipNever keeps the popover below and right-aligned to its anchor, matching the arrow
        // drawn in BuildPopoverContent.
        builder.AddComponentParameter(10, "OverflowBehavior", OverflowBehavior.FlipNever);
        builder.AddComponentParameter(11, "AnchorOrigin", Origin.BottomRight);
        builder.AddComponentParameter(12, "TransformOrigin", Origin.TopRight);
        builder.AddComponentParameter(13, "Paper", false);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)BuildPopoverContent);
        builder.CloseComponent();
    }

    private void BuildPopoverContent(RenderTreeBuilder builder)
    {
        // Raw markup for the arrow above the panel, carrying the scope attribute so scoped styles
        // apply.
        builder.AddMarkupContent(0, $"<div class=\"arrow-up\" {CssScope}></div>");
        builder.OpenComponent<MudPaper>(1);
        builder.AddComponentParameter(2, "Width", "240px");
        builder.AddComponentParameter(3, "Outlined", false);
        builder.AddComponentParameter(4, "Elevation", 0);
        builder.AddComponentParameter(5, "Style", PanelStyle);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildUploadList);
        builder.CloseComponent();
    }

    private void BuildUploadList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)BuildUploadEntries);
        builder.CloseComponent();
    }

    private void BuildUploadEntries(RenderTreeBuilder builder)
    {
        // Local and remote panels are independent: either, both or neither may show, depending on
        // their own counts.
        if (uploadProgressViewModel.TotalLocalUploads > 0)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Width", "100%");
            builder.AddComponentParameter(2, "Elevation", 0);
            builder.AddComponentParameter(3, "Outlined", false);
            builder.AddComponentParameter(4, "Style", PanelStyle);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildLocalUpload);
            builder.CloseComponent();
        }

        if (uploadProgressViewModel.TotalRemoteUploads > 0)
        {
            // Sequence numbers go on from 6 rather than back to 0, so the two conditional blocks
            // never share numbers within this builder.
            builder.OpenComponent<MudPaper>(6);
            builder.AddComponentParameter(7, "Width", "100%");
            builder.AddComponentParameter(8, "Elevation", 0);
            builder.AddComponentParameter(9, "Outlined", false);
            builder.AddComponentParameter(10, "Style", PanelStyle);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)BuildRemoteUpload);
            builder.CloseComponent();
        }
    }

    private void BuildLocalUpload(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Class", "fw-bolder mb-3");
        builder.AddComponentParameter(2, "Typo", Typo.body2);
        builder.AddComponentParameter(3, "Style", "color: white");
        // The first format argument is the current queue position and the second the local upload
        // total. Position 2 with 5 local uploads fills them with 2 and 5.
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, string.Format(Strings.UploadStatusUploadingWithCountPartial,
                uploadProgressViewModel.CurrentQueuePosition, uploadProgressViewModel.TotalLocalUploads))));
        builder.CloseComponent();

        // The preview appears only when the view model has a non-blank current image URL.
        if (!string.IsNullOrWhiteSpace(uploadProgressViewModel.CurrentImageUrl))
        {
            // The numbering goes on from the text block (5 to 8, then 9) so that an absent preview
            // leaves the progress bar's numbers unchanged.
            builder.OpenComponent<MudPaper>(5);
            builder.AddComponentParameter(6, "Style", "height: 100%; width: 100%;");
            builder.AddComponentParameter(7, "Class", "mb-3");
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(image =>
            {
                image.OpenElement(0, "img");
                image.AddAttribute(1, "src", uploadProgressViewModel.CurrentImageUrl);
                image.AddAttribute(2, "style", "width: inherit; height: inherit; object-fit: cover");
                image.AddAttribute(3, CssScope);
                image.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudProgressLinear>(9);
        builder.AddComponentParameter(10, "Color", Color.Info);
        builder.AddComponentParameter(11, "Min", 0d);
        builder.AddComponentParameter(12, "Max", 100d);
        builder.AddComponentParameter(13, "Rounded", true);
        // The progress value is cast to double to match Min and Max, so it is read as a
        // percentage: 45 fills the bar to 45 of 100.
        builder.AddComponentParameter(14, "Value", (double)uploadProgressViewModel.CurrentImageProgress);
        builder.AddComponentParameter(15, "Size", Size.Medium);
        builder.CloseComponent();
    }

    private void BuildRemoteUpload(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Class", "fw-bold");
        builder.AddComponentParameter(2, "Typo", Typo.body2);
        builder.AddComponentParameter(3, "Style", "color: white");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, string.Format(Strings.RemoteUserUploadingImagePartial, uploadProgressViewModel.RemoteUploadUserName))));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The binding context is set before the TotalUploads callback is registered, and Dispose
        // removes that callback.
        InitializeTracking("shared", ["uploadStatus"]);
        SetBindingContext(uploadProgressViewModel);
        uploadProgressViewModel.RegisterPropertyChangedCallback(nameof(uploadProgressViewModel.TotalUploads), OnTotalUploadsChanged);
    }

    /// <summary>
    /// The class declares IDisposable itself, so calls through the interface reach this method,
    /// which removes the callback and then runs the base Dispose.
    /// </summary>
    public new void Dispose()
    {
        uploadProgressViewModel.RemovePropertyChangedCallback(nameof(uploadProgressViewModel.TotalUploads), OnTotalUploadsChanged);
        base.Dispose();
    }

    /// <summary>
    /// Flips the open flag. The popover's Open parameter takes the new value on the next render.
    /// </summary>
    private void TogglePopover() => _isOpen = !_isOpen;

    private void OnTotalUploadsChanged()
    {
        // Only the drop to zero is handled: the popover is closed and a render is requested, so it
        // starts closed when the next upload appears.
        if (uploadProgressViewModel.TotalUploads == 0)
        {
            _isOpen = false;
            InvokeStateHasChanged();
        }
    }
}
