/*
 * Renders a report picker and an embedding container for IDA analytics inside an AuthorizeView,
 * which shows an info alert instead when the PowerBI policy fails. On initialization it imports a
 * JavaScript module, subscribes to changes of the view model's embeddable list and starts a
 * background fetch. Each change clears the selection, selects the first item when the list is
 * non-empty, and counts a response. Choosing a report asks the module to embed it into the
 * container div, and Dispose removes the subscription.
 */
namespace Selrodex.UnifiedClient.SharedUI.Components.Ida;

using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Analytics;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

/// <summary>
/// A component that facilitates viewing IDA analytics.
/// </summary>
[Authorize(Roles = "USER", Policy = "Ida")]
public class IdaAnalytics : NowComponent, IDisposable
{
    private const string _imagePath = "_content/Selrodex.UnifiedClient.SharedUI/images/AnalyticsPlaceholder.svg";
    
    /// <summary>
    /// The IJSRuntime.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// The view model.
    /// </summary>
    [Inject]
    private IIdaDashboardViewModel viewModel { get; set; } = null!;

    /// <summary>
    /// Stays null until the import in OnInitializedAsync completes; while null, selecting a report
    /// does nothing.
    /// </summary>
    private IJSObjectReference? _javaScript;
    /// <summary>
    /// Holds at most one entry, because every write clears it before adding, and is handed to the
    /// select as its selected values.
    /// </summary>
    private PowerBIEmbeddableDMList _selectedReport = new();
    /// <summary>
    /// The container starts hidden by d-none and becomes visible once a non-empty list arrives;
    /// nothing shown resets it to hidden.
    /// </summary>
    private string _containerClass = "flex-grow-1 d-none";
    /// <summary>
    /// Number of change notifications received; the loader stays up until this reaches two.
    /// </summary>
    private int _numResponses = 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, "Policy", "PowerBI");
        builder.AddAttribute(2, "Authorized",
            (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
        // Sequence numbers continue from the authorized fragment (3 to 23) so that each source
        // position keeps its own constant number for render diffing.
        builder.AddAttribute(24, "NotAuthorized",
            (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
            {
                notAuthorizedBuilder.OpenComponent<MudAlert>(25);
                notAuthorizedBuilder.AddComponentParameter(26, "Severity", Severity.Info);
                notAuthorizedBuilder.AddAttribute(27, "ChildContent",
                    (RenderFragment)(alertBuilder => alertBuilder.AddContent(28, Strings.NoReports)));
                notAuthorizedBuilder.CloseComponent();
            }));
        builder.CloseComponent();
    }

    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        // The picker is omitted entirely when there is nothing to choose.
        if (viewModel.IdaEmbeddables.Count > 0)
        {
            builder.OpenComponent<MudSelect<PowerBIEmbeddableDM>>(3);
            builder.AddComponentParameter(4, "id", BuildId("selectedIdaReport"));
            builder.AddComponentParameter(5, "Label", Strings.Report);
            builder.AddComponentParameter(6, "ValueChanged",
                EventCallback.Factory.Create<PowerBIEmbeddableDM>(this, OnSelectedReportChangedAsync));
            builder.AddComponentParameter(7, "SelectedValues", (IEnumerable<PowerBIEmbeddableDM>)_selectedReport);
            builder.AddComponentParameter(8, "Variant", Variant.Filled);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(selectBuilder =>
            {
                foreach (var embeddable in viewModel.IdaEmbeddables)
                {
                    selectBuilder.OpenComponent<MudSelectItem<PowerBIEmbeddableDM>>(10);
                    selectBuilder.AddComponentParameter(11, "id", BuildId("report-" + embeddable.Name));
                    selectBuilder.AddComponentParameter(12, "Value", embeddable);
                    selectBuilder.AddAttribute(13, "ChildContent",
                        (RenderFragment)(itemBuilder => itemBuilder.AddContent(14, embeddable.Name)));
                    selectBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        // With one response the loader shows; with two, an idle view model and an empty list, the
        // alert below shows instead; with two and three reports neither shows.
        if (_numResponses < 2 || viewModel.IsBusy)
        {
            builder.OpenComponent<IndeterminateLoader>(15);
            builder.CloseComponent();
        }

        if (_numResponses >= 2 && !viewModel.IsBusy && viewModel.IdaEmbeddables.Count == 0)
        {
            builder.OpenComponent<MudAlert>(16);
            builder.AddComponentParameter(17, "Severity", Severity.Info);
            builder.AddAttribute(18, "ChildContent",
                (RenderFragment)(alertBuilder => alertBuilder.AddContent(19, Strings.NoReports)));
            builder.CloseComponent();
        }

        // The id built here must match the one passed to IdaEmbedPowerBI, because the script
        // embeds into this element.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "id", BuildId("idaReportContainer"));
        builder.AddAttribute(22, "class", _containerClass);
        builder.AddAttribute(23, "style", "height:calc(100vh - 270px)");
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("ida", "analytics");
        SetBindingContext(viewModel);

        _javaScript = await JS.InvokeAsync<IJSObjectReference>("import",
            "./_content/Selrodex.UnifiedClient.SharedUI/Components/Ida/IdaAnalytics.razor.js");

        // Register for changes to the IdaEmbeddables and fetch them.
        viewModel.RegisterPropertyChangedCallback(nameof(IIdaDashboardViewModel.IdaEmbeddables),
            HandleIdaEmbeddablesChanged);
        // The callback is registered before the fetch starts, so a quick result still reaches
        // HandleIdaEmbeddablesChanged.
        viewModel.GetIdaEmbeddablesInBackground();
    }

    /// <summary>
    /// Declared with new, so it hides the base Dispose but still calls it after unsubscribing.
    /// </summary>
    public new void Dispose()
    {
        viewModel.RemovePropertyChangedCallback(nameof(IIdaDashboardViewModel.IdaEmbeddables),
            HandleIdaEmbeddablesChanged);

        base.Dispose();
    }

    private void HandleIdaEmbeddablesChanged()
    {
        // The earlier selection is dropped so that a stale report never stays selected after the
        // list is replaced.
        _selectedReport.Clear();
        
        if (viewModel.IdaEmbeddables.Count > 0)
        {
            // Select the default report.
            _selectedReport.Add(viewModel.IdaEmbeddables[0]);
            _containerClass = "flex-grow-1";
        }

        // Counted whether or not the list is empty, so an empty result still moves the view toward
        // the no-reports alert.
        _numResponses++;
    }

    private async Task OnSelectedReportChangedAsync(PowerBIEmbeddableDM embeddable)
    {
        if (_javaScript is not null)
        {
            _selectedReport.Clear();
            _selectedReport.Add(embeddable);
            
            // Any type other than Report is embedded as a dashboard.
            var reportType = embeddable.Type == Services.Models.Analytics.PowerBIEmbeddableType.Report ? "report" : "dashboard";
            await _javaScript.InvokeVoidAsync("IdaEmbedPowerBI", 
                reportType, embeddable.EmbedToken, embeddable.Url, embeddable.Id, BuildId("idaReportContainer"));
        }
    }
}
