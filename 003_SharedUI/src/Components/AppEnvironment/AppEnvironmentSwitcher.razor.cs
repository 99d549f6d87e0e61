/*
 * Lets an authorized user pick one of three app environments and then apply or reset that choice
 * through an injected view model. The dropdown writes each selection straight into
 * viewModel.AppEnvironment, but nothing is applied until Save runs UpdateAppEnvironment. That
 * method may first ask for confirmation in a dialog, and then it executes the view model's update
 * command. Reset executes the reset command instead, with no confirmation. Both buttons read
 * viewModel.IsBusy on each render, and the view model is registered as the binding context when
 * the component initializes.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Auth;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.AppEnvironment;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppEnvironment;

/// <summary>
/// Access depends on the policy named AppEnvironmentSwitching. ASP.NET Core looks that policy up by
/// this exact string, so the name here must match the registered policy.
/// </summary>
[Authorize(Policy = "AppEnvironmentSwitching")]
public class AppEnvironmentSwitcher : NowComponent, IDisposable
{
    /// <summary>
    /// Runs once per instance, before the first render. SetBindingContext receives the same
    /// injected view model that the render tree and both click handlers use, so they all work on
    /// one shared state.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("appEnvironment", "switcher");
        SetBindingContext(viewModel);
    }

    /// <summary>
    /// The new modifier hides the base Dispose instead of overriding it, and this method only
    /// forwards to it. A call through an IDisposable reference reaches this method, a call through
    /// a NowComponent reference reaches the base one, and both end in base.Dispose.
    /// </summary>
    public new void Dispose() => base.Dispose();

    /// <summary>
    /// Used only on the confirmation path of UpdateAppEnvironment.
    /// </summary>
    [Inject]
    private IDialogService Dialog { get; set; } = null!;

    /// <summary>
    /// Holds the selected AppEnvironment, the IsBusy flag that disables both buttons, and the
    /// update and reset commands.
    /// </summary>
    [Inject]
    private IAppEnvironmentViewModel viewModel { get; set; } = null!;

    /// <summary>
    /// Defaults to true, so a parent must pass false explicitly to apply the selection without the
    /// confirmation dialog.
    /// </summary>
    [Parameter]
    public bool PromptForConfirmation { get; set; } = true;
    /// <summary>
    /// Awaiting the dialog's Result suspends the method until the user closes the dialog. Example:
    /// with PromptForConfirmation true, choosing Cancel gives Canceled true and the method returns
    /// without touching the view model. Confirming gives Canceled false, and the update command
    /// then runs with a null argument.
    /// </summary>
    private async Task UpdateAppEnvironment()
    {
        if (PromptForConfirmation)
        {
            // BackdropClick is false, so a click outside the dialog cannot close it and the user
            // has to answer the dialog itself.
            var dialog = await Dialog.Show<ChangeAppEnvironmentDialog>(Strings.ChangeAppEnvironment, new DialogOptions { BackdropClick = false }).Result;
            // The ?? true treats a missing result the same as a cancellation, so the environment
            // changes only on an explicit confirmation.
            if ((dialog?.Canceled ?? true)) return;
            await viewModel.UpdateAppEnvironmentCommand.ExecuteAsync(null);
        }
        else
        {
            await viewModel.UpdateAppEnvironmentCommand.ExecuteAsync(null);
        }
    }

    /// <summary>
    /// Executed synchronously with a null argument. Unlike the save path, it never asks for
    /// confirmation.
    /// </summary>
    private void ResetAppEnvironment() => viewModel.ResetAppEnvironmentCommand.Execute(null);

    /// <summary>
    /// Builds a select bound both ways to viewModel.AppEnvironment and, below it, a right-aligned
    /// row with Save and Reset buttons. Each integer passed to a builder call is a sequence number
    /// that Blazor's diff uses to match frames across renders, so each must stay fixed for its
    /// position and unique within this method.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudStack>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<MudSelect<AppEnvironmentHelper.AppEnvironment>>(2);
            __builder2.AddComponentParameter(3, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Strings.AppEnvironment));
            __builder2.AddComponentParameter(4, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
            __builder2.AddComponentParameter(5, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AppEnvironmentHelper.AppEnvironment>(viewModel.AppEnvironment));
            // The setter only assigns the chosen value to the view model. The environment is not
            // applied until Save is clicked.
            __builder2.AddComponentParameter(6, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<AppEnvironmentHelper.AppEnvironment>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => viewModel.AppEnvironment = __value, viewModel.AppEnvironment))));
            __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<MudSelectItem<AppEnvironmentHelper.AppEnvironment>>(8);
                // Only these three enum values, Development, Test and ProductionPublic, are
                // offered as items in the list.
                __builder3.AddComponentParameter(9, "Value", (object)AppEnvironmentHelper.AppEnvironment.Development);
                __builder3.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(11, Strings.Development);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(12, "\r\n        ");
                __builder3.OpenComponent<MudSelectItem<AppEnvironmentHelper.AppEnvironment>>(13);
                __builder3.AddComponentParameter(14, "Value", (object)AppEnvironmentHelper.AppEnvironment.Test);
                __builder3.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(16, Strings.Test);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(17, "\r\n        ");
                __builder3.OpenComponent<MudSelectItem<AppEnvironmentHelper.AppEnvironment>>(18);
                __builder3.AddComponentParameter(19, "Value", (object)AppEnvironmentHelper.AppEnvironment.ProductionPublic);
                __builder3.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(21, Strings.ProductionPublic);
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(22, "\r\n\r\n    ");
            __builder2.OpenComponent<MudStack>(23);
            __builder2.AddComponentParameter(24, "Row", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(25, "Justify", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<MudBlazor.Justify>>(MudBlazor.Justify.FlexEnd));
            __builder2.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<MudButton>(27);
                __builder3.AddComponentParameter(28, "Style", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("background-color:var(--mud-palette-info-darken);"));
                __builder3.AddComponentParameter(29, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Info));
                __builder3.AddComponentParameter(30, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
                // Both buttons take Disabled from IsBusy, so neither can be clicked while the view
                // model reports work in progress.
                __builder3.AddComponentParameter(31, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(viewModel.IsBusy));
                // The async lambda lets the click event await UpdateAppEnvironment, including the
                // time the confirmation dialog stays open.
                __builder3.AddComponentParameter(32, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => await UpdateAppEnvironment())));
                __builder3.AddAttribute(33, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(34, Strings.Save);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(35, "\r\n        ");
                __builder3.OpenComponent<MudButton>(36);
                __builder3.AddComponentParameter(37, "Style", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);"));
                __builder3.AddComponentParameter(38, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Info));
                __builder3.AddComponentParameter(39, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder3.AddComponentParameter(40, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(viewModel.IsBusy));
                // Reset is wired straight to the synchronous handler, so it runs without any
                // dialog.
                __builder3.AddComponentParameter(41, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ResetAppEnvironment)));
                __builder3.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(43, Strings.Reset);
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
