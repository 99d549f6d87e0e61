/*
 * Renders small MudBlazor icon buttons that let the user call a contact or add them to a call,
 * driven by an injected contacts-actions view model. When the view model reports an active call,
 * only an add-participant button is drawn; otherwise one video and one voice start-call button are
 * drawn. Each button's click runs a view-model command, and its disabled state comes from that
 * command's CanExecute with the same kind of parameters. The view model is set as the binding
 * context during initialization, before the first render reads it.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class ContactCallButtons : NowComponent, IDisposable
{
    private const string AddCallIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 15.5c-1.25 0-2.45-.2-3.57-.57-.35-.11-.74-.03-1.02.24l-2.2 2.2c-2.83-1.44-5.15-3.75-6.59-6.59l2.2-2.21c.28-.26.36-.65.25-1C8.7 6.45 8.5 5.25 8.5 4c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1 0 9.39 7.61 17 17 17 .55 0 1-.45 1-1v-3.5c0-.55-.45-1-1-1zM21 6h-3V3h-2v3h-3v2h3v3h2V8h3z\"/>";
    private const string VideoCallIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";
    private const string VoiceCallIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6.62 10.79c1.44 2.83 3.76 5.14 6.59 6.59l2.2-2.2c.27-.27.67-.36 1.02-.24 1.12.37 2.33.57 3.57.57.55 0 1 .45 1 1V20c0 .55-.45 1-1 1-9.39 0-17-7.61-17-17 0-.55.45-1 1-1h3.5c.55 0 1 .45 1 1 0 1.25.2 2.45.57 3.57.11.35.03.74-.25 1.02l-2.2 2.2z\"/>";

    [Inject]
    private IContactsActionViewModel contactsActionsViewModel { get; set; }

    /// <summary>
    /// EditorRequired only produces a design-time warning, so the default instance keeps Contact
    /// non-null when a parent omits it.
    /// </summary>
    [EditorRequired]
    [Parameter]
    public ContactDM Contact { get; set; } = new ContactDM();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The early return means the two start-call buttons are never rendered during an active
        // call; sequence numbers 0–6 and 7–21 stay separate so Blazor's diffing can tell the
        // branches apart.
        if (contactsActionsViewModel.IsCallActive)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "id", BuildId("addParticipantBtn"));
            builder.AddAttribute(2, "Size", Size.Small);
            builder.AddAttribute(3, "Class", "px-0");
            builder.AddAttribute(4, "Icon", AddCallIcon);
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddParticipant()));
            // Disabled is evaluated only when the tree is built, so a change in CanExecute shows
            // up only after a re-render.
            builder.AddAttribute(6, "Disabled", !CanAddParticipant());
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudIconButton>(7);
        builder.AddAttribute(8, "id", BuildId("startCallBtnWithVideo"));
        builder.AddAttribute(9, "Size", Size.Small);
        builder.AddAttribute(10, "Class", "px-0");
        builder.AddAttribute(11, "Icon", VideoCallIcon);
        builder.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCall(true)));
        builder.AddAttribute(13, "Disabled", !CanStartCall(true));
        builder.CloseComponent();
        // Literal whitespace between the two buttons.
        builder.AddMarkupContent(14, "\r\n    ");
        builder.OpenComponent<MudIconButton>(15);
        builder.AddAttribute(16, "id", BuildId("startCallBtnNoVideo"));
        builder.AddAttribute(17, "Size", Size.Small);
        builder.AddAttribute(18, "Class", "px-0");
        builder.AddAttribute(19, "Icon", VoiceCallIcon);
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCall(false)));
        builder.AddAttribute(21, "Disabled", !CanStartCall(false));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor injects properties before OnInitialized, so the view model is available here and
    /// before BuildRenderTree first runs.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("shared", "contactCallButtons");
        SetBindingContext(contactsActionsViewModel);
    }

    /// <summary>
    /// Execute and CanExecute build equal parameters from Contact.AcsId and the video flag, so the
    /// enabled check matches what a click runs.
    /// </summary>
    private void StartCall(bool withVideo) =>
        contactsActionsViewModel.StartCallCommand.Execute(new StartCallParameters(Contact.AcsId, withVideo));
    private bool CanStartCall(bool withVideo) =>
        contactsActionsViewModel.StartCallCommand.CanExecute(new StartCallParameters(Contact.AcsId, withVideo));
    private void AddParticipant() =>
        contactsActionsViewModel.AddParticipantCommand.Execute(new AddContactParticipantParameters(Contact));
    private bool CanAddParticipant() =>
        contactsActionsViewModel.AddParticipantCommand.CanExecute(new AddContactParticipantParameters(Contact));

    #region IDisposable
    /// <summary>
    /// Hides the inherited Dispose and only forwards to it.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }
    #endregion

}
