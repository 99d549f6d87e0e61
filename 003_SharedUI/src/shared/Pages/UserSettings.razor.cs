/*
 * Builds the user settings page directly on a Blazor render tree: a page header, then a stack with
 * two policy-gated sections. The first shows browser push-notification status, and the second
 * holds an app theme picker with Save and Reset buttons. The theme picker writes straight into the
 * settings view model's UserSettings, while Save and Reset only invoke that view model's commands.
 * Push state is read from the prompt view model. The page subscribes to two of its properties in
 * OnInitialized and unsubscribes in Dispose, so the notifications row is rebuilt whenever support
 * or permission changes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using Selrodex.UnifiedClient.Utility.Extensions;

using static Selrodex.UnifiedClient.ViewModels.IPushNotificationPromptViewModel;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

/// <summary>
/// The page is reachable at /usersettings only for authorized users, and it renders inside
/// DefaultLayout.
/// </summary>
[Route("/usersettings")]
[Authorize]
[Layout(typeof(DefaultLayout))]
public class UserSettings : NowComponent, IDisposable
{
    /// <summary>
    /// Both view models are injected. The page reads their state during rendering and forwards user
    /// actions to them.
    /// </summary>
    [Inject]
    private IPushNotificationPromptViewModel pushPromptViewModel { get; set; }
    [Inject]
    private IUserSettingsViewModel userSettingsViewModel { get; set; }

    /// <summary>
    /// Sequence numbers here are hand-assigned and unique within each builder scope. Blazor's
    /// diffing matches elements by them, so they must stay stable across renders; a new element
    /// needs an unused number rather than a renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", Strings.UserSettings);
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(pageContent =>
        {
            pageContent.OpenComponent<AuthorizeView>(4);
            pageContent.AddComponentParameter(5, "Policy", "WebPushNotifications");
            // This content renders only when the WebPushNotifications policy succeeds. The
            // AuthenticationState context is not used.
            pageContent.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => notificationsContent =>
            {
                // The notifications row appears only when running in the browser, so on other
                // platforms an authorized user still sees nothing in this section.
                if (OperatingSystem.IsBrowser())
                {
                    notificationsContent.OpenComponent<MudStack>(7);
                    notificationsContent.AddComponentParameter(8, "Row", true);
                    notificationsContent.AddComponentParameter(9, "Justify", (Justify?)Justify.SpaceBetween);
                    notificationsContent.AddComponentParameter(10, "AlignItems", (AlignItems?)AlignItems.Center);
                    notificationsContent.AddAttribute(11, "ChildContent", (RenderFragment)BuildNotificationsRow);
                    notificationsContent.CloseComponent();
                }
            }));
            pageContent.CloseComponent();

            pageContent.OpenComponent<AuthorizeView>(12);
            pageContent.AddComponentParameter(13, "Policy", "AppTheme");
            pageContent.AddAttribute(14, "Authorized", (RenderFragment<AuthenticationState>)(context => themeContent =>
            {
                themeContent.OpenComponent<MudSelect<AppThemeDM>>(15);
                themeContent.AddComponentParameter(16, "Label", Strings.AppTheme);
                themeContent.AddComponentParameter(17, "Variant", Variant.Outlined);
                // Value and ValueChanged together form a two-way binding. A selection is written
                // straight into the view model's UserSettings.AppTheme, which the next render then
                // shows as the selected value.
                themeContent.AddComponentParameter(18, "Value", userSettingsViewModel.UserSettings.AppTheme);
                themeContent.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<AppThemeDM>(this, value => userSettingsViewModel.UserSettings.AppTheme = value));
                themeContent.AddAttribute(20, "ChildContent", (RenderFragment)(items =>
                {
                    // Each AddThemeItem call uses four sequence numbers, from sequence to
                    // sequence+3. The calls therefore step by four: 21–24, 25–28 and 29–32. That
                    // is why the button stack below starts at 33.
                    AddThemeItem(items, 21, AppThemeDM.Light, Strings.Light);
                    AddThemeItem(items, 25, AppThemeDM.Dark, Strings.Dark);
                    AddThemeItem(items, 29, AppThemeDM.System, Strings.UseSystemSettings);
                }));
                themeContent.CloseComponent();

                themeContent.OpenComponent<MudStack>(33);
                themeContent.AddComponentParameter(34, "Row", true);
                themeContent.AddComponentParameter(35, "Justify", (Justify?)Justify.FlexEnd);
                themeContent.AddAttribute(36, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(37);
                    buttons.AddComponentParameter(38, "Style", "background-color:var(--mud-palette-info-darken);");
                    buttons.AddComponentParameter(39, "Color", Color.Info);
                    buttons.AddComponentParameter(40, "Variant", Variant.Filled);
                    // Both buttons are disabled while the view model reports IsBusy, so Save and
                    // Reset cannot be started while a command is already running.
                    buttons.AddComponentParameter(41, "Disabled", userSettingsViewModel.IsBusy);
                    buttons.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateUserSettings));
                    buttons.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, Strings.Save)));
                    buttons.CloseComponent();

                    buttons.OpenComponent<MudButton>(45);
                    buttons.AddComponentParameter(46, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                    buttons.AddComponentParameter(47, "Color", Color.Info);
                    buttons.AddComponentParameter(48, "Variant", Variant.Outlined);
                    buttons.AddComponentParameter(49, "Disabled", userSettingsViewModel.IsBusy);
                    buttons.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetUserSettings));
                    buttons.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, Strings.Reset)));
                    buttons.CloseComponent();
                }));
                themeContent.CloseComponent();
            }));
            pageContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The row is a Notifications label followed by exactly one status element, chosen in this
    /// order: not supported, granted, denied, otherwise an Allow button. Support is checked first,
    /// so permission is never consulted when push is unsupported. Any permission value other than
    /// Granted or Denied falls through to the button.
    /// </summary>
    private void BuildNotificationsRow(RenderTreeBuilder row)
    {
        row.OpenComponent<MudText>(0);
        row.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(2, Strings.Notifications)));
        row.CloseComponent();

        if (!pushPromptViewModel.SupportsPushNotifications)
        {
            row.OpenComponent<MudText>(3);
            row.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, Strings.NotSupported)));
            row.CloseComponent();
        }
        else if (pushPromptViewModel.CurrentNotificationPermission == IPermissionsService.PermissionStatus.Granted)
        {
            row.OpenComponent<MudText>(6);
            row.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, Strings.Allowed)));
            row.CloseComponent();
        }
        else if (pushPromptViewModel.CurrentNotificationPermission == IPermissionsService.PermissionStatus.Denied)
        {
            row.OpenComponent<MudText>(9);
            row.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, Strings.Denied)));
            row.CloseComponent();
        }
        else
        {
            row.OpenComponent<MudButton>(12);
            row.AddComponentParameter(13, "Variant", Variant.Filled);
            row.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptForPushNotificationsAsync));
            row.AddComponentParameter(15, "Color", Color.Info);
            row.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, Strings.AllowNotifications)));
            row.CloseComponent();
        }
    }

    /// <summary>
    /// Adds one select item whose value and label are passed in. The caller supplies the base
    /// sequence and must leave the next three numbers free for the parameters and text.
    /// </summary>
    private static void AddThemeItem(RenderTreeBuilder items, int sequence, AppThemeDM value, string label)
    {
        items.OpenComponent<MudSelectItem<AppThemeDM>>(sequence);
        items.AddComponentParameter(sequence + 1, "Value", value);
        items.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 3, label)));
        items.CloseComponent();
    }

    /// <summary>
    /// Both property registrations share one handler, so a change to either
    /// SupportsPushNotifications or CurrentNotificationPermission triggers the same re-render.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("pages", "userSettings");
        SetBindingContext(userSettingsViewModel);

        pushPromptViewModel.RegisterPropertyChangedCallback(nameof(pushPromptViewModel.CurrentNotificationPermission), HandlePushNotificationsAllowedChanged);
        pushPromptViewModel.RegisterPropertyChangedCallback(nameof(pushPromptViewModel.SupportsPushNotifications), HandlePushNotificationsAllowedChanged);
    }

    /// <summary>
    /// Removes exactly the two callbacks added in OnInitialized, using the same property names and
    /// handler. Without this the view model would keep calling into a disposed page. The base is
    /// disposed last.
    /// </summary>
    public void Dispose()
    {
        pushPromptViewModel.RemovePropertyChangedCallback(nameof(pushPromptViewModel.CurrentNotificationPermission), HandlePushNotificationsAllowedChanged);
        pushPromptViewModel.RemovePropertyChangedCallback(nameof(pushPromptViewModel.SupportsPushNotifications), HandlePushNotificationsAllowedChanged);
        base.Dispose();
    }

    /// <summary>
    /// The update command takes no parameter, so null is passed, and the page awaits its
    /// completion.
    /// </summary>
    private async Task UpdateUserSettings()
    {
        await userSettingsViewModel.UpdateUserSettingsCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Reset runs synchronously through the view model's command with no parameter.
    /// </summary>
    private void ResetUserSettings()
    {
        userSettingsViewModel.ResetUserSettingsCommand.Execute(null);
    }

    /// <summary>
    /// Shown only while permission is neither granted nor denied. Any resulting permission change
    /// reaches the page through the registered property callbacks, not through this method.
    /// </summary>
    private async Task PromptForPushNotificationsAsync()
    {
        await pushPromptViewModel.AllowPushNotificationsAsync();
    }

    /// <summary>
    /// The page does not check which property changed. It asks the base component to re-render, and
    /// BuildNotificationsRow then re-evaluates the current state.
    /// </summary>
    private void HandlePushNotificationsAllowedChanged()
    {
        InvokeStateHasChanged();
    }
}
