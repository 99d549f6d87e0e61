/*
 * Renders the group settings panel: a MudForm around a paper that shows the groups list only when
 * the "GroupSettings" authorization policy passes. No NotAuthorized content is supplied, so users
 * who fail the policy see an empty panel. On initialization the form registers tracking and sets
 * the base app configuration view model as its binding context. The form subscribes to no events,
 * so Dispose only calls the base implementation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Group;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Forms.OrgForms
{
    /// <summary>
    /// Settings form for managing groups.
    /// </summary>
    public class GroupSettings : SettingsForm, IDisposable
    {
        /// <summary>
        /// Gets the base application configuration view model.
        /// </summary>
        [Inject] private IBaseAppConfigurationViewModel viewModel { get; set; }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudPaper>(2);
                formBuilder.AddComponentParameter(3, "Class", "pa-4");
                formBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<AuthorizeView>(5);
                    paperBuilder.AddComponentParameter(6, "Policy", "GroupSettings");
                    // The authentication state passed in as context is not used. The fragment only
                    // places the GroupsList component.
                    paperBuilder.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
                    {
                        authorizedBuilder.OpenComponent<GroupsList>(8);
                        authorizedBuilder.CloseComponent();
                    }));
                    paperBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            // As in the division form, the reference capture follows the attribute and fills
            // FormRef for the base settings form.
            builder.AddComponentReferenceCapture(9, value => FormRef = (MudForm)value);
            builder.CloseComponent();
        }

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            // A synchronous OnInitialized is enough here because nothing needs to be awaited
            // before the first render.
            InitializeTracking("forms", new[] { "groupSettings" });
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
    }
}
