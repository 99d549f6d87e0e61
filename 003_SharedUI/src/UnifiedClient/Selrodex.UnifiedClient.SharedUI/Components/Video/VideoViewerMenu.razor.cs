/*
 * Menu entry for a video viewer that offers a Download item, shown only when the user meets the
 * "SharePointFileDownload" authorization policy and DownloadEnabled is true. Clicking the item
 * invokes the parent's Download callback. Otherwise the component renders nothing, since no
 * NotAuthorized content is given. OnInitialized sets the tracking root to "video" with the
 * component "viewerMenu".
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Video;
public class VideoViewerMenu : NowComponent
{
    /// <summary>
    /// EditorRequired makes the tooling warn when a parent leaves either value out.
    /// </summary>
    [Parameter][EditorRequired] public bool DownloadEnabled { get; set; }
    [Parameter][EditorRequired] public EventCallback Download { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, "Policy", "SharePointFileDownload");
        // The authentication state context is not used; reaching this fragment already means the
        // policy passed.
        builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
        {
            // Checked on each render, so an authorized user still sees no item while downloads are
            // disabled.
            if (DownloadEnabled)
            {
                authorizedBuilder.OpenComponent<MudMenuItem>(3);
                // Wraps the parent's Download callback so a click runs it, with this component as
                // the receiver.
                authorizedBuilder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Download));
                authorizedBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudStack>(6);
                    itemBuilder.AddComponentParameter(7, "Row", true);
                    itemBuilder.AddComponentParameter(8, "Class", "align-center");
                    itemBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<MudIcon>(10);
                        stackBuilder.AddComponentParameter(11, "Icon", Icons.Material.Filled.Download);
                        stackBuilder.CloseComponent();

                        stackBuilder.OpenComponent<MudText>(12);
                        stackBuilder.AddComponentParameter(13, "Class", "pl-3");
                        stackBuilder.AddComponentParameter(14, "Typo", Typo.body1);
                        stackBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(16, Strings.Download);
                        }));
                        stackBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                authorizedBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Gives BuildId the root "video" and component "viewerMenu", even though this markup
        // builds no ids itself.
        InitializeTracking("video", "viewerMenu");
    }
}
