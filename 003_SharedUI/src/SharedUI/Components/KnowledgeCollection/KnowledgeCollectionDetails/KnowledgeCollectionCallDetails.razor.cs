/*
 * Renders the details panel for one call in a knowledge collection. It shows the call's length and
 * time span, a summary with links once the call is over, optional end-of-call notes with an edit
 * button, the participants, and thumbnails of the images and video recordings captured during the
 * call. OnParametersSet copies the collection and call parameters into the injected view model on
 * every parameter update. Rendering then reads most of its data and flags back from that view
 * model. OnInitialized registers tracking labels and makes the view model the component's binding
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.SharedUI.Shared;
using MudBlazor;
using EverCodo.ChangesMonitoring;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails
{
    /// <summary>
    /// A component that displays the details of a <see cref="CallDetailsDM"/> in a <see cref="KnowledgeCollectionDM"/>.
    /// </summary>
    public class KnowledgeCollectionCallDetails : NowComponent, IDisposable
    {
        /// <summary>
        /// Each Open/Add call carries a constant sequence number that Blazor uses to match this
        /// render's tree against the previous one, so numbers must stay tied to their source
        /// position. The ones inside the foreach loops and the item template repeat for every item,
        /// which is expected; items are then matched by order because no key is set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // While the view model is busy, or the collection or the view model's current call is
            // missing, only the loader renders and the method returns. Every later step
            // dereferences CurrentKnowledgeCollection and CurrentCallDetails without further null
            // checks, relying on this guard.
            if (viewModel.IsBusy || CurrentKnowledgeCollection == null || CurrentCallDetails == null)
            {
                __builder.OpenComponent<IndeterminateLoader>(0);
                __builder.CloseComponent();
                return;
            }
            __builder.OpenComponent<MudStack>(1);
            __builder.AddComponentParameter(2, "Spacing", 2);
            __builder.AddComponentParameter(3, "Class", "px-4");
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder2)
            {
                __builder2.OpenComponent<MudStack>(5);
                __builder2.AddComponentParameter(6, "Spacing", 0);
                __builder2.AddAttribute(7, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.OpenComponent<MudText>(8);
                    __builder3.AddComponentParameter(9, "Typo", Typo.body2);
                    __builder3.AddAttribute(10, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenElement(11, "b");
                        // The colons are escaped because TimeSpan custom format strings treat
                        // unescaped ':' as invalid; 1 h 5 min 30 s prints "01:05:30". The hh field
                        // holds only the hours part (0–23), so whole days are not shown.
                        __builder4.AddContent(12, CurrentCallDetails.Duration.ToString("hh\\:mm\\:ss"));
                        __builder4.CloseElement();
                        __builder4.AddContent(13, " | ");
                        // The text after the separator is the start-to-end span built by the
                        // Duration property, empty if there is no current call.
                        __builder4.AddContent(14, Duration);
                    }));
                    __builder3.CloseComponent();
                });
                __builder2.CloseComponent();
                // A finished call gets the summary paper and the collection links. During an
                // active call only a note is shown, saying that the summary, recording and
                // transcript become available after the call.
                if (!viewModel.IsActiveCall)
                {
                    __builder2.OpenComponent<MudStack>(15);
                    __builder2.AddComponentParameter(16, "Spacing", 0);
                    __builder2.AddAttribute(17, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                    {
                        __builder3.OpenComponent<Components.CallTranscript.CallSummaryPaper>(18);
                        __builder3.AddComponentParameter(19, "KnowledgeCollectionId", CurrentKnowledgeCollection.Id);
                        __builder3.AddComponentParameter(20, "ServerCallId", CurrentCallDetails.ServerCallId);
                        // The participant ids come from the CallDetails parameter, not from the
                        // view model's current call, and are rebuilt as a new list on every
                        // render.
                        __builder3.AddComponentParameter(21, "ParticipantUserIds", CallParticipantUserIds);
                        __builder3.AddComponentParameter(22, "AllowEditing", true);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(23, "\r\n                ");
                        __builder3.OpenComponent<CollectionCallLinks>(24);
                        __builder3.AddComponentParameter(25, "KnowledgeCollection", CurrentKnowledgeCollection);
                        // CollectionCallLinks gets the CallDetails parameter directly, whereas the
                        // summary above uses the server call id of the view model's current call.
                        __builder3.AddComponentParameter(26, "CallDetails", CallDetails);
                        __builder3.AddComponentParameter(27, "DisplayAvailabilityStatus", true);
                        __builder3.CloseComponent();
                    });
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenComponent<MudText>(28);
                    __builder2.AddComponentParameter(29, "Typo", Typo.body2);
                    __builder2.AddAttribute(30, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                    {
                        __builder3.AddContent(31, Resources.Strings.SummaryRecordingTranscriptAvailablePostCall);
                    });
                    __builder2.CloseComponent();
                }
                // The notes heading, the optional edit button and the notes text appear only when
                // the view model allows showing end-of-call notes.
                if (viewModel.CanShowEndOfCallNotes)
                {
                    __builder2.OpenComponent<MudStack>(32);
                    __builder2.AddComponentParameter(33, "Row", true);
                    __builder2.AddComponentParameter(34, "Justify", (Justify?)Justify.SpaceBetween);
                    __builder2.AddComponentParameter(35, "AlignItems", (AlignItems?)AlignItems.Center);
                    __builder2.AddComponentParameter(36, "Spacing", 1);
                    __builder2.AddAttribute(37, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder3)
                    {
                        __builder3.OpenComponent<MudText>(38);
                        __builder3.AddComponentParameter(39, "Typo", Typo.body2);
                        __builder3.AddComponentParameter(40, "Style", "font-weight: 500");
                        __builder3.AddAttribute(41, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                        {
                            __builder4.AddContent(42, Resources.Strings.CallNotes);
                        });
                        __builder3.CloseComponent();
                        // The edit button is added only when the view model also allows editing,
                        // so notes can be visible but read-only.
                        if (viewModel.CanEditEndOfCallNotes)
                        {
                            __builder3.OpenComponent<MudIconButton>(43);
                            __builder3.AddComponentParameter(44, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            __builder3.AddComponentParameter(45, "Size", Size.Small);
                            // The callback is created with this component as its receiver, so the
                            // click is dispatched through this component before the edit request
                            // goes to the view model.
                            __builder3.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() =>
                            {
                                OpenEditEndOfCallNotesDialog();
                            })));
                            __builder3.CloseComponent();
                        }
                    }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(47, "\r\n            ");
                    // The notes start collapsed to five lines and keep their line breaks and
                    // spacing, because ShowWhiteSpace is true.
                    __builder2.OpenComponent<ExpandableText>(48);
                    __builder2.AddComponentParameter(49, "Text", CurrentCallDetails.EndOfCallNotesDisplayText);
                    __builder2.AddComponentParameter(50, "NumCollapsedLines", 5);
                    __builder2.AddComponentParameter(51, "ShowWhiteSpace", true);
                    __builder2.CloseComponent();
                }
                // MultiExpansion lets several panels stay open together. Each panel below starts
                // expanded, so participants, images and videos are all visible at first.
                __builder2.OpenComponent<MudExpansionPanels>(52);
                __builder2.AddComponentParameter(53, "MultiExpansion", true);
                __builder2.AddComponentParameter(54, "Outlined", false);
                __builder2.AddComponentParameter(55, "Gutters", false);
                __builder2.AddComponentParameter(56, "Elevation", 0);
                __builder2.AddAttribute(57, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
                {
                    __builder3.OpenComponent<MudExpansionPanel>(58);
                    __builder3.AddComponentParameter(59, "Class", "expand-panel-header");
                    __builder3.AddComponentParameter(60, "Expanded", true);
                    __builder3.AddComponentParameter(61, "Gutters", false);
                    __builder3.AddAttribute(62, "TitleContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                    {
                        __builder4.OpenComponent<MudStack>(63);
                        __builder4.AddComponentParameter(64, "Row", true);
                        __builder4.AddComponentParameter(65, "Spacing", 1);
                        __builder4.AddAttribute(66, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder5)
                        {
                            __builder5.OpenComponent<MudIcon>(67);
                            __builder5.AddComponentParameter(68, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(69, "\r\n                        ");
                            __builder5.OpenComponent<MudText>(70);
                            __builder5.AddAttribute(71, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
                            {
                                __builder6.AddContent(72, Resources.Strings.Participants);
                            });
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    });
                    __builder3.AddAttribute(73, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                    {
                        __builder4.OpenComponent<Collection<ContactDM>>(74);
                        // The cast fixes the item type to ContactDM, matching the generic
                        // Collection<ContactDM> component being opened.
                        __builder4.AddComponentParameter(75, "Items", (IEnumerable<ContactDM>)viewModel.CallParticipants);
                        __builder4.AddComponentParameter(76, "Spacing", 0);
                        // The item template is a function from each contact to a fragment. It
                        // draws a small avatar and the contact's name, truncated to fit, in one
                        // row, and passes the contact's user id as the row's id.
                        __builder4.AddAttribute(77, "ItemTemplate", (RenderFragment<ContactDM>)((ContactDM contactdm) => (builder) =>
                        {
                            builder.OpenComponent<MudStack>(78);
                            builder.AddComponentParameter(79, "id", contactdm.UserId);
                            builder.AddComponentParameter(80, "AlignItems", (AlignItems?)AlignItems.Center);
                            builder.AddComponentParameter(81, "Row", true);
                            builder.AddComponentParameter(82, "Spacing", 0);
                            builder.AddAttribute(83, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder builder2)
                            {
                                builder2.OpenComponent<NOWAvatar>(84);
                                builder2.AddComponentParameter(85, "Contact", contactdm);
                                builder2.AddComponentParameter(86, "Size", Size.Small);
                                builder2.CloseComponent();
                                builder2.AddMarkupContent(87, "\r\n                                ");
                                builder2.OpenComponent<MudText>(88);
                                builder2.AddComponentParameter(89, "Typo", Typo.body2);
                                builder2.AddComponentParameter(90, "Class", "pa-2 text-truncate");
                                builder2.AddAttribute(91, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder builder3)
                                {
                                    builder3.AddContent(92, contactdm.Name);
                                }));
                                builder2.CloseComponent();
                            }));
                            builder.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    });
                    __builder3.CloseComponent();
                    // The images panel is added only when the collection reports at least one
                    // image for this call's server id. The thumbnails inside come from the view
                    // model's CallImages list, a separate source.
                    if (CurrentKnowledgeCollection.ImagesForCall(CurrentCallDetails?.ServerCallId ?? "").Any())
                    {
                        __builder3.OpenComponent<MudExpansionPanel>(93);
                        __builder3.AddComponentParameter(94, "Class", "expand-panel-header");
                        __builder3.AddComponentParameter(95, "Expanded", true);
                        __builder3.AddComponentParameter(96, "Gutters", false);
                        __builder3.AddAttribute(97, "TitleContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                        {
                            __builder4.OpenComponent<MudStack>(98);
                            __builder4.AddComponentParameter(99, "Row", true);
                            __builder4.AddComponentParameter(100, "Spacing", 1);
                            __builder4.AddAttribute(101, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder5)
                            {
                                __builder5.OpenComponent<MudIcon>(102);
                                __builder5.AddComponentParameter(103, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>");
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(104, "\r\n                            ");
                                __builder5.OpenComponent<MudText>(105);
                                __builder5.AddAttribute(106, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
                                {
                                    __builder6.AddContent(107, Resources.Strings.ImagesCaptured);
                                });
                                __builder5.CloseComponent();
                            }));
                            __builder4.CloseComponent();
                        });
                        __builder3.AddAttribute(108, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                        {
                            __builder4.OpenComponent<MudStack>(109);
                            __builder4.AddComponentParameter(110, "Row", true);
                            __builder4.AddComponentParameter(111, "Spacing", 1);
                            __builder4.AddComponentParameter(112, "Class", "flex-wrap");
                            __builder4.AddAttribute(113, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder5)
                            {
                                // Each image becomes a div wrapping a rounded 100×100 thumbnail
                                // with a label and a more-options menu. The thumbnail is addressed
                                // by collection id and item id, so it loads its own content.
                                foreach (var imageKnowledgeItemDM in viewModel.CallImages)
                                {
                                    __builder5.OpenElement(114, "div");
                                    __builder5.OpenComponent<KnowledgeCollectionThumbnail>(115);
                                    __builder5.AddComponentParameter(116, "CollectionId", CurrentKnowledgeCollection.Id);
                                    __builder5.AddComponentParameter(117, "ItemId", imageKnowledgeItemDM.Id);
                                    __builder5.AddComponentParameter(118, "Width", 100);
                                    __builder5.AddComponentParameter(119, "Height", 100);
                                    __builder5.AddComponentParameter(120, "ShowMoreMenu", true);
                                    __builder5.AddComponentParameter(121, "ShowLabel", true);
                                    __builder5.AddComponentParameter(122, "Rounded", true);
                                    __builder5.CloseComponent();
                                    __builder5.CloseElement();
                                }
                            }));
                            __builder4.CloseComponent();
                        });
                        __builder3.CloseComponent();
                    }
                    // The videos panel follows the same pattern as the images panel. It appears
                    // only if the collection has video recordings for this call, and it fills from
                    // the view model's CallVideoRecordings.
                    if (CurrentKnowledgeCollection.VideoRecordingsForCall(CurrentCallDetails?.ServerCallId ?? "").Any())
                    {
                        __builder3.OpenComponent<MudExpansionPanel>(123);
                        __builder3.AddComponentParameter(124, "Class", "expand-panel-header");
                        __builder3.AddComponentParameter(125, "Expanded", true);
                        __builder3.AddComponentParameter(126, "Gutters", false);
                        __builder3.AddAttribute(127, "TitleContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                        {
                            __builder4.OpenComponent<MudStack>(128);
                            __builder4.AddComponentParameter(129, "Row", true);
                            __builder4.AddComponentParameter(130, "Spacing", 1);
                            __builder4.AddAttribute(131, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder5)
                            {
                                __builder5.OpenComponent<MudIcon>(132);
                                __builder5.AddComponentParameter(133, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,2C6.48,2,2,6.48,2,12s4.48,10,10,10s10-4.48,10-10S17.52,2,12,2z M9.5,16.5v-9l7,4.5L9.5,16.5z\"/></g>");
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(134, "\r\n                            ");
                                __builder5.OpenComponent<MudText>(135);
                                __builder5.AddAttribute(136, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder6)
                                {
                                    __builder6.AddContent(137, Resources.Strings.VideosCaptured);
                                });
                                __builder5.CloseComponent();
                            }));
                            __builder4.CloseComponent();
                        });
                        __builder3.AddAttribute(138, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder4)
                        {
                            __builder4.OpenComponent<MudStack>(139);
                            __builder4.AddComponentParameter(140, "Row", true);
                            __builder4.AddComponentParameter(141, "Spacing", 1);
                            __builder4.AddComponentParameter(142, "Class", "flex-wrap");
                            __builder4.AddAttribute(143, "ChildContent", (RenderFragment)(delegate(RenderTreeBuilder __builder5)
                            {
                                foreach (var videoRecordingKnowledgeItemDM in viewModel.CallVideoRecordings)
                                {
                                    __builder5.OpenElement(144, "div");
                                    __builder5.OpenComponent<KnowledgeCollectionThumbnail>(145);
                                    __builder5.AddComponentParameter(146, "CollectionId", CurrentKnowledgeCollection.Id);
                                    __builder5.AddComponentParameter(147, "ItemId", videoRecordingKnowledgeItemDM.Id);
                                    __builder5.AddComponentParameter(148, "Width", 100);
                                    __builder5.AddComponentParameter(149, "Height", 100);
                                    __builder5.AddComponentParameter(150, "ShowMoreMenu", true);
                                    __builder5.AddComponentParameter(151, "ShowLabel", true);
                                    __builder5.AddComponentParameter(152, "Rounded", true);
                                    __builder5.CloseComponent();
                                    __builder5.CloseElement();
                                }
                            }));
                            __builder4.CloseComponent();
                        });
                        __builder3.CloseComponent();
                    }
                });
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        
        #nullable enable
        /// <summary>
        /// Filled by dependency injection before OnInitialized runs; the null! initializer only
        /// silences the nullable warning until then.
        /// </summary>
        [Inject]
        private IKnowledgeCollectionCallDetailsViewModel viewModel { get; set; } = null!;

        [Inject]
        private IDrawerManager drawerManager { get; set; } = null!;
        
        /// <summary>
        /// Both parameters are marked EditorRequired, so markup that omits them gets a warning at
        /// build time. OnParametersSet forwards them to the view model.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; } = null!;
        
        [Parameter]
        [EditorRequired]
        public CallDetailsDM CallDetails { get; set; } = null!;
        
        /// <summary>
        /// The current call is read back from the view model rather than from the CallDetails
        /// parameter, which is why the render guard checks it for null.
        /// </summary>
        private CallDetailsDM? CurrentCallDetails => viewModel.CurrentCallDetails;
        
        /// <summary>
        /// The end time is StartTime plus Duration; for example, a 14:00 start with 00:30:00 gives
        /// 14:30. Both times go to DateTimeUtils with the flag true to produce the span text.
        /// </summary>
        private string Duration =>
            CurrentCallDetails == null ? string.Empty :
                DateTimeUtils.GetDateTimeFromStartToEnd(CurrentCallDetails.StartTime, CurrentCallDetails.StartTime.Add(CurrentCallDetails.Duration), true);
        
        /// <summary>
        /// The participant objects are projected to their user ids. A null CallDetails yields an
        /// empty list instead of null.
        /// </summary>
        private List<string> CallParticipantUserIds => CallDetails?.Participants.Select(p => p.UserId).ToList() ?? new List<string>();
        
        /// <summary>
        /// Runs once, before the first OnParametersSet. It sets the tracking labels
        /// collection/details/call and binds the view model before any parameters are pushed into
        /// it.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("collection", "details", "call");
            SetBindingContext(viewModel);
        }
        
        /// <summary>
        /// Disposal is handed to the base component so its cleanup, such as releasing the binding
        /// context, still runs.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
        
        /// <summary>
        /// Runs after initialization and again whenever the parent supplies parameters. Because it
        /// assigns both values to the view model before each render, the render always reads the
        /// latest collection and call.
        /// </summary>
        protected override void OnParametersSet()
        {
            viewModel.CurrentKnowledgeCollection = CurrentKnowledgeCollection;
            viewModel.CurrentCallDetails = CallDetails;
        }

        /// <summary>
        /// Opens nothing itself. It asks the view model, through NotifyShowEndOfCallNotes, to show
        /// the end-of-call notes, and the editing happens wherever that notification is handled.
        /// </summary>
        private void OpenEditEndOfCallNotesDialog()
        {
            viewModel.NotifyShowEndOfCallNotes();
        }
        #nullable disable
    }
}
