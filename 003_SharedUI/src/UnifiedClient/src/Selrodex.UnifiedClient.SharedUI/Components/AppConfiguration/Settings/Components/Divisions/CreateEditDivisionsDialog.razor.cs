/*
 * Renders a dialog for creating a new division or editing an existing one. It collects a required
 * name and a set of selected group ids into a request object, then hands that request to the view
 * model's create/update command. `Show` opens the dialog and passes an optional existing division.
 * `OnInitialized` copies that division into the request. The render tree binds the form fields to
 * the request. Saving validates the form first. The dialog does not close on save: it closes, or
 * shows an error banner, when the view model raises a notification, and `Dispose` detaches that
 * listener.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Divisions;

public class CreateEditDivisionsDialog : NowComponent, IDisposable
{
    [Inject]
    private IDivisionsViewModel viewModel { get; set; } = null!;
    
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Null means create mode and non-null means edit mode; both `Show` and `OnInitialized` branch
    /// on this.
    /// </summary>
    [Parameter]
    public DivisionDM? ExistingDivision { get; set; }

    /// <summary>
    /// Holds the form values between renders: the name and selected group ids are written here by
    /// the field callbacks and read back on every render, so this object is the single source of
    /// truth for the inputs.
    /// </summary>
    private DivisionRequestDM request = new();
    /// <summary>
    /// Set by an Error notification and cleared by the alert's close icon; it controls whether the
    /// error alert is emitted at the top of the form.
    /// </summary>
    private bool showError;

    /// <summary>
    /// Replaced by the reference capture in `BuildRenderTree` with the rendered form instance,
    /// which is the one `OnSaveClickedAsync` validates.
    /// </summary>
    private MudForm form = new();

    /// <summary>
    /// Picks the dialog title from whether a division is given, e.g. null gives the create title,
    /// and passes the division under the parameter name `ExistingDivision`.
    /// </summary>
    public static IDialogReference Show(IDialogService dialogReference, DivisionDM? division)
    {
        var title = division == null ? Strings.CreateDivision : Strings.UpdateDivision;

        return dialogReference.Show<CreateEditDivisionsDialog>(title, new DialogParameters
        {
            { nameof(ExistingDivision), division }
        });
    }

    /// <summary>
    /// Hand-built render tree: the sequence numbers are fixed per call site, so Blazor can match
    /// elements between renders. Gaps in the numbering (e.g. 29, 61) are harmless, but reusing one
    /// number for two different call sites would confuse diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId(""));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(3);
            content.AddComponentParameter(4, "Class", "overflow-auto px-0");
            content.AddComponentParameter(5, "Style", "width:400px");
            content.AddAttribute(6, "ChildContent", (RenderFragment)(fields =>
            {
                // The alert is emitted only while `showError` is set, so it comes and goes without
                // touching the fields below it.
                if (showError)
                {
                    fields.OpenComponent<MudAlert>(7);
                    fields.AddComponentParameter(8, "Severity", Severity.Error);
                    fields.AddComponentParameter(9, "Variant", Variant.Filled);
                    fields.AddComponentParameter(10, "ShowCloseIcon", true);
                    fields.AddComponentParameter(11, "CloseIconClicked",
                        EventCallback.Factory.Create<MudAlert>(this, () => showError = false));
                    fields.AddAttribute(12, "ChildContent", (RenderFragment)(alert => alert.AddContent(13, Strings.ErrorOccurred)));
                    fields.CloseComponent();
                }

                fields.OpenComponent<MudField>(14);
                fields.AddComponentParameter(15, "Label", Strings.Name);
                fields.AddComponentParameter(16, "Variant", Variant.Outlined);
                fields.AddComponentParameter(17, "InnerPadding", false);
                fields.AddComponentParameter(18, "Class", "ma-0 pt-2 flex-initial");
                fields.AddAttribute(19, "ChildContent", (RenderFragment)(nameField =>
                {
                    nameField.OpenComponent<MudTextField<string>>(20);
                    nameField.AddComponentParameter(21, "Underline", false);
                    nameField.AddComponentParameter(22, "Margin", Margin.Dense);
                    nameField.AddComponentParameter(23, "Variant", Variant.Text);
                    nameField.AddComponentParameter(24, "Style", "margin-top:0px!important");
                    nameField.AddComponentParameter(25, "Required", true);
                    nameField.AddComponentParameter(26, "RequiredError", Strings.Required);
                    // Value and ValueChanged together form a two-way binding: each edit writes
                    // into `request.Name`, and the next render reads it back.
                    nameField.AddComponentParameter(27, "Value", request.Name);
                    nameField.AddComponentParameter(28, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => request.Name = value));
                    nameField.CloseComponent();
                }));
                fields.CloseComponent();

                fields.OpenComponent<MudField>(30);
                fields.AddComponentParameter(31, "Label", Strings.EntraGroups);
                fields.AddComponentParameter(32, "Variant", Variant.Outlined);
                fields.AddComponentParameter(33, "InnerPadding", false);
                fields.AddComponentParameter(34, "Class", "ma-0 mt-1 pt-4 flex-initial");
                fields.AddAttribute(35, "ChildContent", (RenderFragment)(groupsField =>
                {
                    groupsField.OpenComponent<MudList<string>>(36);
                    // Toggle selection lets several groups be picked or unpicked by clicking. The
                    // selected set is bound to `request.ExternalIds`, so an edited division opens
                    // with its existing groups already selected.
                    groupsField.AddComponentParameter(37, "SelectionMode", SelectionMode.ToggleSelection);
                    groupsField.AddComponentParameter(38, "Class", "overflow-auto");
                    groupsField.AddComponentParameter(39, "Style", "max-height: 250px");
                    groupsField.AddComponentParameter(40, "SelectedValues", request.ExternalIds);
                    groupsField.AddComponentParameter(41, "SelectedValuesChanged",
                        EventCallback.Factory.Create<IReadOnlyCollection<string>>(this, value => request.ExternalIds = value));
                    groupsField.AddAttribute(42, "ChildContent", (RenderFragment)(list =>
                    {
                        foreach (var group in viewModel.EntraGroups)
                        {
                            list.OpenComponent<MudListItem<string>>(43);
                            list.AddComponentParameter(44, "Class", "px-0");
                            list.AddComponentParameter(45, "Text", group.DisplayName);
                            // The item value is the external group id, not the display name, so
                            // the selection collection holds ids that go straight into the
                            // request.
                            list.AddComponentParameter(46, "Value", group.ExternalGroupId);
                            list.CloseComponent();
                        }
                    }));
                    groupsField.CloseComponent();
                }));
                fields.CloseComponent();
            }));
            // Captures the rendered `MudForm` into `form`, which is needed so `Validate` and
            // `IsValid` in the save handler act on the visible form's fields.
            content.AddComponentReferenceCapture(47, value => form = (MudForm)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(48, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudStack>(49);
            actions.AddComponentParameter(50, "Row", true);
            actions.AddComponentParameter(51, "Class", "p-3");
            actions.AddAttribute(52, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(53);
                stack.AddComponentParameter(54, "id", BuildId("cancelBtn"));
                stack.AddComponentParameter(55, "Variant", Variant.Outlined);
                stack.AddComponentParameter(56, "Color", Color.Surface);
                stack.AddComponentParameter(57, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                stack.AddComponentParameter(58, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog?.Close()));
                stack.AddAttribute(59, "ChildContent", (RenderFragment)(label => label.AddContent(60, Strings.Cancel)));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(62);
                stack.AddComponentParameter(63, "id", BuildId("confirmBtn"));
                stack.AddComponentParameter(64, "Variant", Variant.Filled);
                stack.AddComponentParameter(65, "Color", Color.Info);
                stack.AddComponentParameter(66, "Style", "background-color:var(--mud-palette-info-darken);");
                // Save is disabled while the view model reports busy, which prevents a second
                // submit during a running command.
                stack.AddComponentParameter(67, "Disabled", viewModel.IsBusy);
                stack.AddComponentParameter(68, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClickedAsync));
                stack.AddAttribute(69, "ChildContent", (RenderFragment)(label => label.AddContent(70, Strings.Save)));
                stack.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Tracking and the binding context are set up before the notification subscription and
    /// prefill, so the view model is bound before the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("divisions", "createEditDialog");
        SetBindingContext(viewModel);

        viewModel.NotificationRaised += HandleNotificationRaised;

        // In edit mode the request is seeded with the existing id, name and group ids. In create
        // mode the request keeps its defaults.
        if (ExistingDivision != null)
        {
            request.Id = ExistingDivision.Id;
            request.Name = ExistingDivision.Name;
            request.ExternalIds = ExistingDivision.ExternalGroupIds;
        }
    }

    /// <summary>
    /// Hides the base `Dispose` with `new` so the notification handler can be removed before the
    /// base cleanup runs. Without the unsubscribe, the view model would keep calling into a closed
    /// dialog.
    /// </summary>
    public new void Dispose()
    {
        viewModel.NotificationRaised -= HandleNotificationRaised;
        base.Dispose();
    }

    private async Task OnSaveClickedAsync()
    {
        // Validation runs first, so the required-name rule blocks the command. An empty name
        // leaves `IsValid` false and nothing is sent.
        await form.Validate();

        if (form.IsValid)
        {
            // The dialog stays open after the command. Closing or showing the error depends on the
            // notification that `HandleNotificationRaised` receives.
            await viewModel.CreateUpdateDivisionCommand.ExecuteAsync(request);
        }
    }

    /// <summary>
    /// Complete and Updated both close the dialog; Error only raises the banner and leaves the form
    /// open for another try; any other code is ignored.
    /// </summary>
    void HandleNotificationRaised(NotificationArgs<DivisionNotificationCode, object> args)
    {
        if (args.Code == DivisionNotificationCode.Complete)
        {
            MudDialog?.Close();
        }
        else if (args.Code == DivisionNotificationCode.Updated)
        {
            MudDialog?.Close();
        }
        else if (args.Code == DivisionNotificationCode.Error)
        {
            showError = true;
        }
    }
}
