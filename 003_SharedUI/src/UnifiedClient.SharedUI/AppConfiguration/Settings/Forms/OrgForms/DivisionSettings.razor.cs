/*
 * Builds a division settings panel as a hand-written Blazor render tree and ties it to the
 * divisions view model. On initialization it registers tracking, sets the binding context,
 * subscribes to the view model's notifications and then runs the initialize command. Dispose
 * removes that subscription. The tree holds a title with a New button, a permission notice when
 * needed, and one row per division with edit and, where allowed, delete actions. New and Edit open
 * the same create/edit dialog, and Delete asks for confirmation before it runs the view model's
 * delete command. Notifications from the view model appear as snackbar messages.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.VisualStudio.Threading;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Divisions;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgForms
{
    /// <summary>
    /// Settings form for managing divisions.
    /// </summary>
    public class DivisionSettings : SettingsForm, IDisposable
    {
        /// <summary>
        /// Gets the snackbar service used for displaying notifications.
        /// </summary>
        [Inject] private ISnackbar snackbar { get; set; }

        /// <summary>
        /// Gets the dialog service used for displaying dialogs.
        /// </summary>
        [Inject] private IDialogService dialogService { get; set; }
        /// <summary>
        /// Gets the divisions view model.
        /// </summary>
        [Inject] private IDivisionsViewModel viewModel { get; set; }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals that Blazor's diff uses to match frames between
            // renders, so keep each one unchanged when editing and add new numbers for new frames.
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudPaper>(2);
                formBuilder.AddComponentParameter(3, "Class", "pa-4");
                formBuilder.AddAttribute(4, "ChildContent", (RenderFragment)BuildPaperContent);
                formBuilder.CloseComponent();
            }));
            // The reference capture is added after the ChildContent attribute because Blazor only
            // accepts attributes directly after OpenComponent. The capture fills FormRef so the
            // base settings form can reach the MudForm.
            builder.AddComponentReferenceCapture(55, value => FormRef = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the title, permission alert and division list inside the form.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        private void BuildPaperContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SettingsTitle>(5);
            builder.AddComponentParameter(6, "Title", Strings.Divisions);
            builder.AddComponentParameter(7, "Icon", Icons.Material.Filled.Business);
            builder.AddAttribute(8, "AdditionalContent", (RenderFragment)BuildNewButton);
            builder.CloseComponent();

            // When the view model is disabled, only the title renders, and BuildNewButton performs
            // the same check to hide the New button.
            if (viewModel.Enabled)
            {
                // Without application read-all permission, three things change: this notice
                // appears, the New and Edit buttons are disabled, and GetGroupsString shows group
                // counts instead of names.
                if (!viewModel.IsAppReadAllEnabled)
                {
                    builder.OpenComponent<MudAlert>(18);
                    builder.AddComponentParameter(19, "Severity", Severity.Info);
                    builder.AddComponentParameter(20, "Variant", Variant.Text);
                    builder.AddAttribute(21, "ChildContent", (RenderFragment)(alertBuilder =>
                    {
                        alertBuilder.AddContent(22, string.Format(Strings.DivisionsPermissionsMessagePartial, Strings.ApplicationReadAll));
                    }));
                    builder.CloseComponent();
                }

                builder.OpenComponent<Collection<DivisionDM>>(23);
                builder.AddComponentParameter(24, "Items", (IEnumerable<DivisionDM>)viewModel.Divisions);
                builder.AddComponentParameter(25, "Spacing", 3);
                // Each division gets its own fragment whose closure captures that division, so the
                // edit and delete callbacks in BuildDivisionItem act on that row's item.
                builder.AddAttribute(26, "ItemTemplate", (RenderFragment<DivisionDM>)(division => itemBuilder => BuildDivisionItem(itemBuilder, division)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Builds the button used to create a new division.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        private void BuildNewButton(RenderTreeBuilder builder)
        {
            if (viewModel.Enabled)
            {
                builder.OpenComponent<MudButton>(9);
                builder.AddComponentParameter(10, "Variant", Variant.Filled);
                builder.AddComponentParameter(11, "StartIcon", Icons.Material.Filled.Add);
                builder.AddComponentParameter(12, "Color", Color.Info);
                builder.AddComponentParameter(13, "Style", "background-color:var(--mud-palette-info-darken);");
                // The button stays visible but disabled when read-all permission is missing.
                builder.AddComponentParameter(14, "Disabled", !viewModel.IsAppReadAllEnabled);
                builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // The dialog receives null instead of a division, which sets this path apart
                    // from the per-row edit button that passes the row's division.
                    CreateEditDivisionsDialog.Show(dialogService, null);
                }));
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(17, Strings.New);
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Builds the row shown for a single division.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        /// <param name="division">The division to show.</param>
        private void BuildDivisionItem(RenderTreeBuilder builder, DivisionDM division)
        {
            builder.OpenElement(27, "div");
            builder.OpenComponent<MudStack>(28);
            builder.AddComponentParameter(29, "Row", true);
            builder.AddComponentParameter(30, "Justify", (Justify?)Justify.SpaceBetween);
            builder.AddComponentParameter(31, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                // For example, a base-tenant division named "Sales" is shown as "Sales (Default)",
                // using the localized Default string, and any other division shows just its name.
                var name = division.Name + (division.IsBaseTenant ? " (" + Strings.Default + ")" : string.Empty);

                rowBuilder.OpenComponent<MudText>(33);
                rowBuilder.AddComponentParameter(34, "Style", "font-weight:bold");
                rowBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(36, name);
                }));
                rowBuilder.CloseComponent();

                rowBuilder.OpenComponent<MudStack>(38);
                rowBuilder.AddComponentParameter(39, "Row", true);
                rowBuilder.AddComponentParameter(40, "Justify", (Justify?)Justify.FlexEnd);
                rowBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudIconButton>(42);
                    actionsBuilder.AddComponentParameter(43, "Icon", Icons.Material.Filled.Edit);
                    actionsBuilder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        CreateEditDivisionsDialog.Show(dialogService, division);
                    }));
                    actionsBuilder.AddComponentParameter(45, "Disabled", !viewModel.IsAppReadAllEnabled);
                    actionsBuilder.CloseComponent();

                    // No delete button is rendered for the base tenant or for the division whose
                    // EffectiveId equals the current user's TenantId. For example, a user whose
                    // TenantId is X gets no delete button on the division with EffectiveId X. If
                    // User is null, the null-conditional comparison is false, so only the
                    // base-tenant check applies.
                    if (!division.IsBaseTenant && !(viewModel.User?.TenantId == division.EffectiveId))
                    {
                        actionsBuilder.OpenComponent<MudIconButton>(46);
                        actionsBuilder.AddComponentParameter(47, "Icon", Icons.Material.Filled.Delete);
                        // The lambda returns DeleteDivisionAsync's task, so the EventCallback
                        // awaits the whole confirm-and-delete flow before re-rendering the
                        // component.
                        actionsBuilder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteDivisionAsync(division)));
                        actionsBuilder.CloseComponent();
                    }
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(50);
            builder.AddComponentParameter(51, "Class", "text-wrap");
            builder.AddComponentParameter(52, "Typo", Typo.body2);
            builder.AddAttribute(53, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(54, GetGroupsString(division));
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <inheritdoc />
        protected override async Task OnInitializedAsync()
        {
            // Tracking, binding and the subscription are all set up before the initialize command
            // is awaited, so notifications raised while it runs still reach the snackbar.
            InitializeTracking("forms", new[] { "divisionSettings" });
            SetBindingContext(viewModel);
            viewModel.NotificationRaised += HandleNotificationRaised;

            // Blazor renders once when this await yields and again when it completes, so the panel
            // can appear before the divisions are loaded.
            await viewModel.InitializeCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Disposes the component and unsubscribes from events.
        /// </summary>
        public void Dispose()
        {
            // Without this unsubscribe, the view model would keep a reference to the disposed
            // component and keep calling its handler.
            viewModel.NotificationRaised -= HandleNotificationRaised;
            base.Dispose();
        }

        /// <summary>
        /// Gets a string representation of the groups assigned to a division.
        /// </summary>
        /// <param name="division">The division to get groups for.</param>
        /// <returns>A string describing the groups assigned to the division.</returns>
        private string GetGroupsString(DivisionDM division)
        {
            // ExternalGroupIds and EntraGroups are both dereferenced without null checks. Without
            // read-all permission and with, say, 3 ids, the result is the formatted count text.
            // With permission, Entra groups "A" and "B" and at least one id, the result is "A, B".
            // Every other case, including ids without any Entra groups, gives the no-groups text.
            var externalGroupIdCount = division.ExternalGroupIds.Count;

            if (!viewModel.IsAppReadAllEnabled && externalGroupIdCount > 0)
            {
                return string.Format(Strings.NumberGroupsAssignedPartial, externalGroupIdCount);
            }
            else if (division.EntraGroups.Count > 0 && externalGroupIdCount > 0)
            {
                return string.Join(", ", division.EntraGroups.Select(div => div.DisplayName));
            }
            else
            {
                return Strings.NoGroupsAssigned;
            }
        }

        /// <summary>
        /// Deletes a division after confirmation.
        /// </summary>
        /// <param name="division">The division to delete.</param>
        private async Task DeleteDivisionAsync(DivisionDM division)
        {
            var message = Strings.DeleteDivisionMessage;
            // The group names go to the dialog as a list, and the extra line about assigned groups
            // is appended only when at least one name exists.
            var groupNames = division.EntraGroups.Select(eg => eg.DisplayName).ToList();

            if (groupNames.Count > 0)
            {
                message += Environment.NewLine + Strings.GroupsAssignedMessage;
            }

            bool? result = await OkCancelDialog.ShowOkCancelDialog(
                dialogService,
                Strings.DeleteDivision,
                string.Empty,
                message,
                true,
                string.Empty,
                string.Empty,
                groupNames).GetReturnValueAsync<bool?>();

            // The result is nullable, so only an explicit true deletes. Cancel gives false, and a
            // dismissed dialog may give null; neither deletes anything.
            if (result == true)
            {
                await viewModel.DeleteDivisionCommand.ExecuteAsync(division.Id);
            }
        }

        /// <summary>
        /// Handles notifications raised by the view model.
        /// </summary>
        /// <param name="args">The notification arguments.</param>
        private void HandleNotificationRaised(NotificationArgs<DivisionNotificationCode, object> args)
        {
            string message;
            Severity severity = Severity.Success;

            // Only the three known codes count as success. Any other code, including one added to
            // the enum later, is shown as a generic error.
            switch (args.Code)
            {
                case DivisionNotificationCode.DivisionCreated:
                    message = Strings.DivisionCreated;
                    break;
                case DivisionNotificationCode.DivisionUpdated:
                    message = Strings.DivisionUpdated;
                    break;
                case DivisionNotificationCode.DivisionDeleted:
                    message = Strings.DivisionDeleted;
                    break;
                default:
                    severity = Severity.Error;
                    message = Strings.ErrorOccurred;
                    break;
            }

            snackbar.Add(message, severity);
        }
    }
}
