/*
 * Embeds a Power BI report or dashboard, chosen from a list the view model loads in the
 * background, into a div on this page through a JavaScript module. On initialization the page
 * imports that module, registers a callback for changes to the view model's Embeddables and starts
 * the background fetch. Each change resets the selection to the first item, reveals the container
 * and embeds that item; choosing another item in the header's select embeds that one instead. A
 * loader is shown until two changes have arrived, and Dispose removes the callback.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Models.Analytics;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Analytics;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
    [Authorize]
    [Authorize(Roles = "TENANTADMINISTRATOR")]
    [Layout(typeof(DefaultLayout))]
    [Route("/analytics")]
    public class Analytics : NowComponent, IDisposable
    {
        /// <summary>
        /// Set by the import in OnInitializedAsync and null until it completes; while it is null,
        /// OnSelectedReportChangedAsync does nothing.
        /// </summary>
        private IJSObjectReference? _javaScript;
        /// <summary>
        /// Both writers clear it before adding one item, so it holds at most one entry; it is
        /// passed to the select as SelectedValues.
        /// </summary>
        private PowerBIEmbeddableDMList _selectedReport = new PowerBIEmbeddableDMList();
        /// <summary>
        /// Starts hidden with d-none; HandleEmbeddablesChanged drops that class once at least one
        /// embeddable exists.
        /// </summary>
        private string _containerClass = "flex-grow-1 d-none";
        private const string _imagePath = "_content/Selrodex.UnifiedClient.SharedUI/images/AnalyticsPlaceholder.svg";
        /// <summary>
        /// Counts calls to HandleEmbeddablesChanged, including empty results; rendering treats
        /// fewer than two as still loading.
        /// </summary>
        private int _numResponses;

        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private IAnalyticsViewModel viewModel { get; set; } = null!;

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", Strings.Analytics);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<AuthorizeView>(3);
                headerBuilder.AddComponentParameter(4, "Policy", "PowerBI");
                headerBuilder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildReportSelector));
                headerBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            if (_numResponses < 2 || viewModel.IsBusy)
            {
                builder.OpenComponent<IndeterminateLoader>(18);
                builder.CloseComponent();
            }

            builder.OpenComponent<AuthorizeView>(19);
            builder.AddComponentParameter(20, "Policy", "PowerBI");
            // BuildNoReportsAlert takes four sequence numbers starting at the one it is given, so
            // this alert uses 22 to 25 and the Authorized fragment starts at 26.
            builder.AddAttribute(21, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => contentBuilder => BuildNoReportsAlert(contentBuilder, 22)));
            builder.AddAttribute(26, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildReportContainer));
            builder.CloseComponent();
        }

        private void BuildReportSelector(RenderTreeBuilder builder)
        {
            // With no embeddables, the header renders no selector.
            if (viewModel.Embeddables.Count > 0)
            {
                builder.OpenComponent<MudSelect<PowerBIEmbeddableDM>>(6);
                builder.AddComponentParameter(7, "id", BuildId("selectedReport"));
                builder.AddComponentParameter(8, "Label", Strings.Report);
                builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<PowerBIEmbeddableDM>(this, OnSelectedReportChangedAsync));
                builder.AddComponentParameter(10, "SelectedValues", (IEnumerable<PowerBIEmbeddableDM>)_selectedReport);
                builder.AddComponentParameter(11, "Variant", Variant.Filled);
                builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildReportItems);
                builder.CloseComponent();
            }
        }

        private void BuildReportItems(RenderTreeBuilder builder)
        {
            foreach (var embeddable in viewModel.Embeddables)
            {
                builder.OpenComponent<MudSelectItem<PowerBIEmbeddableDM>>(13);
                builder.AddComponentParameter(14, "id", BuildId("report-" + embeddable.Name));
                builder.AddComponentParameter(15, "Value", embeddable);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(17, embeddable.Name)));
                builder.CloseComponent();
            }
        }

        private void BuildReportContainer(RenderTreeBuilder builder)
        {
            // The alert appears only once loading has finished and the list is empty; the
            // container div below is still rendered either way.
            if (_numResponses >= 2 && !viewModel.IsBusy && viewModel.Embeddables.Count == 0)
            {
                // This alert takes 27 to 30, so the div starts at 31.
                BuildNoReportsAlert(builder, 27);
            }

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "id", BuildId("reportContainer"));
            builder.AddAttribute(33, "class", _containerClass);
            builder.AddAttribute(34, "style", "height:calc(100vh - 270px)");
            builder.CloseElement();
        }

        /// <summary>
        /// Used by both authorization branches; a caller must leave the sequence numbers sequence
        /// through sequence + 3 free for it.
        /// </summary>
        private static void BuildNoReportsAlert(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<MudAlert>(sequence);
            builder.AddComponentParameter(sequence + 1, "Severity", Severity.Info);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(alertBuilder => alertBuilder.AddContent(sequence + 3, Strings.NoReports)));
            builder.CloseComponent();
        }

        #endregion Rendering

        #region Lifecycle

        protected override async Task OnInitializedAsync()
        {
            InitializeTracking("pages", "analytics");
            SetBindingContext(viewModel);

            // The module is imported before the callback is registered and the fetch starts, so
            // the first embed triggered by HandleEmbeddablesChanged finds _javaScript set.
            _javaScript = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Selrodex.UnifiedClient.SharedUI/Pages/Analytics.razor.js");

            viewModel.RegisterPropertyChangedCallback(nameof(viewModel.Embeddables), HandleEmbeddablesChanged);
            // Not awaited; results reach the page only through HandleEmbeddablesChanged.
            viewModel.GetEmbeddablesInBackground();
        }

        /// <summary>
        /// The class lists IDisposable again, so a call through the interface reaches this method
        /// even though it hides the base one with new; it then calls base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            viewModel.RemovePropertyChangedCallback(nameof(viewModel.Embeddables), HandleEmbeddablesChanged);

            base.Dispose();
        }

        #endregion Lifecycle

        #region UI Events
      
        private void HandleEmbeddablesChanged()
        {
            // Each change replaces the selection, so an earlier choice is dropped when the list
            // reloads.
            _selectedReport.Clear();

            if (viewModel.Embeddables.Count > 0)
            {
                //Select the 1st initially
                _selectedReport.Add(viewModel.Embeddables[0]);

                _containerClass = "flex-grow-1";

                var first = viewModel.Embeddables[0];
                // Runs on the component's dispatcher. It renders first so the div no longer has
                // d-none, then embeds the item captured in first.
                _ = InvokeAsync(async () =>
                {
                    StateHasChanged();
                    await OnSelectedReportChangedAsync(first);
                });
            }

            // An empty result counts too; for example, two empty responses end the loader and show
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
                var type = embeddable.Type == PowerBIEmbeddableType.Report
                    ? "report"
                    : "dashboard";

                // The container id is built by the same BuildId call used when rendering the div,
                // so the script targets that element.
                await _javaScript.InvokeVoidAsync(
                    "EmbedPowerBI",
                    type,
                    embeddable.EmbedToken,
                    embeddable.Url,
                    embeddable.Id,
                    BuildId("reportContainer"));
            }
        }
    }
    #endregion UI Events
}
