/*
 * Renders a debug panel for the call-to-container map operations of an injected view model:
 * listing all maps, reading one, and adding, updating and deleting entries. Each text field writes
 * into its own private field through a ValueChanged callback. Each button runs a handler that
 * reads those fields, awaits the matching view-model call and, for the two reads, stores the
 * returned string for display. The next render shows that string. OnInitialized registers tracking
 * and binds the view model before the first render, and every handler depends on that injected
 * instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Fluid;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class FluidRelayApiTest : NowComponent, IDisposable
{
    /// <summary>
    /// Set by dependency injection before OnInitialized runs. Every handler below calls through it
    /// and none of them checks it for null.
    /// </summary>
    [Inject] ICallContainerMapsViewModel callContainerMapsViewModel { get; set; }

    /// <summary>
    /// The two fields below hold the last string returned by the two read operations. They start
    /// empty, so the labels show only their captions until a read completes.
    /// </summary>
    private string _allCallContainerMaps = String.Empty;
    private string _callContainerMap = String.Empty;
    /// <summary>
    /// Each operation has its own input fields, so typing a call ID for "get" leaves the add,
    /// update and delete inputs unchanged. Clicking before typing sends String.Empty to the view
    /// model.
    /// </summary>
    private string _getCallId = String.Empty;
    private string _addCallId = String.Empty;
    private string _addContainerId = String.Empty;
    private string _updateCallId = String.Empty;
    private string _updateContainerId = String.Empty;
    private string _deleteCallId = String.Empty;

    /// <summary>
    /// The root sequence numbers are fixed literals, 0 to 28, one per position in the output.
    /// Blazor's diff matches elements across renders by these numbers, so they must stay constant
    /// and unique among siblings when entries are added or reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h5 class=\"mt-6\">FluidRelayApi Test</h5>\r\n");
        builder.OpenComponent<MudText>(1);
        builder.AddComponentParameter(2, "Class", "mt-4");
        // The fragment reads _allCallContainerMaps when it renders, not when it is built here, so
        // a re-render after the read handler finishes shows the new value.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, "All Call Container Maps: ");
            content.AddContent(1, _allCallContainerMaps);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");
        // The helper opens a region at sequence 5, so the numbers the helper uses inside it never
        // clash with the root numbers around it.
        AddActionButton(builder, 5, "getAllContainerMapsBtn", "Get All Call Container Maps", GetAllCallContainerMapsAsync);
        builder.AddMarkupContent(6, "\r\n");
        builder.OpenComponent<MudText>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, "Call Container Map: ");
            content.AddContent(1, _callContainerMap);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n");
        // The setter lambda is the only path by which typed text reaches _getCallId. The Value
        // passed alongside it feeds the field's current contents back to the input on each render.
        AddTextField(builder, 10, "Call ID", _getCallId, value => _getCallId = value);
        builder.AddMarkupContent(11, "\r\n");
        AddActionButton(builder, 12, "getCallContainerMapBtn", "Get Call Container Map", GetCallContainerMapAsync);
        builder.AddMarkupContent(13, "\r\n");
        AddTextField(builder, 14, "Call ID", _addCallId, value => _addCallId = value);
        builder.AddMarkupContent(15, "\r\n");
        AddTextField(builder, 16, "Container ID", _addContainerId, value => _addContainerId = value);
        builder.AddMarkupContent(17, "\r\n");
        AddActionButton(builder, 18, "addCallContainerMapBtn", "Add Call Container Map", AddCallContainerMapAsync);
        builder.AddMarkupContent(19, "\r\n");
        AddTextField(builder, 20, "Call ID", _updateCallId, value => _updateCallId = value);
        builder.AddMarkupContent(21, "\r\n");
        AddTextField(builder, 22, "Container ID", _updateContainerId, value => _updateContainerId = value);
        builder.AddMarkupContent(23, "\r\n");
        AddActionButton(builder, 24, "updateCallContainerMapBtn", "Update Call Container Map", UpdateCallContainerMapAsync);
        builder.AddMarkupContent(25, "\r\n");
        AddTextField(builder, 26, "Call ID", _deleteCallId, value => _deleteCallId = value);
        builder.AddMarkupContent(27, "\r\n");
        AddActionButton(builder, 28, "deleteCallContainerMapBtn", "Delete Call Container Map", DeleteCallContainerMapAsync);
    }

    /// <summary>
    /// Wraps one text field in its own sequence region, so the inner numbers 0 to 3 can repeat on
    /// every call while the caller's sequence argument keeps each instance distinct. For example,
    /// calls at 10 and 14 produce two independent regions.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> onValueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        // Binding the callback to this component routes it through the component's event handling,
        // which by default re-renders the component after the setter runs.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, onValueChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds one filled button inside its own region in the same way as AddTextField. The id is
    /// passed through BuildId, and the async handler is wrapped so that Blazor awaits it before
    /// re-rendering.
    /// </summary>
    private void AddActionButton(RenderTreeBuilder builder, int sequence, string id, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "id", BuildId(id));
        builder.AddComponentParameter(2, "Class", "mt-2");
        builder.AddComponentParameter(3, "Variant", Variant.Filled);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // The label is captured by the lambda and written as plain text content, not parsed as
        // markup.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs once, before the first render, so tracking and the binding context exist before any
    /// button can be clicked.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", new[] { "fluid" });
        SetBindingContext(callContainerMapsViewModel);
    }

    /// <summary>
    /// Only forwards to the base class's disposal, so the base class owns all cleanup.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Awaits the view model and replaces the displayed text with its result. The re-render that
    /// follows the click shows it.
    /// </summary>
    private async Task GetAllCallContainerMapsAsync()
    {
        _allCallContainerMaps = await callContainerMapsViewModel.GetAllCallContainerMapsAsync();
    }

    /// <summary>
    /// Looks up the map for whatever call ID is currently typed into the "get" field.
    /// </summary>
    private async Task GetCallContainerMapAsync()
    {
        _callContainerMap = await callContainerMapsViewModel.GetCallContainerMapAsync(_getCallId);
    }

    /// <summary>
    /// The add, update and delete handlers keep nothing they receive back. Their effects are
    /// visible only by running one of the two reads afterwards.
    /// </summary>
    private async Task AddCallContainerMapAsync()
    {
        await callContainerMapsViewModel.AddCallContainerMapAsync(_addCallId, _addContainerId);
    }

    private async Task UpdateCallContainerMapAsync()
    {
        await callContainerMapsViewModel.UpdateCallContainerMapAsync(_updateCallId, _updateContainerId);
    }

    private async Task DeleteCallContainerMapAsync()
    {
        await callContainerMapsViewModel.DeleteCallContainerMapAsync(_deleteCallId);
    }
}
