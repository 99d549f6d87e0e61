/*
 * Renders a knowledge collection's tags as a wrapping row of chips. When the collection is open
 * and not in preview mode, the user can add tags through an inline text field and remove them
 * through the chip close buttons. The CurrentKnowledgeCollection parameter is handed to an
 * injected view model each time parameters are set, and rendering then reads the view model's
 * collection rather than the parameter. While the view model is busy or holds no collection, only
 * a loader is shown. Adding and removing both go through view model commands, and the NewTag and
 * addingTags fields hold the pending text and whether the input row is visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using MudBlazor;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers
{
    public class CollectionTags : NowComponent
    {
        [Inject]
        private IDrawerManager drawerManager { get; set; }
        [Inject]
        private IKnowledgeCollectionTagsViewModel viewModel { get; set; }

        [Parameter]
        [EditorRequired]
        public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; }

        [Parameter]
        public bool PreviewMode { get; set; }

        /// <summary>
        /// Kept current by the text field's ValueChanged and fed back as its Text and Value. It is
        /// reset to empty after a successful add or a clear.
        /// </summary>
        private string NewTag { get; set; } = string.Empty;
        /// <summary>
        /// Switches the edit area between the single add button and the input row. BeginAddingTags
        /// sets it and ClearNewTag resets it.
        /// </summary>
        private bool addingTags = false;

        /// <summary>
        /// Chips are built from this rather than from the parameter, so they show whatever the view
        /// model holds after its add and remove commands run.
        /// </summary>
        private KnowledgeCollectionDM CollectionDetails => viewModel.CurrentKnowledgeCollection;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The early return keeps the code below from dereferencing a null CollectionDetails.
            if (viewModel.IsBusy || CollectionDetails == null)
            {
                builder.OpenComponent<IndeterminateLoader>(0);
                builder.CloseComponent();
                return;
            }

            // Edit controls appear only for an open collection outside preview mode. A collection
            // in any other state, or preview mode, shows the tag chips alone.
            if (!PreviewMode && CollectionDetails.State == KnowledgeCollectionStateDM.Open)
            {
                if (!addingTags)
                {
                    builder.OpenComponent<MudFab>(1);
                    builder.AddComponentParameter(2, "id", BuildId("addTagBtn"));
                    builder.AddComponentParameter(3, "Size", Size.Small);
                    builder.AddComponentParameter(4, "Style", "width: fit-content");
                    builder.AddComponentParameter(5, "DropShadow", false);
                    builder.AddComponentParameter(6, "Label", Strings.AddTag);
                    builder.AddComponentParameter(7, "EndIcon", Icons.Material.Filled.Add);
                    builder.AddComponentParameter(8, "Color", Color.Surface);
                    builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginAddingTags));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudStack>(10);
                    builder.AddComponentParameter(11, "Row", true);
                    builder.AddAttribute(12, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<MudButton>(13);
                        stackBuilder.AddComponentParameter(14, "StartIcon", Icons.Material.Filled.Add);
                        stackBuilder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTag));
                        stackBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(17, Strings.Add)));
                        stackBuilder.CloseComponent();

                        stackBuilder.OpenComponent<MudFocusTrap>(19);
                        stackBuilder.AddComponentParameter(20, "DefaultFocus", DefaultFocus.FirstChild);
                        stackBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(trapBuilder =>
                        {
                            trapBuilder.OpenComponent<MudTextField<string>>(22);
                            trapBuilder.AddComponentParameter(23, "Variant", Variant.Outlined);
                            trapBuilder.AddComponentParameter(24, "Text", NewTag);
                            trapBuilder.AddComponentParameter(25, "Lines", 1);
                            trapBuilder.AddComponentParameter(26, "Clearable", true);
                            trapBuilder.AddComponentParameter(27, "OnClearButtonClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearNewTag));
                            trapBuilder.AddComponentParameter(28, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, Enter));
                            trapBuilder.AddComponentParameter(29, "Margin", Margin.Dense);
                            trapBuilder.AddComponentParameter(30, "Value", NewTag);
                            // Stores every change so that AddTag and Enter see the latest typed
                            // text.
                            trapBuilder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { NewTag = value; }));
                            trapBuilder.CloseComponent();
                        }));
                        stackBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }

            builder.OpenComponent<Collection<string>>(32);
            builder.AddComponentParameter(33, "Items", CollectionDetails.Tags);
            builder.AddComponentParameter(34, "Spacing", 0);
            builder.AddComponentParameter(35, "Row", true);
            builder.AddComponentParameter(36, "Class", "flex-wrap");
            // Each string in Tags becomes one chip. Chips are disabled whenever the collection
            // state is not Open.
            builder.AddAttribute(37, "ItemTemplate", (RenderFragment<string>)(tag => chipBuilder =>
            {
                // Preview chips get no OnClose handler, so they offer no remove action.
                if (PreviewMode)
                {
                    chipBuilder.OpenComponent<MudChip<string>>(38);
                    chipBuilder.AddComponentParameter(39, "Disabled", CollectionDetails.State != KnowledgeCollectionStateDM.Open);
                    chipBuilder.AddComponentParameter(40, "Variant", (Variant?)Variant.Outlined);
                    chipBuilder.AddComponentParameter(41, "Text", tag);
                    chipBuilder.CloseComponent();
                    return;
                }

                chipBuilder.OpenComponent<MudChip<string>>(42);
                chipBuilder.AddComponentParameter(43, "Disabled", CollectionDetails.State != KnowledgeCollectionStateDM.Open);
                chipBuilder.AddComponentParameter(44, "Variant", (Variant?)Variant.Outlined);
                // The chip passes itself to the handler, and RemoveTag uses its Text as the tag to
                // remove.
                chipBuilder.AddComponentParameter(45, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, RemoveTag));
                chipBuilder.AddComponentParameter(46, "Text", tag);
                chipBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("collection", "drawers", "tags");
            // OnInitialized runs before the first OnParametersSet, so the binding is in place
            // before the first collection is pushed to the view model.
            SetBindingContext(viewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter update, so the view model is pointed at the collection again
            // whenever the parent re-renders this component, even if the collection is unchanged.
            viewModel.SetCurrentKnowledgeCollectionCommand.Execute(CurrentKnowledgeCollection);
        }

        private void BeginAddingTags()
        {
            addingTags = true;
        }

        private void ClearNewTag()
        {
            NewTag = string.Empty;
            addingTags = false;
        }

        private async Task Enter(KeyboardEventArgs e)
        {
            if (addingTags)
            {
                // Matches either physical key code (main Enter or numpad Enter) or the logical key
                // value. Other keys, and any key while the input row is hidden, do nothing.
                if (e.Code == "Enter" || e.Code == "NumpadEnter" || e.Key == "Enter")
                {
                    await AddTag();
                }
            }
        }

        private async Task AddTag()
        {
            // Whitespace-only text is ignored and the input row stays open. The untrimmed NewTag
            // is what gets sent, so " red " is passed as " red ".
            if (!string.IsNullOrEmpty(NewTag.Trim()))
            {
                await viewModel.AddTagCommand.ExecuteAsync(NewTag);
                // Runs only after the command completes, so if the command throws, the typed text
                // and the input row remain.
                ClearNewTag();
            }
        }

        /// <summary>
        /// Declared async void, so the chip's OnClose callback regards it as finished once the
        /// first await yields, and any exception from the command does not reach that callback.
        /// </summary>
        private async void RemoveTag(MudChip<string> tagChip)
        {
            await viewModel.RemoveTagCommand.ExecuteAsync(tagChip.Text);
        }
    }
}
