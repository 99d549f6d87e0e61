/*
 * Builds a debug page, open only to authenticated users in the USER role, that exercises
 * annotation operations through an injected view model. The render tree is written by hand: a
 * connection indicator, a set-type picker with a user-id field, controls to create, select and
 * remove a set, a points field for adding a freehand item, a remove-all button, and a nested list
 * of users and their items with delete buttons. The typed inputs live in three private properties
 * (_setType, _userId, _points), while _setId is read live from the view model's current set. Each
 * render re-evaluates the Can* helpers to enable or disable buttons, and every click is forwarded
 * to a view-model method. OnInitialized registers tracking and hands the view model to the base
 * component before anything is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;

using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugPages
{
    /// <summary>
    /// Both Authorize attributes apply together, so a caller must be signed in and also hold the
    /// USER role.
    /// </summary>
    [Authorize]
    [Authorize(Roles = "USER")]
    [Route("/annotationtest")]
    [Layout(typeof(DefaultLayout))]
    public class AnnotationTestPage : NowComponent, IDisposable
    {
        /// <summary>
        /// Injected view model that supplies all displayed data (sets, users, items, connection
        /// state) and performs every action the page triggers.
        /// </summary>
        [Inject]
        IAnnotationTestViewModel viewModel { get; set; }

        /// <summary>
        /// Holds one of four exact strings set by SetButtonText; CanCreateSet and _userIdDisabled
        /// compare against these literals, so the spellings must match.
        /// </summary>
        private string _setType { get; set; } = "Camera";
        /// <summary>
        /// No local copy is kept: each read returns the Id of whatever set the view model holds at
        /// that moment, so selecting or removing a set changes it.
        /// </summary>
        private string _setId { get { return viewModel.Set.Id; } }
        /// <summary>
        /// Raw text of the points field; its format is checked by the view model, not here.
        /// </summary>
        private string _points { get; set; } = string.Empty;
        /// <summary>
        /// Typed by hand or filled by the New GUID button; it keeps its value when the type changes
        /// away from Spotlight.
        /// </summary>
        private string _userId { get; set; } = string.Empty;
        /// <summary>
        /// True for every set type except Spotlight, e.g. Camera gives true (field and GUID button
        /// disabled), Spotlight gives false.
        /// </summary>
        private bool _userIdDisabled { get { return _setType != "Spotlight"; } }

        protected override void OnInitialized()
        {
            // Registers tracking under the area and page names passed here.
            InitializeTracking("debugPages", "annotationTest");

            // Binds the injected view model as this component's binding context through the base
            // class.
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Declared with new, so it hides the base method; because the class re-implements
        /// IDisposable, interface calls land here and are forwarded to base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        #region Rendering

        /// <summary>
        /// Sequence numbers restart at 0 inside each nested RenderFragment, because each fragment
        /// lambda writes its own builder region; within a region they must stay constant for the
        /// same position so the renderer can diff frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", "Annotation Tests");
            builder.CloseComponent();

            // Connection state
            builder.OpenComponent<MudStack>(2);
            // First row: a label plus the connection flag, which CanCreateSet also uses for the
            // Spotlight and SharedScreen types.
            builder.AddComponentParameter(3, "Row", true);
            builder.AddComponentParameter(4, "Spacing", 2);
            builder.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Start);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(0);
                stack.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Is Call Container Connected : ")));
                stack.CloseComponent();

                stack.OpenComponent<MudText>(2);
                // bool.ToString shows "True" or "False", read fresh on every render.
                stack.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, viewModel.IsCallContainerConnected.ToString())));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // Set type and user
            builder.OpenComponent<MudStack>(7);
            // Second row: set-type dropdown, user-id field and GUID generator.
            builder.AddComponentParameter(8, "Row", true);
            builder.AddComponentParameter(9, "Spacing", 2);
            builder.AddComponentParameter(10, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(0);
                stack.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Annotation Set Type")));
                stack.CloseComponent();

                stack.OpenComponent<MudButtonGroup>(2);
                stack.AddComponentParameter(3, "Color", Color.Primary);
                stack.AddComponentParameter(4, "Variant", Variant.Outlined);
                stack.AddComponentParameter(5, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenComponent<MudButton>(0);
                    // The main button only shows the current type; choosing happens in the menu
                    // beside it.
                    group.AddComponentParameter(1, "ChildContent", (RenderFragment)(button => button.AddContent(0, _setType)));
                    group.CloseComponent();

                    group.OpenComponent<MudMenu>(2);
                    group.AddComponentParameter(3, "Icon", Icons.Material.Filled.ArrowDropDown);
                    group.AddComponentParameter(4, "Style", "align-self: auto;");
                    group.AddComponentParameter(5, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.OpenComponent<MudMenuItem>(0);
                        // Each menu item passes an index to SetButtonText; indexes 0 to 3 match
                        // the labels in the order shown, so reordering items means updating the
                        // switch too.
                        menu.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetButtonText(0)));
                        menu.AddComponentParameter(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Camera")));
                        menu.CloseComponent();

                        menu.OpenComponent<MudMenuItem>(3);
                        menu.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetButtonText(1)));
                        menu.AddComponentParameter(5, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Image")));
                        menu.CloseComponent();

                        menu.OpenComponent<MudMenuItem>(6);
                        menu.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetButtonText(2)));
                        menu.AddComponentParameter(8, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Spotlight")));
                        menu.CloseComponent();

                        menu.OpenComponent<MudMenuItem>(9);
                        menu.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetButtonText(3)));
                        menu.AddComponentParameter(11, "ChildContent", (RenderFragment)(item => item.AddContent(0, "SharedScreen")));
                        menu.CloseComponent();
                    }));
                    group.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudTextField<string>>(6);
                stack.AddComponentParameter(7, "Label", "UserId");
                stack.AddComponentParameter(8, "Immediate", true);
                // Evaluated at render time from _setType, so the field's enabled state follows the
                // last chosen type.
                stack.AddComponentParameter(9, "Disabled", _userIdDisabled);
                stack.AddComponentParameter(10, "Value", _userId);
                // With Immediate set, MudBlazor raises ValueChanged as the user types rather than
                // on blur, so _userId and CanCreateSet stay current.
                stack.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _userId = value));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(12);
                stack.AddComponentParameter(13, "Class", "mt-2");
                stack.AddComponentParameter(14, "Variant", Variant.Outlined);
                // Fills the user id with a new random Guid in its default 36-character hyphenated
                // form.
                stack.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _userId = Guid.NewGuid().ToString()));
                stack.AddComponentParameter(16, "Disabled", _userIdDisabled);
                stack.AddComponentParameter(17, "ChildContent", (RenderFragment)(button => button.AddContent(0, "New GUID")));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // Set management
            builder.OpenComponent<MudStack>(12);
            // Third row: create button, set selector and remove button.
            builder.AddComponentParameter(13, "Row", true);
            builder.AddComponentParameter(14, "Spacing", 2);
            builder.AddComponentParameter(15, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(0);
                stack.AddComponentParameter(1, "Class", "mt-2");
                stack.AddComponentParameter(2, "Variant", Variant.Outlined);
                // Sends the current type and user id; _userId is passed even when its field is
                // disabled, so an earlier Spotlight value travels with other types.
                stack.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await viewModel.CreateAnnotationSetAsync(_setType, _userId)));
                // Recomputed on every render from CanCreateSet.
                stack.AddComponentParameter(4, "Disabled", !CanCreateSet());
                stack.AddComponentParameter(5, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Create Annotation Set")));
                stack.CloseComponent();

                stack.OpenComponent<MudButtonGroup>(6);
                stack.AddComponentParameter(7, "Color", Color.Primary);
                stack.AddComponentParameter(8, "Variant", Variant.Outlined);
                stack.AddComponentParameter(9, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenComponent<MudButton>(0);
                    // Shows the currently selected set's id as the selector's label.
                    group.AddComponentParameter(1, "ChildContent", (RenderFragment)(button => button.AddContent(0, _setId)));
                    group.CloseComponent();

                    group.OpenComponent<MudMenu>(2);
                    group.AddComponentParameter(3, "Icon", Icons.Material.Filled.ArrowDropDown);
                    group.AddComponentParameter(4, "Style", "align-self: auto;");
                    group.AddComponentParameter(5, "ChildContent", (RenderFragment)(menu =>
                    {
                        // One menu item per set; the foreach variable is a fresh variable each
                        // iteration, so every item's click handler captures its own set.Id.
                        foreach(var set in viewModel.Sets)
                        {
                            menu.OpenComponent<MudMenuItem>(0);
                            menu.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await viewModel.SelectSetAsync(set.Id)));
                            menu.AddComponentParameter(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, set.Id)));
                            menu.CloseComponent();
                        }
                    }));
                    group.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(10);
                stack.AddComponentParameter(11, "Class", "mt-2");
                stack.AddComponentParameter(12, "Variant", Variant.Outlined);
                // The lambda reads _setId when clicked, so it removes whichever set is current at
                // that moment.
                stack.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await viewModel.RemoveAnnotationSetAsync(_setId)));
                stack.AddComponentParameter(14, "Disabled", !CanRemoveSet());
                stack.AddComponentParameter(15, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Remove Annotation Set")));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // Operations
            builder.OpenComponent<MudText>(17);
            builder.AddComponentParameter(18, "Typo", Typo.h6);
            builder.AddComponentParameter(19, "Class", "mt-3");
            builder.AddComponentParameter(20, "Style", "font-weight:bold;");
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Operations")));
            builder.CloseComponent();

            // Points input consumed by AddPointsAsync and validated by CanAddAnnotationPoints.
            builder.OpenComponent<MudTextField<string>>(22);
            builder.AddComponentParameter(23, "Label", "Annotation Points");
            builder.AddComponentParameter(24, "Immediate", true);
            builder.AddComponentParameter(25, "Value", _points);
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _points = value));
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(27);
            builder.AddComponentParameter(28, "Row", true);
            builder.AddComponentParameter(29, "Spacing", 2);
            builder.AddComponentParameter(30, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(31, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(0);
                stack.AddComponentParameter(1, "Class", "mt-2");
                stack.AddComponentParameter(2, "Variant", Variant.Filled);
                stack.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AddPointsAsync()));
                // Enabled only when the view model accepts the current points text.
                stack.AddComponentParameter(4, "Disabled", !CanAddAnnotationPoints());
                stack.AddComponentParameter(5, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Add Freehand Annotation Item")));
                stack.CloseComponent();

                stack.OpenComponent<MudText>(6);
                stack.AddComponentParameter(7, "Class", "mt-1");
                // Tells the user the expected input, e.g. "1,2 3,4" gives two coordinate pairs.
                stack.AddComponentParameter(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Space separated list of command separated coordinates (ex. 1,2 3,4).")));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(32);
            builder.AddComponentParameter(33, "Class", "my-4");
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(34);
            builder.AddComponentParameter(35, "Variant", Variant.Filled);
            // No Disabled condition: the call goes to the view model whenever clicked.
            builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await RemoveAllItemsAsync()));
            builder.AddComponentParameter(37, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Remove All Annotations")));
            builder.CloseComponent();

            // Users
            builder.OpenComponent<MudText>(38);
            builder.AddComponentParameter(39, "Typo", Typo.h6);
            builder.AddComponentParameter(40, "Class", "mt-5 mb-3");
            builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Users")));
            builder.CloseComponent();

            // Lists the current set's users; EmptyResults is passed for the case of no users.
            builder.OpenComponent<Collection<AnnotationUserDM>>(42);
            builder.AddComponentParameter(43, "Items", (IEnumerable<AnnotationUserDM>)viewModel.Set.Users);
            builder.AddComponentParameter(44, "Spacing", 3);
            builder.AddComponentParameter(45, "EmptyResults", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(0);
                empty.AddComponentParameter(1, "Class", "my-5");
                empty.AddComponentParameter(2, "Align", Align.Left);
                empty.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "No annotation users.")));
                empty.CloseComponent();
            }));
            // A RenderFragment of AnnotationUserDM: the outer lambda receives one user, the inner
            // one receives the builder that renders it.
            builder.AddComponentParameter(46, "ItemTemplate", (RenderFragment<AnnotationUserDM>)(annotationUser => user =>
            {
                user.OpenComponent<MudStack>(0);
                user.AddComponentParameter(1, "Row", true);
                user.AddComponentParameter(2, "Spacing", 2);
                user.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
                user.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudIconButton>(0);
                    stack.AddComponentParameter(1, "Icon", Icons.Material.Filled.Delete);
                    // RemoveUserItemsAsync is async void, so the callback wraps a plain action and
                    // returns before the view model's removal finishes.
                    stack.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveUserItemsAsync(annotationUser.UserId)));
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(3);
                    // The display name is looked up through the view model on each render from the
                    // user's id.
                    stack.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, viewModel.GetUsername(annotationUser.UserId))));
                    stack.CloseComponent();
                }));
                user.CloseComponent();

                // Nested collection of this user's items, indented with ml-5 to sit under the user
                // row.
                user.OpenComponent<Collection<AnnotationItemDM>>(5);
                user.AddComponentParameter(6, "Items", (IEnumerable<AnnotationItemDM>)annotationUser.Items);
                user.AddComponentParameter(7, "Spacing", 0);
                user.AddComponentParameter(8, "EmptyResults", (RenderFragment)(empty =>
                {
                    empty.OpenComponent<MudStack>(0);
                    empty.AddComponentParameter(1, "Row", true);
                    empty.AddComponentParameter(2, "Spacing", 0);
                    empty.AddComponentParameter(3, "Class", "ml-5");
                    empty.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
                    empty.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudText>(0);
                        stack.AddComponentParameter(1, "Class", "ml-5");
                        stack.AddComponentParameter(2, "Align", Align.Left);
                        stack.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "No annotation items.")));
                        stack.CloseComponent();
                    }));
                    empty.CloseComponent();
                }));
                user.AddComponentParameter(9, "ItemTemplate", (RenderFragment<AnnotationItemDM>)(annotationItem => item =>
                {
                    item.OpenComponent<MudStack>(0);
                    item.AddComponentParameter(1, "Row", true);
                    item.AddComponentParameter(2, "Spacing", 0);
                    item.AddComponentParameter(3, "Class", "ml-5");
                    item.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
                    item.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudIconButton>(0);
                        stack.AddComponentParameter(1, "Icon", Icons.Material.Filled.Delete);
                        // An item is identified by both its owner's user id and its own Guid; both
                        // are captured from the enclosing template parameters.
                        stack.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItemAsync(annotationUser.UserId, annotationItem.Guid)));
                        stack.CloseComponent();

                        stack.OpenComponent<MudText>(3);
                        // The item's text comes from AnnotationItemDM.ToString.
                        stack.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, annotationItem.ToString())));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                user.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region Sets

        /// <summary>
        /// Three checks in order: the type must be non-blank; Spotlight also needs a non-blank user
        /// id; then Camera and Image pass at once, while Spotlight and SharedScreen also need
        /// IsCallContainerConnected. Example: SharedScreen while disconnected gives false;
        /// Spotlight with user "abc" while connected gives true.
        /// </summary>
        private bool CanCreateSet()
        {
            if(!string.IsNullOrWhiteSpace(_setType))
            {
                if(_setType != "Spotlight" || !string.IsNullOrWhiteSpace(_userId))
                {
                    return _setType == "Camera" || _setType == "Image" || viewModel.IsCallContainerConnected;
                }
            }

            return false;
        }

        /// <summary>
        /// A blank or null current set id means there is nothing to remove, so the button is
        /// disabled.
        /// </summary>
        private bool CanRemoveSet()
        {
            return !string.IsNullOrWhiteSpace(_setId);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Validation of the points text is left entirely to the view model.
        /// </summary>
        private bool CanAddAnnotationPoints()
        {
            return viewModel.CanAddAnnotationItem(_points);
        }

        /// <summary>
        /// Passes the raw points text; parsing happens in the view model.
        /// </summary>
        private async Task AddPointsAsync()
        {
            await viewModel.AddAnnotationItemAsync(_points);
        }

        /// <summary>
        /// Clears annotations through the view model; no confirmation step is shown.
        /// </summary>
        private async Task RemoveAllItemsAsync()
        {
            await viewModel.RemoveAllAnnotationsAsync();
        }

        #endregion

        #region Users

        /// <summary>
        /// async void: the caller cannot await this, and the view-model call finishes after the
        /// click handler has already returned.
        /// </summary>
        private async void RemoveUserItemsAsync(string userId)
        {
            await viewModel.RemoveUserAnnotationsAsync(userId);
        }

        /// <summary>
        /// Same async void pattern as RemoveUserItemsAsync, forwarding both the owner id and the
        /// item Guid.
        /// </summary>
        private async void RemoveItemAsync(string userId, Guid itemGuid)
        {
            await viewModel.RemoveAnnotationItemAsync(userId, itemGuid);
        }

        #endregion
        
        /// <summary>
        /// Maps a menu index to a set-type string; an index outside 0 to 3 matches no case and
        /// leaves _setType unchanged.
        /// </summary>
        private void SetButtonText(int id)
        {
            switch(id)
            {
                case 0:
                    _setType = "Camera";
                    break;
                case 1:
                    _setType = "Image";
                    break;
                case 2:
                    _setType = "Spotlight";
                    break;
                case 3:
                    _setType = "SharedScreen";
                    break;
            }
        }
    }
}
