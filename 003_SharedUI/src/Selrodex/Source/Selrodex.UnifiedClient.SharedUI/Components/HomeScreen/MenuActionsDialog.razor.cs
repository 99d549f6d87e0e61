/*
 * Wraps the action-card panel in a headerless MudBlazor dialog and turns a card choice into
 * opening a drawer. Show opens the dialog through the dialog service, and the panel's close icon
 * closes it. Choosing a card closes the dialog, closes any open drawers and then opens the drawer
 * for that choice.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public class MenuActionsDialog : NowComponent
{
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Inject]
    private ICallViewModel callViewModel { get; set; } = default!;

    [Inject]
    private IDrawerManager drawerManager { get; set; } = default!;

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "action", "selectorDialog");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MenuActionCards>(2);
            content.AddAttribute(3, "OnClose", EventCallback.Factory.Create(this, Close));
            content.AddAttribute(4, "OnSelected", EventCallback.Factory.Create<KnowledgeItemTypeDM>(this, ShowActionDrawer));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Open drawers are closed and awaited first, so the new drawer opens only after they finish
    /// closing. Meeting opens the meeting schedule drawer without awaiting; every other type, such
    /// as Image or Chat, goes to the knowledge action drawer for that type.
    /// </summary>
    private async Task ShowActionDrawer(KnowledgeItemTypeDM knowledgeItemType)
    {
        Close();
        await drawerManager.CloseOpenDrawersAsync();

        if (knowledgeItemType == KnowledgeItemTypeDM.Meeting)
        {
            drawerManager.OpenMeetingScheduleDrawer();
        }
        else
        {
            await drawerManager.OpenKnowledgeActionDrawerAsync(knowledgeItemType);
        }
    }

    private void Close()
    {
        // MudDialog is a cascading parameter and is null when the component is rendered outside a
        // dialog, in which case Close does nothing.
        MudDialog?.Close();
    }

    public static IDialogReference Show(IDialogService dialogService)
    {
        return dialogService.Show<MenuActionsDialog>(string.Empty,
            new DialogOptions() { NoHeader = true });
    }
}
