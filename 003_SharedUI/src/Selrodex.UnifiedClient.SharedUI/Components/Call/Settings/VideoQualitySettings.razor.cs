/*
 * Renders a call-settings panel with four parts: a media profile picker for the active call, the
 * selected profile's maximum resolution, frame rate and bit rate, and live statistics for each
 * outgoing video stream. The markup is built by hand in BuildRenderTree from MudBlazor components.
 * All values come from the injected view model. When the picker reports a new profile name, the
 * name goes to the view model's apply command, and the shown name and limits are read back from
 * the view model rather than kept locally. The maximum values are read through private properties
 * over the selected profile's video constraints, and a zero or null value shows the localized Auto
 * text.
 */
#nullable disable

using System;
using System.Linq;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Settings
{
    /// <summary>
    /// Component that draws the panel; it hides the base Dispose with its own Dispose and lists
    /// IDisposable again.
    /// </summary>
    public class VideoQualitySettings : NowComponent, IDisposable
    {
        /// <summary>
        /// The only source of data for the panel; it is read again on every render, with nothing
        /// cached in the component.
        /// </summary>
        [Inject] private IVideoQualitySettingsViewModel videoQualitySettingsViewModel { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The root paper holds everything else through its ChildContent fragment, and the
            // fragment is rebuilt on each render from the current view model state.
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "px-4");
            builder.AddComponentParameter(2, "Elevation", 0);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudStack>(4);
                paper.AddComponentParameter(5, "Class", "mt-4");
                paper.AddComponentParameter(6, "Spacing", 1);
                paper.AddAttribute(7, "ChildContent", (RenderFragment)(profileStack =>
                {
                    // The picker gets the current name and a change callback, the usual Blazor
                    // pairing for two-way binding; the picker does not update this component's
                    // state itself.
                    profileStack.OpenComponent<MediaProfileSelect>(8);
                    profileStack.AddComponentParameter(9, "SelectedMediaProfileName", videoQualitySettingsViewModel.SelectedMediaProfileName);
                    // The callback is created with this component as receiver and routes the
                    // chosen name to OnSelectedMediaProfileNameChanged.
                    profileStack.AddComponentParameter(10, "SelectedMediaProfileNameChanged", EventCallback.Factory.Create<string>(this, new Func<string, Task>(OnSelectedMediaProfileNameChanged)));
                    profileStack.AddComponentParameter(11, "ForActiveCall", true);
                    profileStack.CloseComponent();
                }));
                paper.CloseComponent();
                // The whitespace markup entries keep the spacing that the original markup had
                // between sibling elements; they carry no content.
                paper.AddMarkupContent(12, "\r\n\r\n    ");

                paper.OpenComponent<MudText>(13);
                paper.AddComponentParameter(14, "Class", "my-6");
                paper.AddComponentParameter(15, "Typo", Typo.subtitle1);
                paper.AddComponentParameter(16, "Style", "font-weight:bold;");
                paper.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, Strings.MediaConfiguration)));
                paper.CloseComponent();
                paper.AddMarkupContent(19, "\r\n    ");

                paper.OpenComponent<MudStack>(20);
                paper.AddAttribute(21, "ChildContent", (RenderFragment)(configStack =>
                {
                    configStack.OpenComponent<MudStack>(22);
                    configStack.AddComponentParameter(23, "Row", true);
                    configStack.AddComponentParameter(24, "Justify", Justify.SpaceBetween);
                    configStack.AddAttribute(25, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<MudText>(26);
                        row.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, Strings.MaximumResolution)));
                        row.CloseComponent();
                        row.AddMarkupContent(29, "\r\n            ");
                        row.OpenComponent<MudText>(30);
                        // The value comes from SelectedMaxResolutionText, which derives it from
                        // the FrameHeight maximum of the selected profile.
                        row.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, SelectedMaxResolutionText())));
                        row.CloseComponent();
                    }));
                    configStack.CloseComponent();
                    configStack.AddMarkupContent(33, "\r\n        ");

                    configStack.OpenComponent<MudStack>(34);
                    configStack.AddComponentParameter(35, "Row", true);
                    configStack.AddComponentParameter(36, "Justify", Justify.SpaceBetween);
                    configStack.AddAttribute(37, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<MudText>(38);
                        row.AddAttribute(39, "ChildContent", (RenderFragment)(text => text.AddContent(40, Strings.MaximumFrameRate)));
                        row.CloseComponent();
                        row.AddMarkupContent(41, "\r\n            ");
                        row.OpenComponent<MudText>(42);
                        row.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, SelectedMaxFrameRateText())));
                        row.CloseComponent();
                    }));
                    configStack.CloseComponent();
                    configStack.AddMarkupContent(45, "\r\n        ");

                    configStack.OpenComponent<MudStack>(46);
                    configStack.AddComponentParameter(47, "Row", true);
                    configStack.AddComponentParameter(48, "Justify", Justify.SpaceBetween);
                    configStack.AddAttribute(49, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<MudText>(50);
                        row.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, Strings.MaximumBitRate)));
                        row.CloseComponent();
                        row.AddMarkupContent(53, "\r\n            ");
                        row.OpenComponent<MudText>(54);
                        // The value is derived from the Bitrate maximum already divided by 1000,
                        // so it is shown in kbps.
                        row.AddAttribute(55, "ChildContent", (RenderFragment)(text => text.AddContent(56, SelectedMaxBitRateText())));
                        row.CloseComponent();
                    }));
                    configStack.CloseComponent();
                }));
                paper.CloseComponent();
                paper.AddMarkupContent(57, "\r\n\r\n    ");

                paper.OpenComponent<MudText>(58);
                paper.AddComponentParameter(59, "Class", "my-6");
                paper.AddComponentParameter(60, "Typo", Typo.subtitle1);
                paper.AddComponentParameter(61, "Style", "font-weight:bold;");
                paper.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, Strings.LiveVideoStatistics)));
                paper.CloseComponent();

                // An empty sequence takes the else branch and shows the not-available text instead
                // of any stats rows.
                if (videoQualitySettingsViewModel.OutgoingVideoMediaStats.Count() > 0)
                {
                    // Each stats entry gets its own stack. Sequence numbers 64 to 100 repeat on
                    // every pass, which Blazor allows inside a loop, and with no key set the rows
                    // are matched to the previous render by position.
                    foreach (OutgoingVideoMediaStats outgoingVideoMediaStats in videoQualitySettingsViewModel.OutgoingVideoMediaStats)
                    {
                        paper.OpenComponent<MudStack>(64);
                        paper.AddAttribute(65, "ChildContent", (RenderFragment)(statsStack =>
                        {
                            statsStack.OpenComponent<MudStack>(66);
                            statsStack.AddComponentParameter(67, "Row", true);
                            statsStack.AddComponentParameter(68, "Justify", Justify.SpaceBetween);
                            statsStack.AddAttribute(69, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<MudText>(70);
                                row.AddAttribute(71, "ChildContent", (RenderFragment)(text => text.AddContent(72, Strings.Resolution)));
                                row.CloseComponent();
                                row.AddMarkupContent(73, "\r\n                    ");
                                row.OpenComponent<MudText>(74);
                                // The loop variable is captured by the lambda, and since C# 5 a
                                // foreach variable is fresh on each pass, so each stack shows its
                                // own entry.
                                row.AddAttribute(75, "ChildContent", (RenderFragment)(text => text.AddContent(76, LiveResolutionText(outgoingVideoMediaStats))));
                                row.CloseComponent();
                            }));
                            statsStack.CloseComponent();
                            statsStack.AddMarkupContent(77, "\r\n                ");

                            statsStack.OpenComponent<MudStack>(78);
                            statsStack.AddComponentParameter(79, "Row", true);
                            statsStack.AddComponentParameter(80, "Justify", Justify.SpaceBetween);
                            statsStack.AddAttribute(81, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<MudText>(82);
                                row.AddAttribute(83, "ChildContent", (RenderFragment)(text => text.AddContent(84, Strings.FrameRate)));
                                row.CloseComponent();
                                row.AddMarkupContent(85, "\r\n                    ");
                                row.OpenComponent<MudText>(86);
                                row.AddAttribute(87, "ChildContent", (RenderFragment)(text => text.AddContent(88, LiveFrameRateText(outgoingVideoMediaStats))));
                                row.CloseComponent();
                            }));
                            statsStack.CloseComponent();
                            statsStack.AddMarkupContent(89, "\r\n                ");

                            statsStack.OpenComponent<MudStack>(90);
                            statsStack.AddComponentParameter(91, "Row", true);
                            statsStack.AddComponentParameter(92, "Justify", Justify.SpaceBetween);
                            statsStack.AddAttribute(93, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<MudText>(94);
                                row.AddAttribute(95, "ChildContent", (RenderFragment)(text => text.AddContent(96, Strings.BitRate)));
                                row.CloseComponent();
                                row.AddMarkupContent(97, "\r\n                    ");
                                row.OpenComponent<MudText>(98);
                                row.AddAttribute(99, "ChildContent", (RenderFragment)(text => text.AddContent(100, LiveBitRateText(outgoingVideoMediaStats))));
                                row.CloseComponent();
                            }));
                            statsStack.CloseComponent();
                        }));
                        paper.CloseComponent();
                    }
                }
                else
                {
                    // Sequence numbers 101 to 104 are separate from those in the loop, so the two
                    // branches never share tree positions.
                    paper.OpenComponent<MudText>(101);
                    paper.AddComponentParameter(102, "Typo", Typo.body2);
                    paper.AddAttribute(103, "ChildContent", (RenderFragment)(text => text.AddContent(104, Strings.VideoStatisticsNotAvailable)));
                    paper.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Registers tracking under three path segments and hands the view model to the base
        /// class's SetBindingContext before the first render reads it.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("call", "settings", "videoQualitySettings");
            SetBindingContext(videoQualitySettingsViewModel);
        }

        /// <summary>
        /// The class lists IDisposable again, so calls made through the interface reach this
        /// method, which only forwards to the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Awaits the view model command with the chosen name, so any exception from the command
        /// surfaces through the event callback.
        /// </summary>
        private async Task OnSelectedMediaProfileNameChanged(string value)
        {
            await videoQualitySettingsViewModel.ApplyMediaProfileCommand.ExecuteAsync(value);
        }

        private string LiveResolutionText(OutgoingVideoMediaStats outgoingVideoMediaStats)
        {
            // Joins the sent width and height, e.g. 1280 and 720 give "1280 x 720".
            return outgoingVideoMediaStats.FrameWidthSent + " x " + outgoingVideoMediaStats.FrameHeightSent;
        }

        private string LiveFrameRateText(OutgoingVideoMediaStats outgoingVideoMediaStats)
        {
            // Appends the unit to the sent frame rate as it arrives, e.g. 30 gives "30 fps".
            return outgoingVideoMediaStats.FrameRateSent + " fps";
        }

        private string LiveBitRateText(OutgoingVideoMediaStats outgoingVideoMediaStats)
        {
            // Divides the raw bitrate by 1000 for display in kbps, e.g. 1500000 gives "1500 kbps".
            return (outgoingVideoMediaStats.Bitrate / 1000).ToString() + " kbps";
        }

        private string SelectedMaxResolutionText()
        {
            // Null and zero both mean no limit and show Auto; otherwise the height gets a "p"
            // suffix, e.g. 720 gives "720p". The || test runs before the ternary picks a branch,
            // and a null compared with 0 is simply false.
            return _selectedMaxResolution == 0 || _selectedMaxResolution is null ? Strings.Auto : _selectedMaxResolution + "p";
        }

        private string SelectedMaxFrameRateText()
        {
            // Same rule as the resolution text: null or 0 shows Auto, and e.g. 30 gives "30 fps".
            return _selectedMaxFrameRate == 0 || _selectedMaxFrameRate is null ? Strings.Auto : _selectedMaxFrameRate + " fps";
        }

        private string SelectedMaxBitRateText()
        {
            // The value is already in kbps from the property below, so e.g. 2500 gives "2500
            // kbps"; null or 0 shows Auto.
            return _selectedMaxBitRate == 0 || _selectedMaxBitRate is null ? Strings.Auto : _selectedMaxBitRate + " kbps";
        }

        #region Properties

        /// <summary>
        /// These are computed properties despite their field-style names. Each read goes to the
        /// view model's current constraints, so they always reflect the selected profile, and they
        /// assume SelectedMediaProfileVideoConstraints is set.
        /// </summary>
        private int? _selectedMaxResolution
        {
            // Null-conditional access yields null when the profile has no FrameHeight range, and
            // the display text turns null into Auto.
            get { return videoQualitySettingsViewModel.SelectedMediaProfileVideoConstraints.FrameHeight?.Max; }
        }

        private int? _selectedMaxFrameRate
        {
            // Yields null when the profile has no FrameRate range, and the display text turns that
            // into Auto.
            get { return videoQualitySettingsViewModel.SelectedMediaProfileVideoConstraints.FrameRate?.Max; }
        }

        private int? _selectedMaxBitRate
        {
            // The lifted int? division keeps null as null and truncates, e.g. 2500000 becomes
            // 2500, while any maximum below 1000 becomes 0 and is then shown as Auto.
            get { return videoQualitySettingsViewModel.SelectedMediaProfileVideoConstraints.Bitrate?.Max / 1000; }
        }

        #endregion
    }
}
