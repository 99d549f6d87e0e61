/*
 * Code-behind that shows one computer-vision property of an image. On init it registers tracking
 * under "computerVision"/"property" and binds to the computer-vision view model. The Property
 * parameter supplies the data, and its Type picks the icon. The tag and search handlers go through
 * two view models: tag changes run as async commands on the computer-vision view model, and a
 * search term is passed through the search view model before the app navigates to the search page.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.ComputerVision;

public partial class ComputerVisionProperty : NowComponent, IDisposable
{
    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private ISearchViewModel searchViewModel { get; set; }

    [Inject] 
    private IComputerVisionViewModel computerVisionviewModel { get; set; }

    /// <summary>
    /// Defaults to a new instance, so Property is never null before the parent supplies a value.
    /// </summary>
    [Parameter]
    public Selrodex.UnifiedClient.ViewModels.Models.ComputerVision.CVPropertyDM Property { get; set; } = new();


    protected override void OnInitialized()
    {
        InitializeTracking("computerVision", new[] { "property" });
        SetBindingContext(computerVisionviewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// The term is written to the search view model before navigation starts, so it is already set
    /// when the search route begins to load.
    /// </summary>
    private void Search(string searchTerm)
    {
        searchViewModel.SearchTerm = searchTerm;
        navigationManager.NavigateTo("/ida/search/");
    }

    /// <summary>
    /// Returns inner SVG markup for the property's Type. Any type not listed falls through to the
    /// default arm, whose markup is the same as the OBJECT arm's.
    /// </summary>
    private string GetPropertyIcon() => Property.Type switch
    {
        Selrodex.UnifiedClient.ViewModels.Models.ComputerVision.CVPropertyTypeDM.BARCODE => """<rect fill="none" height="24" width="24"/><path d="M9.5,6.5v3h-3v-3H9.5 M11,5H5v6h6V5L11,5z M9.5,14.5v3h-3v-3H9.5 M11,13H5v6h6V13L11,13z M17.5,6.5v3h-3v-3H17.5 M19,5h-6v6 h6V5L19,5z M13,13h1.5v1.5H13V13z M14.5,14.5H16V16h-1.5V14.5z M16,13h1.5v1.5H16V13z M13,16h1.5v1.5H13V16z M14.5,17.5H16V19h-1.5 V17.5z M16,16h1.5v1.5H16V16z M17.5,14.5H19V16h-1.5V14.5z M17.5,17.5H19V19h-1.5V17.5z M22,7h-2V4h-3V2h5V7z M22,22v-5h-2v3h-3v2 H22z M2,22h5v-2H4v-3H2V22z M2,2v5h2V4h3V2H2z"/>""",
        Selrodex.UnifiedClient.ViewModels.Models.ComputerVision.CVPropertyTypeDM.TAG => """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M18 13v7H4V6h5.02c.05-.71.22-1.38.48-2H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2v-5l-2-2zm-1.5 5h-11l2.75-3.53 1.96 2.36 2.75-3.54L16.5 18zm2.8-9.11c.44-.7.7-1.51.7-2.39C20 4.01 17.99 2 15.5 2S11 4.01 11 6.5s2.01 4.5 4.49 4.5c.88 0 1.7-.26 2.39-.7L21 13.42 22.42 12 19.3 8.89zM15.5 9C14.12 9 13 7.88 13 6.5S14.12 4 15.5 4 18 5.12 18 6.5 16.88 9 15.5 9z"/>""",
        Selrodex.UnifiedClient.ViewModels.Models.ComputerVision.CVPropertyTypeDM.OBJECT => """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M19 5v14H5V5h14m0-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-4.86 8.86l-3 3.87L9 13.14 6 17h12l-3.86-5.14z"/>""",
        Selrodex.UnifiedClient.ViewModels.Models.ComputerVision.CVPropertyTypeDM.OCR => """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M5 17v2h14v-2H5zm4.5-4.2h5l.9 2.2h2.1L12.75 4h-1.5L6.5 15h2.1l.9-2.2zM12 5.98L13.87 11h-3.74L12 5.98z"/>""",
        _ => """<path d="M0 0h24v24H0V0z" fill="none"/><path d="M19 5v14H5V5h14m0-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-4.86 8.86l-3 3.87L9 13.14 6 17h12l-3.86-5.14z"/>"""
    };

    /// <summary>
    /// A true toggle runs the add command and a false toggle runs the remove command, and the
    /// chosen command is awaited so callers finish only after it completes.
    /// </summary>
    private async Task ToggleCollectionTag(string tag, bool toggled)
    {
        if (toggled)
        {
            await computerVisionviewModel.AddTagToImageCommand.ExecuteAsync(tag);
        }
        else
        {
            await computerVisionviewModel.RemoveTagFromImageCommand.ExecuteAsync(tag);
        }
    }

    /// <summary>
    /// A null ImageKnowledgeItem counts as not tagged. When the item exists, its Tags collection is
    /// searched for an exact match of the tag.
    /// </summary>
    private bool IsTagged(string tag)
        => computerVisionviewModel.ImageKnowledgeItem?.Tags.Contains(tag) ?? false;
}
