/*
 * Shows details of one knowledge collection item in a drawer, with display text derived from an
 * injected view model and an optional image location. Each parameter update runs the view model's
 * command to select the item by collection and item id, and the computed properties format the
 * creation date, size and coordinates for binding.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers
{
    public partial class KnowledgeCollectionItemInfoDrawer : NowComponent, IDisposable
    {
        [Inject]
        private NavigationManager navManager { get; set; } = null!;
        [Inject]
        private IDialogService Dialog { get; set; } = null!;
        [Inject]
        private IKnowledgeCollectionItemInfoViewModel viewModel { get; set; } = null!;
        [Inject]
        private IKnowledgeCollectionDrawerManager drawerManager { get; set; } = null!;
        [Parameter, EditorRequired]
        public string InitialCollectionId { get; set; } = null!;
        [Parameter, EditorRequired]
        public string InitialItemId { get; set; } = null!;
        [Parameter]
        public GeoCoordinate? ImageLocation { get; set; }

        /// <summary>
        /// This is set as a side effect of reading Location, so it is correct only after Location
        /// has been evaluated during render.
        /// </summary>
        private string _locationStyle = string.Empty;

        private string CreatedText =>
             ConvertDateTime(viewModel.CurrentKnowledgeItem?.CreatedDateTime);

        private string Location
        {
            get
            {
                string location = string.Empty;
                // Null, invalid or zero coordinates all give an empty string, and the style below
                // then hides the location row.
                if (ImageLocation is not null && ImageLocation.IsValid && !ImageLocation.IsZero)
                {
                    location = ImageLocation.ToDMS();
                }
                _locationStyle = string.IsNullOrEmpty(location) ? "display: none !important;" : string.Empty;
                return location;
            }
        }

        private string FileSize
        {
            get
            {
                // A negative size means the size is unknown. Otherwise, for example, 2048 becomes
                // "2048" followed by the localized bytes label.
                if (viewModel.FileSize < 0)
                {
                    return Strings.Unknown;
                }
                return $"{viewModel.FileSize} {Strings.Bytes}";
            }
        }

        /// <summary>
        /// Converts to local time before formatting as a short date; a null time gives an empty
        /// string.
        /// </summary>
        private string ConvertDateTime(DateTime? dateTime) =>
             (dateTime?.ToLocalTime().ToShortDateString()) ?? String.Empty;

        protected override void OnInitialized()
        {
            InitializeTracking("collection", new[] { "drawers", "iteminfo" });
            SetBindingContext(viewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter set, so changing either id selects the item again.
            viewModel.SetCurrentKnowledgeItemCommand.Execute(new SetCurrentKnowledgeItemParams(InitialCollectionId, InitialItemId));
            
        }
    }
}
