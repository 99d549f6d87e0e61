/*
 * Renders a clickable card for one knowledge collection by building the Blazor render tree by hand
 * rather than from markup. BuildRenderTree wraps a MudCard in an anchor, and the card body is a
 * row split into a summary (thumbnail, name, last-updated text, counts) on the left and an actions
 * area (active-call icon, author) on the right. The counts line comes from an AuthorizeView, so
 * only users who pass the "UploadFilesVideoRecording" policy also see the video count. The author
 * area changes shape with LayoutViewModel.IsMobile. A click either raises OnClicked with the
 * collection or, when no handler is bound, navigates to the collection's page.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
    /// <summary>
    /// Small card that represents a Knowledge Collection.
    /// </summary>
    public class KnowledgeCollectionCard : NowComponent
    {
        #region Parameters
        /// <summary>
        /// The <see cref="KnowledgeCollectionDM"/> this card represents.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public KnowledgeCollectionDM CollectionDM { get; set; } = new();

        /// <summary>
        /// If <c>true</c>, shows the collection author's name and avatar.
        /// </summary>
        [Parameter]
        public bool ShowAuthor { get; set; } = true;

        /// <summary>
        /// If <c>true</c>, the card is highlighted to give the user an indication that is has been selected.
        /// </summary>
        [Parameter]
        public bool IsSelected { get; set; }

        /// <summary>
        /// The contact of the collection's author. Can be null.
        /// </summary>
        [Parameter]
        public ContactDM? AuthorContact { get; set; }

        /// <summary>
        /// An eventcallback for when the card is clicked. An example could be updating a collection viewer as the user browses collections.
        /// If this callback delegate is null, the card will itself navigate to the collection detail page when clicked.
        /// </summary>
        [Parameter]
        public EventCallback<KnowledgeCollectionDM> OnClicked { get; set; }

        /// <summary>
        /// The a value indicating if the collection is part of a currently active call.
        /// </summary>
        [Parameter]
        public bool IsActiveCall { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Used only by HandleClickEvent, and only when the parent has bound no OnClicked handler.
        /// </summary>
        [Inject]
        private NavigationManager navMan { get; set; }

        private string noLeftRightPadding = string.Empty;

        /// <summary>
        /// Keeps each text line on a single line and cuts overflow with an ellipsis. It only
        /// truncates because the parent stacks set overflow hidden and min-width 0.
        /// </summary>
        private string cardContentStyle = "white-space: nowrap; overflow: hidden; text-overflow: ellipsis;";

        /// <summary>
        /// Passed as both width and height, so the thumbnail is a 90 by 90 square.
        /// </summary>
        private int avatarDimension = 90;
        /// <summary>
        /// CSS border-radius lists corners as top-left, top-right, bottom-right, bottom-left, so
        /// only the two left corners are rounded to match the card edge the thumbnail sits against.
        /// </summary>
        private string cardBorderStyle => $"border-radius: {KnowledgeCollectionStyles.CardBorderRadius} 0px 0px {KnowledgeCollectionStyles.CardBorderRadius};";

        /// <summary>
        /// For a collection with 3 images and 2 calls this yields "3 Images | 2 Calls", using the
        /// localized labels from the resources.
        /// </summary>
        private string InfoText => $"{CollectionDM.Images.Count} {Resources.Strings.Images} | {CollectionDM.Calls.Count} {Resources.Strings.Calls}";

        /// <summary>
        /// Same as InfoText with a third segment for the video recording count; shown only to users
        /// who pass the AuthorizeView policy.
        /// </summary>
        private string InfoTextWithVideos => $"{CollectionDM.Images.Count} {Resources.Strings.Images} | {CollectionDM.Calls.Count} {Resources.Strings.Calls} | {CollectionDM?.VideoRecordings.Count} {Resources.Strings.Videos}";

        /// <summary>
        /// Raw SVG path markup handed to MudIcon as its Icon, drawn only while IsActiveCall is
        /// true.
        /// </summary>
        private const string ActiveCallIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";
        #endregion

        #region Initialization
        /// <summary>
        /// Runs once before the first render. The ids from BuildId and the IsMobile check in
        /// RenderCardActions are used during rendering, after this setup.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("collection", "card");
            StartProcessingBreakpointChanges();
        }

        /// <summary>
        /// Declared with new, so it hides the base Dispose rather than overriding it; a call
        /// through a base-typed reference goes straight to the base method. It adds nothing beyond
        /// calling base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match the same element across
        /// renders. Each RenderFragment gets its own builder scope, so numbering may restart at 0
        /// inside each fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "style", "cursor:pointer;");
            // The whole anchor is the click target. Creating the callback with this as receiver
            // makes the component re-render after HandleClickEvent completes.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickEvent));
            builder.OpenComponent<MudCard>(3);
            builder.AddComponentParameter(4, "Elevation", 0);
            // IsSelected picks both the highlight class and the inline style, so a selected card
            // is redrawn whenever the parent changes that flag.
            builder.AddComponentParameter(5, "Class", "border rounded-lg " + KnowledgeCollectionStyles.CollectionHighlightClass(IsSelected));
            builder.AddComponentParameter(6, "Style", KnowledgeCollectionStyles.CollectionHighlightStyle(IsSelected));
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderCardContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The inner row uses SpaceBetween, which pushes the summary to the left edge and the
        /// actions to the right edge.
        /// </summary>
        private void RenderCardContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCardContent>(0);
            builder.AddComponentParameter(1, "Class", "pa-0 d-flex flex-grow-1");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(0);
                content.AddComponentParameter(1, "Row", true);
                content.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
                content.AddComponentParameter(3, "Justify", (Justify?)Justify.SpaceBetween);
                content.AddComponentParameter(4, "Style", "flex-grow: 1; width: 100%");
                content.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
                {
                    // Both helpers write into the same row builder, so their sequence numbers must
                    // not overlap. The summary uses 0 to 4 and the actions start at 10.
                    RenderCollectionSummary(row);
                    RenderCardActions(row);
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderCollectionSummary(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            // min-width 0 lets this flex item shrink below its content width; without it the
            // ellipsis in cardContentStyle would never apply and long names would widen the card.
            builder.AddComponentParameter(3, "Style", "min-width: 0; overflow: hidden");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(summary =>
            {
                summary.OpenComponent<KnowledgeCollectionThumbnail>(0);
                summary.AddComponentParameter(1, "CollectionId", CollectionDM.Id);
                // Uses the id of the first SharePoint item, or an empty string when the collection
                // has none.
                summary.AddComponentParameter(2, "ItemId", CollectionDM.SharePointItems.Any() ? CollectionDM.SharePointItems.First().Id : string.Empty);
                summary.AddComponentParameter(3, "Width", avatarDimension);
                summary.AddComponentParameter(4, "Height", avatarDimension);
                summary.AddComponentParameter(5, "Style", cardBorderStyle);
                summary.CloseComponent();

                summary.OpenComponent<MudStack>(6);
                summary.AddComponentParameter(7, "Spacing", 1);
                summary.AddComponentParameter(8, "Style", "flex-grow: 1; overflow: hidden");
                summary.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderCollectionText);
                summary.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderCollectionText(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "id", BuildId("collectionName"));
            builder.AddComponentParameter(2, "Typo", Typo.body1);
            builder.AddComponentParameter(3, "Style", "font-weight: 500; " + cardContentStyle);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, CollectionDM.Name)));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Typo", Typo.body2);
            builder.AddComponentParameter(7, "Style", cardContentStyle);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, CollectionDM.LastUpdatedText)));
            builder.CloseComponent();

            // AuthorizeView evaluates the policy and renders exactly one of the two fragments
            // below.
            builder.OpenComponent<AuthorizeView>(9);
            builder.AddComponentParameter(10, "Policy", "UploadFilesVideoRecording");
            // The outer lambda receives the AuthenticationState, which is ignored, and returns the
            // fragment that writes the chosen info string.
            builder.AddComponentParameter(11, "Authorized", (RenderFragment<AuthenticationState>)(context => info => RenderInfoText(info, InfoTextWithVideos)));
            builder.AddComponentParameter(12, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => info => RenderInfoText(info, InfoText)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared by both authorization branches so the counts line has identical styling whichever
        /// text is shown.
        /// </summary>
        private void RenderInfoText(RenderTreeBuilder builder, string info)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "Style", cardContentStyle);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, info)));
            builder.CloseComponent();
        }

        private void RenderCardActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(10);
            builder.AddComponentParameter(11, "Row", true);
            builder.AddComponentParameter(12, "Class", "pr-3");
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(actions =>
            {
                // The active-call icon is placed before the author so it sits to its left in the
                // row.
                if (IsActiveCall)
                {
                    actions.OpenComponent<MudIcon>(0);
                    actions.AddComponentParameter(1, "Icon", ActiveCallIcon);
                    actions.AddComponentParameter(2, "Color", Color.Info);
                    actions.AddComponentParameter(3, "Size", Size.Large);
                    actions.CloseComponent();
                }

                if (ShowAuthor)
                {
                    // On mobile only the avatar is shown to save width. Otherwise a fixed 170px
                    // row holds the avatar and the author's name.
                    if (LayoutViewModel.IsMobile)
                    {
                        actions.OpenComponent<NOWAvatar>(4);
                        actions.AddComponentParameter(5, "Contact", AuthorContact);
                        actions.AddComponentParameter(6, "Placeholder", CollectionDM.Author);
                        actions.CloseComponent();
                    }
                    else
                    {
                        actions.OpenComponent<MudStack>(7);
                        actions.AddComponentParameter(8, "Row", true);
                        actions.AddComponentParameter(9, "Spacing", 2);
                        actions.AddComponentParameter(10, "Style", "width:170px");
                        actions.AddComponentParameter(11, "AlignItems", (AlignItems?)AlignItems.Center);
                        actions.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderAuthor);
                        actions.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The avatar gets CollectionDM.Author as its placeholder, for use when AuthorContact is
        /// null.
        /// </summary>
        private void RenderAuthor(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NOWAvatar>(0);
            builder.AddComponentParameter(1, "Contact", AuthorContact);
            builder.AddComponentParameter(2, "Placeholder", CollectionDM.Author);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(3);
            builder.AddComponentParameter(4, "id", BuildId("name"));
            builder.AddComponentParameter(5, "Class", "text-truncate");
            builder.AddComponentParameter(6, "Typo", Typo.subtitle2);
            // Shows the contact's name when AuthorContact is set, else falls back to the plain
            // Author string stored on the collection.
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, AuthorContact != null ? AuthorContact.Name : CollectionDM.Author)));
            builder.CloseComponent();
        }
        #endregion

        private async Task HandleClickEvent()
        {
            // HasDelegate is true only when the parent bound OnClicked; in that case the parent
            // decides what happens and no navigation occurs.
            if (OnClicked.HasDelegate)
            {
                await OnClicked.InvokeAsync(CollectionDM);
            }
            else
            {
                // For a collection whose Id is 42 this navigates to "/collections/42".
                navMan.NavigateTo($"/collections/{CollectionDM.Id}");
            }
        }
    }
}
