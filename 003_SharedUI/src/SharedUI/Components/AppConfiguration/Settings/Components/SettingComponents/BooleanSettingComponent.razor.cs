/*
 * Lays out one labelled on/off switch as a row, with the label at the start and the switch at the
 * end. When Tooltip is non-empty, the label is grouped with a small help icon button whose tooltip
 * shows the text to the right. Otherwise the label and switch sit directly in the row. AddLabel
 * and AddSwitch serve both layouts and wrap their output in regions, so each can be emitted from
 * more than one place. A change on the switch runs through the Checked setter, which reports the
 * new value to the parent through CheckedChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents
{
    public class BooleanSettingComponent : NowComponent
    {
        /// <summary>
        /// SVG path markup used as the icon of the help button.
        /// </summary>
        private const string HelpIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 18h2v-2h-2v2zm1-16C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm0-14c-2.21 0-4 1.79-4 4h2c0-1.1.9-2 2-2s2 .9 2 2c0 2-3 1.75-3 5h2c0-2.25 3-2.5 3-5 0-2.21-1.79-4-4-4z\"/>";

        /// <summary>
        /// Backing field for Checked, compared in the setter so CheckedChanged fires only when the
        /// value actually differs.
        /// </summary>
        private bool isChecked;

        /// <summary>
        /// A unique id for the control that can be optionally set by the consumer for external association.
        /// </summary>
        [Parameter]
        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// The setting key is used as an identifier for tracking the component.
        /// </summary>
        [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;
        /// <summary>
        /// This is the text that will appear as the label for the associated switch.
        /// </summary>
        [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;
        /// <summary>
        /// This is the tooltip to be used on the associated switch.
        /// </summary>
        [Parameter] public string Tooltip { get; set; } = string.Empty;
        /// <summary>
        /// Disables the switch and is also passed to the label's style helper, so both reflect the
        /// same state.
        /// </summary>
        [Parameter] public bool Disabled { get; set; }
        /// <summary>
        /// Used for two-way data binding.
        /// </summary>
        [Parameter]
        public bool Checked
        {
            get => isChecked;
            set
            {
                // Ignores writes of the current value, so a parent passing the same value back
                // does not raise CheckedChanged again.
                if (isChecked != value)
                {
                    isChecked = value;
                    _ = CheckedChanged.InvokeAsync(isChecked);
                }
            }
        }
        [Parameter] public EventCallback<bool> CheckedChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, nameof(MudStack.Row), true);
            // SpaceBetween pushes the label (or label group) to one edge of the row and the switch
            // to the other.
            builder.AddAttribute(2, nameof(MudStack.Justify), (Justify?)Justify.SpaceBetween);
            builder.AddAttribute(3, nameof(MudStack.AlignItems), (AlignItems?)AlignItems.Center);
            builder.AddAttribute(4, nameof(MudStack.ChildContent), (RenderFragment)(stackBuilder =>
            {
                // A null or empty tooltip selects the plain layout further down.
                if (!string.IsNullOrEmpty(Tooltip))
                {
                    stackBuilder.OpenComponent<MudStack>(5);
                    stackBuilder.AddAttribute(6, nameof(MudStack.Row), true);
                    stackBuilder.AddAttribute(7, nameof(MudStack.AlignItems), (AlignItems?)AlignItems.Center);
                    // Spacing 1 keeps the label and help icon close together inside the label
                    // group.
                    stackBuilder.AddAttribute(8, nameof(MudStack.Spacing), 1);
                    stackBuilder.AddAttribute(9, nameof(MudStack.ChildContent), (RenderFragment)(labelBuilder =>
                    {
                        // Uses sequence 10 here and 38 in the plain layout, so the renderer treats
                        // the two label positions as different code locations.
                        AddLabel(labelBuilder, 10);

                        // The region opened by AddLabel keeps its inner numbers separate, so this
                        // sibling only needs a higher number than 10 within this fragment.
                        labelBuilder.OpenComponent<MudTooltip>(15);
                        labelBuilder.AddAttribute(16, nameof(MudTooltip.Placement), Placement.Right);
                        labelBuilder.AddAttribute(17, nameof(MudTooltip.Style), "max-width: 200px");
                        // Lets the tooltip open on a click of the icon as well.
                        labelBuilder.AddAttribute(18, nameof(MudTooltip.ShowOnClick), true);
                        labelBuilder.AddAttribute(19, nameof(MudTooltip.ChildContent), (RenderFragment)(iconBuilder =>
                        {
                            iconBuilder.OpenComponent<MudIconButton>(20);
                            iconBuilder.AddAttribute(21, nameof(MudIconButton.Icon), HelpIcon);
                            iconBuilder.AddAttribute(22, nameof(MudIconButton.Size), Size.Small);
                            iconBuilder.AddAttribute(23, nameof(MudIconButton.Color), Color.Info);
                            iconBuilder.CloseComponent();
                        }));
                        // The tooltip body allows long words to break, so the text stays inside
                        // the 200px maximum width set above.
                        labelBuilder.AddAttribute(24, nameof(MudTooltip.TooltipContent), (RenderFragment)(contentBuilder =>
                        {
                            contentBuilder.OpenComponent<MudText>(25);
                            contentBuilder.AddAttribute(26, nameof(MudText.Style), "word-break: break-word");
                            contentBuilder.AddAttribute(27, nameof(MudText.Typo), Typo.body2);
                            contentBuilder.AddAttribute(28, nameof(MudText.ChildContent), (RenderFragment)(textBuilder => textBuilder.AddContent(29, Tooltip)));
                            contentBuilder.CloseComponent();
                        }));
                        labelBuilder.CloseComponent();
                    }));
                    stackBuilder.CloseComponent();

                    AddSwitch(stackBuilder, 31);
                    // Returning here stops the plain-layout calls below from adding a second label
                    // and switch.
                    return;
                }

                // Plain layout: the label and switch become direct children of the outer row.
                AddLabel(stackBuilder, 38);
                AddSwitch(stackBuilder, 43);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits the label text inside a region opened at the caller's sequence number, so its
        /// inner numbers 0–3 cannot clash with the caller's own numbering. The text style comes
        /// from SettingsHelper.TextStyle, using the Disabled flag.
        /// </summary>
        private void AddLabel(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, nameof(MudText.Style), SettingsHelper.TextStyle(Disabled));
            builder.AddAttribute(2, nameof(MudText.ChildContent), (RenderFragment)(textBuilder => textBuilder.AddContent(3, Label)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits the MudSwitch inside its own region at the caller's sequence number. The switch
        /// shows Checked as its value, and its ValueChanged writes back through the Checked setter.
        /// </summary>
        private void AddSwitch(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSwitch<bool>>(0);
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "Class", "mr-n6");
            builder.AddAttribute(3, "Color", Color.Info);
            builder.AddAttribute(4, "Disabled", Disabled);
            builder.AddAttribute(5, "Value", Checked);
            // Sending the switch's change through the Checked setter applies the equality guard
            // and then notifies the parent.
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Checked = value));
            builder.CloseComponent();
            builder.CloseRegion();
        }
		
		protected override void OnInitialized()
		{
			// Uses the setting key as the last tracking segment, so each switch is tracked under
			// its own key.
			InitializeTracking("settings", "components", "settingComponents", "booleanComponent", Key);
		}
    }
}
