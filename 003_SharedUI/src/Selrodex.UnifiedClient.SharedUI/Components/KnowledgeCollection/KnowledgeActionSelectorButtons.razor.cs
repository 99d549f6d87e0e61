/*
 * Renders the actions a user can start for a knowledge collection, either as a wrapping row of
 * labelled outlined buttons or as a strip of icon buttons with an optional close header. A meeting
 * click opens the meeting schedule drawer for KnowledgeCollectionId. A capture click raises
 * OnSelected with the image type so the parent handles it. An upload click, offered only in the
 * button layout, opens a dialog that receives the same collection id. The markup is built by hand
 * in BuildRenderTree, and two helpers wrap each button in its own region so their inner sequence
 * numbers can restart at zero.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;

public class KnowledgeActionSelectorButtons : NowComponent
{
    /// <summary>
    /// With grow and shrink set and a 155px basis, the buttons share the row's width and move to a
    /// new line once each would be narrower than about 155px, since the parent stack uses
    /// flex-wrap.
    /// </summary>
    private const string ActionButtonStyle = "flex: 1 1 155px;";

    [Inject] private IDrawerManager drawerManager { get; set; } = null!;
    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private NavigationManager navMan { get; set; } = null!;
    [Inject] private ICreateOrUpdateMeetingViewModel createMeetingViewModel { get; set; } = null!;

    [Parameter] public bool Compact { get; set; }
    [Parameter] public bool HideLabel { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<KnowledgeItemTypeDM> OnSelected { get; set; }

    [Parameter] public bool ForNewCollection { get; set; }
    [Parameter] public string KnowledgeCollectionId { get; set; } = string.Empty;

    [Parameter] public bool RenderAsButtons { get; set; } = false;
    [Parameter] public bool CanUpload { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both callbacks are built once per render and shared by the two layouts.
        EventCallback<MouseEventArgs> meetingClicked = EventCallback.Factory.Create<MouseEventArgs>(this, HandleMeetingButtonClicked);
        EventCallback<MouseEventArgs> captureClicked = EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelected.InvokeAsync(KnowledgeItemTypeDM.Image));

        // The button layout returns early, so the icon layout below is never emitted in the same
        // render, and its sequence numbers 8 to 24 never collide with 0 to 7.
        if (RenderAsButtons)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", true);
            builder.AddAttribute(2, "Class", "flex-wrap");
            builder.AddAttribute(3, "Spacing", 2);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                // Passing null leaves Disabled unset, so the meeting button stays enabled whatever
                // CanUpload is, while capture and upload are disabled when CanUpload is false.
                RenderActionButton(content, 5, Icons.Material.Filled.Videocam, meetingClicked, null, Strings.NewMeeting);
                RenderActionButton(content, 6, Icons.Material.Filled.PhotoCamera, captureClicked, !CanUpload, Strings.NewCapture);
                RenderActionButton(content, 7, Icons.Material.Filled.Upload,
                    EventCallback.Factory.Create<MouseEventArgs>(this, HandleUploadButtonClicked), !CanUpload, Strings.Upload);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            // When Compact is set, the close button and prompt text are dropped and only the
            // meeting and capture icons remain.
            if (!Compact)
            {
                content.OpenComponent<MudStack>(10);
                content.AddAttribute(11, "Row", true);
                content.AddAttribute(12, "AlignItems", (AlignItems?)AlignItems.Center);
                content.AddAttribute(13, "ChildContent", (RenderFragment)(header =>
                {
                    RenderIconButton(header, 14, Icons.Material.Filled.Close,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));

                    header.OpenComponent<MudText>(15);
                    header.AddAttribute(16, "Typo", Typo.body2);
                    header.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, Strings.ChooseANewAction)));
                    header.CloseComponent();
                }));
                content.CloseComponent();
            }

            content.OpenComponent<MudStack>(19);
            content.AddAttribute(20, "Row", true);
            content.AddAttribute(21, "Spacing", 0);
            content.AddAttribute(22, "ChildContent", (RenderFragment)(actions =>
            {
                RenderIconButton(actions, 23, Icons.Material.Filled.Videocam, meetingClicked);
                RenderIconButton(actions, 24, Icons.Material.Filled.PhotoCamera, captureClicked);
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives the button its own sequence scope, so the inner numbers 0 to 9 can repeat
    /// on every call as long as each caller passes a distinct sequence within its fragment.
    /// </summary>
    private static void RenderActionButton(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick, bool? disabled, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "style", ActionButtonStyle);
        builder.AddAttribute(2, "FullWidth", true);
        builder.AddAttribute(3, "Color", Color.Info);
        builder.AddAttribute(4, "DropShadow", false);
        builder.AddAttribute(5, "Variant", Variant.Outlined);
        builder.AddAttribute(6, "StartIcon", icon);
        builder.AddAttribute(7, "OnClick", onClick);
        // Without a value, no Disabled attribute is written and MudButton keeps its own default.
        if (disabled.HasValue)
        {
            builder.AddAttribute(8, "Disabled", disabled.Value);
        }
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderIconButton(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddAttribute(1, "Icon", icon);
        builder.AddAttribute(2, "OnClick", onClick);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private string Label(string text)
    {
        if (HideLabel)
        {
            return string.Empty;
        }
        return text;
    }

    protected override void OnInitialized()
    {
        // Passes the three tracking identifiers to the base component once, before the first
        // render.
        InitializeTracking("collection", "action", "selectorButtons");
    }

    private void HandleMeetingButtonClicked()
    {
        // Only the collection id is supplied; the first two arguments are passed as null.
        drawerManager.OpenMeetingScheduleDrawer(null, null, KnowledgeCollectionId);
    }

    private void HandleUploadButtonClicked()
    {
        // The key comes from nameof, so renaming the dialog's KnowledgeCollectionId property keeps
        // this parameter bound to it.
        DialogParameters parameters = new DialogParameters()
        {
            { nameof(UploadFileDialog.KnowledgeCollectionId), KnowledgeCollectionId }
        };

        // With BackdropClick set to false, a click outside the dialog does not close it; the
        // returned dialog reference is not kept here.
        Dialog.Show<UploadFileDialog>(
            "Upload",
            parameters,
            new DialogOptions { BackdropClick = false });
    }
}
