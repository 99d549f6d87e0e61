/*
 * Renders an outlined MudBlazor dropdown of media profile names, built by hand in BuildRenderTree.
 * ForActiveCall chooses between listing all profiles or only those available during a call. When
 * the user picks a profile, OnValueChanged stores the name locally, runs the view model's
 * selection command, and then reports the name to the parent through the two-way binding callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using Selrodex.UnifiedClient.Resources;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class MediaProfileSelect : NowComponent
    {
        [Inject] IMediaProfilesViewModel mediaProfilesViewModel { get; set; }

        /// <summary>
        /// Defaults to "Auto" when the parent binds nothing; the value is passed to the select
        /// without checking that any listed profile has that name.
        /// </summary>
        [Parameter] public string SelectedMediaProfileName { get; set; } = "Auto";

        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool ForActiveCall { get; set; }
        [Parameter] public EventCallback<string> SelectedMediaProfileNameChanged { get; set; }
        /// <summary>
        /// Read on every render, so changing ForActiveCall swaps the item list the next time the
        /// component renders.
        /// </summary>
        public IReadOnlyList<MediaProfileDM> MediaProfiles => ForActiveCall
            ? mediaProfilesViewModel.MediaProfilesAvailableInCall
            : mediaProfilesViewModel.MediaProfiles;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddAttribute(1, "id", BuildId(""));
            builder.AddAttribute(2, "Label", Strings.MediaProfile);
            builder.AddAttribute(3, "Value", SelectedMediaProfileName);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
            builder.AddAttribute(5, "Variant", Variant.Outlined);
            builder.AddAttribute(6, "Disabled", Disabled);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                foreach (var mediaProfile in MediaProfiles)
                {
                    // Sequence numbers stay constant across loop iterations, as the render tree
                    // diffing expects; each item uses the profile name as both its value and its
                    // visible text.
                    itemsBuilder.OpenComponent<MudSelectItem<string>>(8);
                    itemsBuilder.AddAttribute(9, "Value", mediaProfile.Name);
                    itemsBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(11, mediaProfile.Name);
                    }));
                    itemsBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", new[] { "mediaProfileSelect" });
        }

        async Task OnValueChanged(string value)
        {
            // Stores the name locally first so the select keeps showing the pick even if the
            // parent doesn't bind back; the view model command runs before the parent callback is
            // awaited.
            SelectedMediaProfileName = value;
            mediaProfilesViewModel.SetSelectedProfileNameCommand.Execute(value);
            await SelectedMediaProfileNameChanged.InvokeAsync(value);
        }
    }
}
