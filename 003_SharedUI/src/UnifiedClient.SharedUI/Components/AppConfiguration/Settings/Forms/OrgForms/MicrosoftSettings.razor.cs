/*
 * Renders, in code rather than markup, a MudBlazor form where an administrator switches Microsoft
 * permission flags held on the injected view model's MicrosoftPermissions object. BuildRenderTree
 * opens the MudForm and nests BuildFormContent, BuildPermissions and the group builders as child
 * fragments, while static helpers each wrap their output in a region so a caller spends one
 * sequence number per call. Every switch and select writes straight back to the view model through
 * its ValueChanged callback. After the first render the form is validated once, and the messages
 * from ValidateMSPermissions come back through ErrorsChanged into _errors, which BuildPermissions
 * prints under the Files header.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgForms
{
    public class MicrosoftSettings : SettingsForm, IDisposable
    {
        /// <summary>
        /// SVG markup handed to SettingsTitle as its Icon in the page title.
        /// </summary>
        private const string MonitorIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20 3H4c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h6v2H8v2h8v-2h-2v-2h6c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2\"/></g>";

        /// <summary>
        /// SVG markup used as the Icon of the help button that opens the group member scope
        /// tooltip.
        /// </summary>
        private const string HelpIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 18h2v-2h-2v2zm1-16C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm0-14c-2.21 0-4 1.79-4 4h2c0-1.1.9-2 2-2s2 .9 2 2c0 2-3 1.75-3 5h2c0-2.25 3-2.5 3-5 0-2.21-1.79-4-4-4z\"/>";

        /// <summary>
        /// Supplies the permission flags, the ConsentRequired state and the form model; every
        /// fragment reads from and writes to this one instance.
        /// </summary>
        [Inject]
        private IOrgAppConfigurationViewModel viewModel { get; set; }

        /// <summary>
        /// Validation messages last reported by the MudForm. The array starts empty, so nothing is
        /// listed before the first validation runs.
        /// </summary>
        private string[] _errors = [];

        /// <summary>
        /// Runs once, before the first render, so the tracking setup and the binding context are in
        /// place before BuildRenderTree first reads the view model.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("forms", ["microsoftSettings"]);

            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose and only forwards to it. A call made
        /// through a SettingsForm reference binds to the base method directly.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// FormRef is assigned by the reference capture during the first render, so it can be used
        /// here. Validating once at that point makes a missing Files permission show up as soon as
        /// the form opens.
        /// </summary>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await FormRef.Validate();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer form: the model, the validation function and the two-way error list are
            // attributes, and the visible content is a nested fragment.
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "Model", viewModel.MicrosoftPermissions);
            // MudForm calls this delegate with a value and a property name. ValidateMSPermissions
            // ignores both and checks the whole model.
            builder.AddAttribute(2, "Validation", new Func<object, string, IEnumerable<string>>(ValidateMSPermissions));
            builder.AddAttribute(3, "Errors", _errors);
            // Stores the form's latest error list. The component then re-renders, and
            // BuildPermissions prints each message.
            builder.AddAttribute(4, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, errors => _errors = errors));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFormContent);
            // Keeps a reference to the rendered MudForm in FormRef so OnAfterRenderAsync can call
            // Validate on it.
            builder.AddComponentReferenceCapture(6, component => FormRef = (MudForm)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the permission list in a padded MudPaper.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Class", "pa-4");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPermissions);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the whole permission list in display order: title, optional consent alert, then
        /// the Files, Contacts, Calendar and Email sections, with two blocks shown only to users
        /// who pass an authorization policy. Sequence numbers are fixed literals, and each helper
        /// call takes a single number because it opens its own region.
        /// </summary>
        private void BuildPermissions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SettingsTitle>(0);
            builder.AddAttribute(1, "Title", Resources.Strings.MicrosoftPermissions + " - " + Resources.Strings.EntraAdminRequired);
            builder.AddAttribute(2, "Icon", MonitorIcon);
            builder.CloseComponent();

            // The alert is rendered only while the view model reports that consent is still
            // needed.
            if (viewModel.ConsentRequired)
            {
                builder.OpenComponent<MudAlert>(3);
                builder.AddAttribute(4, "Severity", Severity.Error);
                builder.AddAttribute(5, "Variant", Variant.Outlined);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert =>
                {
                    // The app name is formatted into the first message part. A break tag separates
                    // it from the second part.
                    alert.AddContent(0, string.Format(Resources.Strings.ConsentRequiredMessagePartial, Resources.Strings.AppName));
                    alert.AddMarkupContent(1, "<br>");
                    alert.AddContent(2, Resources.Strings.ConsentRequiredMessagePart2);
                }));
                builder.CloseComponent();
            }

            RenderSectionHeader(builder, 7, $"{Resources.Strings.Files} - {Resources.Strings.Required}");

            // Every message uses the same sequence numbers, 8 to 10. That is allowed for repeated
            // loop output, and it lets the diff line up each pass through the loop.
            foreach (string error in _errors)
            {
                builder.OpenComponent<MudText>(8);
                builder.AddAttribute(9, "Color", Color.Error);
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, error)));
                builder.CloseComponent();
            }

            // Only the three Files switches pass a valueFor expression. PermissionSwitch therefore
            // sets For and an empty Label only on these switches, which ties them to the model
            // properties the form validates.
            RenderRow(builder, 11, Resources.Strings.FilesReadWriteAll, PermissionSwitch(
                viewModel.MicrosoftPermissions.FilesReadWriteAll,
                value => viewModel.MicrosoftPermissions.FilesReadWriteAll = value,
                () => viewModel.MicrosoftPermissions.FilesReadWriteAll));
            RenderDescription(builder, 12, Resources.Strings.FilesReadWriteAllDescription);

            RenderRow(builder, 13, Resources.Strings.FilesReadAll, PermissionSwitch(
                viewModel.MicrosoftPermissions.FilesReadAll,
                value => viewModel.MicrosoftPermissions.FilesReadAll = value,
                () => viewModel.MicrosoftPermissions.FilesReadAll));
            RenderDescription(builder, 14, Resources.Strings.FilesReadAllDescription);

            RenderRow(builder, 15, Resources.Strings.SitesSelected, PermissionSwitch(
                viewModel.MicrosoftPermissions.SitesSelected,
                value => viewModel.MicrosoftPermissions.SitesSelected = value,
                () => viewModel.MicrosoftPermissions.SitesSelected));
            RenderDescription(builder, 16, Resources.Strings.SitesSelectedDescription);

            RenderSectionHeader(builder, 17, Resources.Strings.Contacts);
            // User.Read.All has no switch. The trailing slot shows fixed "Required" text, so this
            // permission cannot be turned off here.
            RenderRow(builder, 18, Resources.Strings.UserReadAll, required =>
            {
                required.OpenComponent<MudText>(0);
                required.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, Resources.Strings.Required)));
                required.CloseComponent();
            });
            RenderDescription(builder, 19, Resources.Strings.UserReadAllDescription);

            // BuildGroupContacts renders only when the current user passes the "GroupContacts"
            // policy. The authentication state passed in is not used.
            builder.OpenComponent<AuthorizeView>(20);
            builder.AddAttribute(21, "Policy", "GroupContacts");
            builder.AddAttribute(22, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildGroupContacts));
            builder.CloseComponent();

            RenderSectionHeader(builder, 23, Resources.Strings.Calendar);
            // Calendar and Mail switches pass no valueFor, so they carry no For expression.
            RenderRow(builder, 24, Resources.Strings.CalendarsRead, PermissionSwitch(
                viewModel.MicrosoftPermissions.CalendarsRead,
                value => viewModel.MicrosoftPermissions.CalendarsRead = value));
            RenderDescription(builder, 25, Resources.Strings.CalendarsReadDescription);

            RenderSectionHeader(builder, 26, Resources.Strings.Email);
            RenderRow(builder, 27, Resources.Strings.MailRead, PermissionSwitch(
                viewModel.MicrosoftPermissions.MailRead,
                value => viewModel.MicrosoftPermissions.MailRead = value));
            RenderDescription(builder, 28, Resources.Strings.MailReadDescription);

            // The group settings section appears only for users who pass the "GroupSettings"
            // policy.
            builder.OpenComponent<AuthorizeView>(29);
            builder.AddAttribute(30, "Policy", "GroupSettings");
            builder.AddAttribute(31, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildGroupSettings));
            builder.CloseComponent();
        }

        private void BuildGroupContacts(RenderTreeBuilder builder)
        {
            RenderRow(builder, 0, Resources.Strings.GroupMemberReadAll, BuildGroupMemberScope);
            RenderDescription(builder, 1, Resources.Strings.GroupMemberReadAllDescription);
        }

        /// <summary>
        /// The scope choice is a boolean select rather than a switch. For example, choosing
        /// "Application" stores false in GroupMemberReadAll and choosing "Delegated" stores true.
        /// </summary>
        private void BuildGroupMemberScope(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", true);
            builder.AddAttribute(2, "Justify", Justify.FlexEnd);
            builder.AddAttribute(3, "AlignItems", AlignItems.Center);
            builder.AddAttribute(4, "Spacing", 1);
            // Caps the select-and-help group at 200px so it stays compact at the right end of the
            // row.
            builder.AddAttribute(5, "Style", "max-width: 200px;");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudSelect<bool>>(0);
                stack.AddAttribute(1, "Label", Resources.Strings.Scope);
                stack.AddAttribute(2, "Variant", Variant.Outlined);
                stack.AddAttribute(3, "Value", viewModel.MicrosoftPermissions.GroupMemberReadAll);
                stack.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => viewModel.MicrosoftPermissions.GroupMemberReadAll = value));
                stack.AddAttribute(5, "ChildContent", (RenderFragment)(select =>
                {
                    RenderSelectItem(select, 0, false, Resources.Strings.Application);
                    RenderSelectItem(select, 1, true, Resources.Strings.Delegated);
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudTooltip>(6);
                stack.AddAttribute(7, "Placement", Placement.End);
                stack.AddAttribute(8, "Style", "max-width: 300px");
                // ShowOnClick lets the tooltip open on a click as well as on hover.
                stack.AddAttribute(9, "ShowOnClick", true);
                stack.AddAttribute(10, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(0);
                    tooltip.AddAttribute(1, "Icon", HelpIcon);
                    tooltip.AddAttribute(2, "Size", Size.Medium);
                    tooltip.AddAttribute(3, "Color", Color.Info);
                    tooltip.CloseComponent();
                }));
                stack.AddAttribute(11, "TooltipContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudText>(0);
                    tooltip.AddAttribute(1, "Style", "word-break: break-word");
                    tooltip.AddAttribute(2, "Typo", Typo.body2);
                    tooltip.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, Resources.Strings.GroupMemberReadAllTooltip)));
                    tooltip.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds the group settings section with its own header. It is called only through the
        /// "GroupSettings" AuthorizeView.
        /// </summary>
        private void BuildGroupSettings(RenderTreeBuilder builder)
        {
            RenderSectionHeader(builder, 0, Resources.Strings.GroupSettings);
            RenderRow(builder, 1, Resources.Strings.ApplicationReadAll, PermissionSwitch(
                viewModel.MicrosoftPermissions.ApplicationReadAll,
                value => viewModel.MicrosoftPermissions.ApplicationReadAll = value));
            RenderDescription(builder, 2, Resources.Strings.ApplicationReadAllDescription);
        }

        /// <summary>
        /// Each of these static helpers opens a region at the caller's sequence number, so
        /// numbering inside starts again at 0. Because of that, BuildPermissions can call the same
        /// helper many times, for example at 7, 17 and 23, without the inner frames clashing.
        /// </summary>
        private static void RenderSectionHeader(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Class", "mt-6 mb-3");
            builder.AddAttribute(2, "Typo", Typo.subtitle1);
            builder.AddAttribute(3, "Style", "font-weight:bold;");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void RenderDescription(RenderTreeBuilder builder, int sequence, string description)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.caption);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, description)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Lays out a label on the left and the trailing fragment on the right, spaced apart and
        /// vertically centred.
        /// </summary>
        private static void RenderRow(RenderTreeBuilder builder, int sequence, string label, RenderFragment trailing)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", true);
            builder.AddAttribute(2, "Justify", Justify.SpaceBetween);
            builder.AddAttribute(3, "AlignItems", AlignItems.Center);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudText>(0);
                row.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                row.CloseComponent();
                // The trailing fragment is added as content, so it can be a switch, a select group
                // or plain text.
                row.AddContent(2, trailing);
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void RenderSelectItem(RenderTreeBuilder builder, int sequence, bool value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<bool>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment instead of rendering at once, so it can be passed to RenderRow as the
        /// trailing content. The current value is captured when the fragment is created, and a
        /// change goes to setValue through an EventCallback bound to this component, which triggers
        /// a re-render.
        /// </summary>
        private RenderFragment PermissionSwitch(bool value, Action<bool> setValue, Expression<Func<bool>>? valueFor = null) => builder =>
        {
            builder.OpenComponent<MudSwitch<bool>>(0);
            // The negative right margin pulls the switch toward the row's right edge.
            builder.AddAttribute(1, "Class", "mr-n6");
            builder.AddAttribute(2, "Color", Color.Info);
            if (valueFor != null)
            {
                builder.AddAttribute(3, "For", valueFor);
                builder.AddAttribute(4, "Label", string.Empty);
            }
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.CloseComponent();
        };

        /// <summary>
        /// Returns one error when all three Files flags (FilesReadWriteAll, FilesReadAll and
        /// SitesSelected) are false. If any one of them is true, the list is empty. For example,
        /// turning only SitesSelected on clears the message the next time the form validates.
        /// </summary>
        private IEnumerable<string> ValidateMSPermissions(object obj, string arg)
        {
            List<string> errors = [];

            if (
                !viewModel.MicrosoftPermissions.FilesReadWriteAll 
                && !viewModel.MicrosoftPermissions.FilesReadAll 
                && !viewModel.MicrosoftPermissions.SitesSelected
            )
            {
                errors.Add(Resources.Strings.MicrosoftFilesPermissionRequiredError);
            }

            return errors;
        }
    }
}
