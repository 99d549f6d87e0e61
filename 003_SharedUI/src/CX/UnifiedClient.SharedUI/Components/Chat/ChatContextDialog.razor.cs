/*
 * Shows a MudBlazor dialog that renders Context as markdown, with an optional LinkCommand for its
 * links, and an icon button that copies RawContext to the clipboard through the clipboard view
 * model. The text that is copied is RawContext, not the rendered Context. The static
 * ShowChatContextDialog opens the dialog: it packs the three values into DialogParameters keyed by
 * the property names and opens the dialog with an empty title and a close button.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

using MudBlazor;

using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class ChatContextDialog : NowComponent
{
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Inject]
    IClipboardViewModel clipboardViewModel { get; set; } = null!;

    [Parameter]
    public string Context { get; set; } = string.Empty;

    /// <summary>
    /// Kept separate from Context so that copying gives the raw text rather than the markdown shown
    /// in the dialog.
    /// </summary>
    [Parameter]
    public string RawContext { get; set; } = string.Empty;

    /// <summary>
    /// Passed as is to MudMarkdown; null is allowed by the parameter's type.
    /// </summary>
    [Parameter]
    public ICommand? LinkCommand { get; set; } = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudMarkdown>(3);
            contentBuilder.AddComponentParameter(4, "Value", Context);
            contentBuilder.AddComponentParameter(5, "ParagraphTypo", (Typo?)Typo.body2);
            // The markdown component receives the command so that links in Context can be handled
            // through it.
            contentBuilder.AddComponentParameter(6, "LinkCommand", LinkCommand);
            contentBuilder.CloseComponent();
            contentBuilder.AddMarkupContent(7, "\r\n        ");
            contentBuilder.OpenComponent<MudStack>(8);
            contentBuilder.AddComponentParameter(9, "Row", true);
            contentBuilder.AddComponentParameter(10, "Spacing", 1);
            contentBuilder.AddComponentParameter(11, "Justify", (Justify?)Justify.Center);
            contentBuilder.AddComponentParameter(12, "AlignItems", (AlignItems?)AlignItems.Center);
            contentBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudIconButton>(14);
                stackBuilder.AddComponentParameter(15, "id", BuildId("clipboardBtn"));
                stackBuilder.AddComponentParameter(16, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
                // Created with this as receiver, so the component re-renders after the clipboard
                // copy completes.
                stackBuilder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipboardAsync));
                stackBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("chat", "contextDialog");
    }

    public async Task CopyToClipboardAsync()
    {
        // Copies RawContext as it stands; when the dialog is opened through ShowChatContextDialog,
        // this is the rawContext argument.
        await clipboardViewModel.SetTextAsync(RawContext);
    }

    public static IDialogReference ShowChatContextDialog(IDialogService dialogService, string context, string rawContext, ICommand? linkCommand)
    {
        DialogParameters parameters = new DialogParameters();
        // The keys must match the [Parameter] property names exactly, because the dialog assigns
        // the values to its properties by name.
        parameters.Add("Context", context);
        parameters.Add("RawContext", rawContext);
        parameters.Add("LinkCommand", linkCommand);

        // The title is empty and CloseButton adds the header close control; the returned reference
        // lets callers await the result or close the dialog.
        var dialog = dialogService.Show<ChatContextDialog>(string.Empty, parameters, new DialogOptions()
        {
            CloseButton = true
        });

        return dialog;
    }
}
