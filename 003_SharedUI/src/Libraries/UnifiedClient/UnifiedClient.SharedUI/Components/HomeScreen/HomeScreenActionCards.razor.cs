using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class HomeScreenActionCards : NowComponent, IDisposable
{
    [Inject]
    private IDrawerManager drawerManager { get; set; }

    [Inject]
    private IHomeScreenActionCardsViewModel viewModel { get; set; }

    // This would be more intuitively named "actionButtonSpacing", but that would be misleading as
    // this parameter defines the distance between the edges of action card components, not the
    // actual buttons themselves. For reasons unexplained, the actual buttons do not fill the card in
    // their entirety, which causes mobile devices to display three action cards in close proximity
    // to another. Although this parameter possesses a misleading name, it remains
    // nonetheless accurate in that any decrease in this value immediately reduces that distance.
    // There might be a component bug related to this apparent padding specifically on mobile.
    private int _actionCardSpacing => LayoutViewModel.IsMobile ? 2 : LayoutViewModel.CurrentBreakpoint > MudBlazor.Breakpoint.Md ? 4 : 3;

    private int _cardWidth = ActionCard.MaxWidth;

    private ElementReference? _container;

    protected override void OnInitialized()
    {
        InitializeTracking("home", ["actionCards"]);

        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && _container is not null)
        {
            await StartProcessingSizeChangesAsync(_container.Value, OnResized);
        }
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    private void OnResized()
    {
        var numCardsToRenderWhitespaceFor = 0;
        numCardsToRenderWhitespaceFor = viewModel.ShowNewMeetingActionCard is true ? ++numCardsToRenderWhitespaceFor : numCardsToRenderWhitespaceFor;
        numCardsToRenderWhitespaceFor = viewModel.ShowCaptureImagesAndVideoActionCard is true ? ++numCardsToRenderWhitespaceFor : numCardsToRenderWhitespaceFor;
        numCardsToRenderWhitespaceFor = viewModel.ShowStartChatActionCard is true ? ++numCardsToRenderWhitespaceFor : numCardsToRenderWhitespaceFor;

        _cardWidth = numCardsToRenderWhitespaceFor != 0 ? (int)(ResizeElementRect.Width / numCardsToRenderWhitespaceFor) : 0;
    }

    private async Task ShowActionDrawerAsync(KnowledgeItemTypeDM knowledgeItemType)
    {
        await drawerManager.CloseOpenDrawersAsync();
        await drawerManager.OpenKnowledgeActionDrawerAsync(knowledgeItemType);
    }

    private async Task ShowMeetingDrawerAsync()
    {
        await drawerManager.CloseOpenDrawersAsync();
        drawerManager.OpenMeetingScheduleDrawer();
    }
}
