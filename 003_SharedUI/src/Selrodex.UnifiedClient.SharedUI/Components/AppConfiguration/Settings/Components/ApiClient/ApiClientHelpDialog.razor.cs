/*
 * Holds the links for a dialog about API access. It takes an authority and several documentation
 * links as parameters, derives the authorize and token endpoint addresses from the authority, and
 * opens each link through the injected browser service.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;

using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.ApiClient;

public partial class ApiClientHelpDialog : NowComponent
{
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Parameter]
    public required string Authority { get; set; }

    [Parameter]
    public required string PostmanCollectionUrl { get; set; }

    [Parameter]
    public required string MeetingsApiSwaggerUrl { get; set; }

    [Parameter]
    public required string CollectionsApiSwaggerUrl { get; set; }

    [Parameter]
    public required string IdaApiSwaggerUrl { get; set; }

    /// <summary>
    /// Trimming a trailing slash first means an authority ending in '/' gives
    /// '.../connect/authorize' rather than '...//connect/authorize'; the token endpoint below does
    /// the same.
    /// </summary>
    private string AuthorizationEndpoint => Authority.TrimEnd('/') + "/connect/authorize";
    private string TokenEndpoint => Authority.TrimEnd('/') + "/connect/token";

    [Inject]
    private IBrowser Browser { get; set; } = null!;

    [Inject]
    private IDialogService Dialog { get; set; } = null!;

    protected override void OnInitialized() => InitializeTracking("apiClient", new[] { "helpDialog" });

    /// <summary>
    /// Cancel dismisses the dialog with a canceled result; the null check makes this do nothing
    /// when no dialog instance cascades in.
    /// </summary>
    private void Close() => MudDialog?.Cancel();

    private Task OpenPostmanCollection() => Browser.OpenAsync(PostmanCollectionUrl);
    private Task OpenMeetingsSwagger() => Browser.OpenAsync(MeetingsApiSwaggerUrl);
    private Task OpenCollectionsSwagger() => Browser.OpenAsync(CollectionsApiSwaggerUrl);
    private Task OpenIdaApiSwagger() => Browser.OpenAsync(IdaApiSwaggerUrl);
}
