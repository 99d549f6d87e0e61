/*
 * Renders a modal video player: a MudDialog with a title bar (close, name, info and an optional
 * download menu), a busy overlay, managed metadata and an iframe for the embed URL, plus an item
 * info drawer shown above the dialog. The static Show method opens it through the dialog service
 * and keeps one open reference in a static field, which closing and disposing clear. After the
 * first render the view model is initialized with the collection, video and call-recording flag,
 * and only then is the iframe emitted. Each render then measures page elements through JavaScript
 * and sizes the video container to fill the remaining viewport height.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ManagedMetadata;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.Video;

public class VideoViewerDialog : NowComponent, IDisposable
{
    [Inject] IJSRuntime JS { get; set; } = null!;
    [Inject] IDialogService dialogService { get; set; } = null!;
    [Inject] NavigationManager navMan { get; set; } = null!;

    [Inject] IVideoViewerViewModel viewModel { get; set; } = null!;

    [CascadingParameter] MudDialogInstance MudDialog { get; set; } = null!;

    [Parameter, EditorRequired] public string CollectionId { get; set; } = string.Empty;

    [Parameter, EditorRequired] public string VideoId { get; set; } = string.Empty;

    [Parameter, EditorRequired] public bool IsCallRecording { get; set; }

    /// <summary>
    /// Stays false until InitializeAsync completes in the first OnAfterRenderAsync; until then the
    /// video div is rendered empty, so the iframe never reads an embed URL from an uninitialized
    /// view model.
    /// </summary>
    private bool _isViewModelInitialized = false;
    /// <summary>
    /// Starts as background only; OnAfterRenderAsync replaces it with a measured height and
    /// rerenders only when the computed string differs.
    /// </summary>
    private string _videoDivStyle = VideoBackground;
    private ElementReference? _videoDiv;
    /// <summary>
    /// Static, so shared by every instance in the process: Show uses it to hand back the
    /// already-open dialog instead of opening a second one, and closing or disposing sets it back
    /// to null.
    /// </summary>
    private static IDialogReference? _dialog;

    /// <summary>
    /// When the download command cannot execute, the authorization-gated options menu is left out
    /// of the title bar entirely.
    /// </summary>
    private bool ShowMenu => viewModel.TriggerBrowserDownloadCommand.CanExecute(null);

    /// <summary>
    /// Set only by the info button and cleared only when the drawer reports itself closed.
    /// </summary>
    private bool _kcItemInfoDrawerOpen;

    private static string VideoBackground => "background-color: var(--mud-palette-gray-light);";

    private string _dialogStyle
    {
        get
        {
            // On mobile the dialog fills the whole viewport; elsewhere it takes 95% of the height
            // and its width comes from the options set in ShowDialog.
            return LayoutViewModel.IsMobile ?
            $"height: 100%; max-height: 100%; width: 100%; max-width: 100%; overflow: hidden;"
            : $"height: 95%; overflow: hidden;";
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals per call site, as Blazor's diffing expects; the drawer
    /// is a sibling of the dialog rather than inside it, and DisplayAboveDialog keeps it on top.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId("videoViewer"));
        builder.AddComponentParameter(2, "Style", _dialogStyle);
        builder.AddComponentParameter(3, "TitleClass", "px-2 pb-0");
        builder.AddComponentParameter(4, "TitleContent", (RenderFragment)BuildTitleContent);
        builder.AddComponentParameter(5, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();

        builder.OpenComponent<Drawer>(6);
        builder.AddComponentParameter(7, "Title", Strings.Info);
        builder.AddComponentParameter(8, "CloseButtonIcon", Icons.Material.Filled.Close);
        builder.AddComponentParameter(9, "DrawerOpen", _kcItemInfoDrawerOpen);
        // The callback only acts on close notifications, see HandleKCItemInfoDrawerOpenChanged.
        builder.AddComponentParameter(10, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, HandleKCItemInfoDrawerOpenChanged));
        builder.AddComponentParameter(11, "DisplayAboveDialog", true);
        builder.AddComponentParameter(12, "Child", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<KnowledgeCollectionItemInfoDrawer>(13);
            childBuilder.AddComponentParameter(14, "InitialCollectionId", CollectionId);
            childBuilder.AddComponentParameter(15, "InitialItemId", VideoId);
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTitleContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(20);
        builder.AddComponentParameter(21, "id", BuildId("titleDiv"));
        builder.AddComponentParameter(22, "Row", true);
        builder.AddComponentParameter(23, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudIconButton>(25);
            stackBuilder.AddComponentParameter(26, "id", BuildId("closeButton"));
            stackBuilder.AddComponentParameter(27, "Icon", Icons.Material.Filled.Close);
            stackBuilder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseButtonClicked));
            stackBuilder.CloseComponent();

            stackBuilder.OpenElement(29, "div");
            stackBuilder.AddAttribute(30, "class", "d-flex flex-fill");
            // min-width 0 lets this flex child shrink below its content width, so the ellipsis
            // class can truncate a long recording name instead of pushing the info and menu
            // buttons off the row.
            stackBuilder.AddAttribute(31, "style", "min-width: 0");
            stackBuilder.OpenComponent<MudText>(32);
            stackBuilder.AddComponentParameter(33, "id", BuildId("videoName"));
            stackBuilder.AddComponentParameter(34, "Typo", Typo.body1);
            stackBuilder.AddComponentParameter(35, "Class", "px-2 fw-bold ellipsis");
            stackBuilder.AddComponentParameter(36, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(37, viewModel.VideoRecordingName);
            }));
            stackBuilder.CloseComponent();
            stackBuilder.CloseElement();

            stackBuilder.OpenComponent<MudIconButton>(38);
            stackBuilder.AddComponentParameter(39, "Icon", Icons.Material.Outlined.Info);
            stackBuilder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnInfoButtonClicked));
            stackBuilder.CloseComponent();

            if (ShowMenu)
            {
                // The menu appears only when the download command can execute and the user also
                // satisfies the SharePointFileDownload policy; with only Authorized content
                // supplied, nothing is rendered otherwise.
                stackBuilder.OpenComponent<AuthorizeView>(41);
                stackBuilder.AddComponentParameter(42, "Policy", "SharePointFileDownload");
                stackBuilder.AddComponentParameter(43, "Authorized", (RenderFragment<AuthenticationState>)(context => menuBuilder =>
                {
                    menuBuilder.OpenComponent<MudMenu>(44);
                    menuBuilder.AddComponentParameter(45, "id", BuildId("optionsButton"));
                    menuBuilder.AddComponentParameter(46, "Icon", Icons.Material.Filled.MoreHoriz);
                    menuBuilder.AddComponentParameter(47, "Class", "d-flex");
                    menuBuilder.AddComponentParameter(48, "ChildContent", (RenderFragment)(itemsBuilder =>
                    {
                        itemsBuilder.OpenComponent<VideoViewerMenu>(49);
                        // Reads the same CanExecute as ShowMenu, so inside this branch it was true
                        // at render time.
                        itemsBuilder.AddComponentParameter(50, "DownloadEnabled", viewModel.TriggerBrowserDownloadCommand.CanExecute(null));
                        itemsBuilder.AddComponentParameter(51, "Download", EventCallback.Factory.Create(this, OnDownloadMenuItemClicked));
                        itemsBuilder.CloseComponent();
                    }));
                    menuBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudOverlay>(60);
        // The spinner overlay covers the content whenever the view model reports IsBusy.
        builder.AddComponentParameter(61, "Visible", viewModel.IsBusy);
        builder.AddComponentParameter(62, "LightBackground", true);
        builder.AddComponentParameter(63, "ChildContent", (RenderFragment)(overlayBuilder =>
        {
            overlayBuilder.OpenComponent<MudProgressCircular>(64);
            overlayBuilder.AddComponentParameter(65, "Indeterminate", true);
            overlayBuilder.AddComponentParameter(66, "Color", Color.Primary);
            overlayBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(67);
        builder.AddComponentParameter(68, "Spacing", 1);
        builder.AddComponentParameter(69, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<KnowledgeCollection.ManagedMetadata.ManagedMetadata>(70);
            stackBuilder.AddComponentParameter(71, "CollectionId", CollectionId);
            stackBuilder.AddComponentParameter(72, "ItemId", VideoId);
            // The collection button closes this dialog and then navigates to the collection page.
            stackBuilder.AddComponentParameter(73, "OnCollectionButtonClicked", EventCallback.Factory.Create(this, OnCollectionButtonClicked));
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<MudSpacer>(74);
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "id", BuildId("videoDiv"));
        builder.AddAttribute(77, "style", _videoDivStyle);
        builder.AddElementReferenceCapture(78, value => _videoDiv = value);
        // The iframe is added only after initialization so its src is this video's embed URL;
        // allowfullscreen is a bare attribute so the player can go full screen.
        if (_isViewModelInitialized)
        {
            builder.OpenElement(79, "iframe");
            builder.AddAttribute(80, "src", viewModel.VideoRecordingEmbedUrl);
            builder.AddAttribute(81, "allowfullscreen");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("video", "viewerDialog");
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
        StartProcessingViewportSizeChanges();
    }

    /// <summary>
    /// Clears the shared static reference so a later Show call opens a fresh dialog even when the
    /// close button was never used, then runs the base disposal.
    /// </summary>
    public new void Dispose()
    {
        _dialog = null;
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Initialization runs once, on the first render, and is skipped entirely when VideoId is
        // empty, which leaves the iframe unrendered.
        if (firstRender && !string.IsNullOrEmpty(VideoId))
        {
            await viewModel.InitializeAsync(CollectionId, VideoId, IsCallRecording);
            // Set before StateHasChanged so the resulting rerender emits the iframe.
            _isViewModelInitialized = true;
            StateHasChanged();

            // When the dialog is popped out of the VideoBrowser (which happens on a mobile device) 
            // need to call StateHasChanged on the MudDialog for the toolbar to show, 
            // even though VideoViewerDialog.StateHasChanged is called automatically,
            // because it isn't set up as a Dialog component beforehand (not static or child content).
            MudDialog?.StateHasChanged();
        }

        //Give the player ~all of the screen's vertical space
        try
        {
            // The measurements are repeated after every render because the title, metadata and
            // viewport size can change; any JS interop failure lands in the catch and keeps the
            // previous style.
            int titleBottom = await JS.InvokeAsync<int>("GetBottomOfElementById", BuildId("titleDiv"));
            int divTop = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("videoDiv"));
            int buttonsHeight = await JS.InvokeAsync<int>("GetElementHeight", BuildId("buttonsDiv"));

            // With divTop 150, titleBottom 64 and buttonsHeight 40 the height becomes
            // calc(viewport height - 254px), followed by the grey background.
            string newVideoDivStyle = $"position:relative; height:calc({LayoutViewModel.ViewportHeightStr} - {divTop + titleBottom + buttonsHeight}px);" +
                $"{VideoBackground}";

            // Rerendering only on change ends the cycle: StateHasChanged leads to another
            // OnAfterRenderAsync that measures again, and once the string is stable no further
            // render is requested.
            if (newVideoDivStyle != _videoDivStyle)
            {
                _videoDivStyle = newVideoDivStyle;
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged to the console; the dialog keeps working with its last style.
            Console.WriteLine("VideoViewerDialog.razor OnAfterRenderAsync: " + ex.Message);
        }

    }


    /// <summary>
    /// While a dialog is still open (its Result task not yet completed) the existing reference is
    /// returned and the ids passed here are ignored.
    /// </summary>
    public static IDialogReference Show(IDialogService dialogService, string collectionId, string videoId, bool isCallRecording = false)
    {
        // Only allow one copy of this dialog to exist at a time to stop Syncfusion player errors from happening when opening a call video full screen
        if (_dialog == null || _dialog.Result.Status == TaskStatus.RanToCompletion)
            _dialog = ShowDialog(dialogService,  collectionId, videoId, isCallRecording);

        return _dialog;
    }

    private async Task OnDownloadMenuItemClicked()
    {
        await viewModel.TriggerBrowserDownloadCommand.ExecuteAsync(null);
    }

    private static IDialogReference ShowDialog(IDialogService dialogService, string collectionId, string videoId, bool isCallRecording)
    {
        // Keys must match the component's parameter property names, so they are the property names
        // as strings.
        DialogParameters parameters = [];
        parameters.Add("CollectionId", collectionId);
        parameters.Add("VideoId", videoId);
        parameters.Add("IsCallRecording", isCallRecording);

        // The title is empty because the title bar comes from BuildTitleContent; BackdropClick
        // false stops outside clicks from closing the dialog, leaving the close and collection
        // buttons as the shown ways out.
        return dialogService.Show<VideoViewerDialog>(string.Empty, parameters, new DialogOptions
        {
            FullWidth = true,
            MaxWidth = MaxWidth.ExtraExtraLarge,
            BackdropClick = false            
        });
    }

    private void OnCloseButtonClicked()
    {
        // Closing with Ok(true) completes the reference's Result task, which Show checks.
        if (MudDialog != null)
            MudDialog.Close(DialogResult.Ok(true));

        // Cleared even when no cascading dialog instance is present, so Show can open a new one.
        _dialog = null;
    }

    private void OnCollectionButtonClicked()
    {
        OnCloseButtonClicked();
        // Uses the view model's CollectionId, the value held after initialization, rather than the
        // parameter.
        navMan.NavigateTo($"/collections/{viewModel.CollectionId}");
    }

    private void OnInfoButtonClicked()
    {
        // Setting the flag is enough: the event callback was created with this component as
        // receiver, so it rerenders and passes DrawerOpen true.
        _kcItemInfoDrawerOpen = true;
    }

    private void HandleKCItemInfoDrawerOpenChanged(bool open)
    {
        // Open notifications are ignored, so only the info button can open the drawer.
        if (!open)
            _kcItemInfoDrawerOpen = false;
    }
}
