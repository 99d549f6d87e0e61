/*
 * A Blazor dialog that shows one image from a collection. It lets the user annotate, save, run CV
 * analysis on, rename, download and spotlight the image, and step to sibling images. The static
 * `_dialog` and `_instance` fields keep a single live dialog. `ShowAsync` and
 * `ShowLoadingImageAsync` either open a new dialog or, after resolving unsaved annotations, point
 * the open one at another image. On first render the component creates the annotation renderer,
 * sizes the image area from measured element heights, and starts a 500 ms timer. The timer polls
 * the image element's `complete` property until the image has loaded. Most actions that leave the
 * current image first go through `SaveChangesAsync`, which can prompt to save, discard or cancel.
 */
using Blazor.Extensions.Canvas.Canvas2D;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Components.Annotation;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Image;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.ComponentModel;
using System.Drawing;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.Image
{
    public partial class ImageViewerDialog
    {
        /// <summary>
        /// Element id of the displayed image, passed to the JS helpers `GetPropertyById`,
        /// `GetElementById` and `GetElementWidth`.
        /// </summary>
        private const string MudImageId = "imageViewerImage";
        /// <summary>
        /// Base style of the error overlay; `LoadError` applies it as is, while `ClearError` and
        /// the initial value append `display: none` to hide it.
        /// </summary>
        private const string ErrorPosition = "position: absolute; top: 0px; left: 0px; width: 100%; height: 100%; display: flex; justify-content: center; align-items: center;";

        /// <summary>
        /// Pixels subtracted from the viewer height in addition to the measured heights of the
        /// collection, info and button areas.
        /// </summary>
        private const int ExtraMargin = 24;

        #region Controls

        ElementReference? _imageDiv;
        AnnotationCanvas? _canvas;
        MudBlazor.MudTextField<string>? _renameTextField;

        #endregion

        #region Data Members

        private string _renameText = string.Empty;
        private string _imageDivStyle = ImageBackground;
        private bool _renameEnabled = false;
        private bool _selectRenameTextOnRender = false;
        private ObjectFit _imageFit = ObjectFit.Contain;
        private string _spotlightButtonStyle = string.Empty;
        /// <summary>
        /// The error overlay starts hidden.
        /// </summary>
        private string _errorStyle = ErrorPosition + "display: none !important;";
        /// <summary>
        /// Load-status polling timer, created on first use in `StartCheckingStatus`, paused rather
        /// than disposed between loads, and disposed in `Dispose`.
        /// </summary>
        private Timer? _timer;
        /// <summary>
        /// Set by the info button and cleared only when the drawer reports that it has closed.
        /// </summary>
        private bool _kcItemInfoDrawerOpen = false;

        #endregion

        #region Parameters

        [Parameter, EditorRequired]
        public string CollectionId { get; set; } = string.Empty; 

        [Parameter, EditorRequired]
        public string ImageId { get; set; } = string.Empty;

        [Parameter, EditorRequired]
        public bool SiblingNavigator { get; set; } = true;
        
        #endregion

        #region Properties

        /// <summary>
        /// Cascaded by MudBlazor when hosted in a dialog; every use is null-conditional, so the
        /// component still works without it.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance? MudDialog { get; set; }
        
        private static string ImageBackground { get { return "background-color: var(--mud-palette-gray-light);"; } }

        /// <summary>
        /// Full-screen style on mobile; otherwise the height is 95% with no width override.
        /// </summary>
        private string _dialogStyle
        {
            get
            {
                return LayoutViewModel.IsMobile 
                    ? "height: 100%; max-height: 100%; width: 100%; max-width: 100%; overflow: hidden;"
                    : "height: 95%; overflow: hidden;";
            }
        }

        private Blazor.Extensions.BECanvasComponent? _beCanvas;

        #endregion

        #region Handlers

        /// <summary>
        /// The view model is initialized here and again on first render, where an empty `ImageId`
        /// switches it to loading-image mode instead.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            InitializeTracking("image", "viewerDialog");

            SetBindingContext(viewModel);

            StartProcessingBreakpointChanges();
            StartProcessingViewportSizeChanges(HandleViewportHeightChangedAsync);

            await viewModel.UpdateActiveCallInfoAsync();

            //Initialize the view model.
            viewModel.Initialize(CollectionId, ImageId);

            //Initialize the annotations view model.
            await annotationCanvasViewModel.CreateSetAsync(AnnotationSetTypeDM.Image, string.Empty);

            annotationsViewModel.AddViewModel(annotationCanvasViewModel);

            // Re-runs `ConfigureButtons` whenever the annotation set is replaced, so the spotlight
            // button's visibility follows the annotation state.
            INotifyPropertyChangedEx.RegisterPropertyChangedCallback(annotationCanvasViewModel, nameof(IAnnotationCanvasViewModel.Set), ConfigureButtons);

            viewModel.NotificationRaised += HandleImageNotification;

            // Publishes this component so the static show methods can retarget it while the dialog
            // stays open.
            _instance = this;
        }

        /// <summary>
        /// Clears the static references so the next show call opens a fresh dialog, and removes the
        /// callback and the notification handler registered in `OnInitializedAsync`.
        /// </summary>
        private void Dispose()
        {
            _dialog = null;
            _instance = null;
            _timer?.Dispose();

            INotifyPropertyChangedEx.RemovePropertyChangedCallback(annotationCanvasViewModel, nameof(annotationCanvasViewModel.Set), ConfigureButtons);

            viewModel.NotificationRaised -= HandleImageNotification;

            base.Dispose();
        }

        /// <summary>
        /// The explicit interface implementation routes to the private `Dispose` above.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        #region Rendering

        /// <summary>
        /// First-render work depends on rendered elements: `_canvas`, `_beCanvas` and `_imageDiv`
        /// are only populated after the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                //Initialize the canvas with a new annotation renderer.
                if (_canvas is not null)
                {
                    _canvas.HasVideo = true;
                    // The renderer wraps the underlying canvas element reference, which is why it
                    // is created here rather than in `OnInitializedAsync`.
                    viewModel.AnnotationRenderer = new AnnotationRenderer(JS, _beCanvas, false);
                }

                ConfigureButtons();

                //Start checking when the image will display.
                StartCheckingStatus();

                await viewModel.UpdateActiveCallInfoAsync();

                if (!string.IsNullOrEmpty(ImageId))
                    viewModel.Initialize(CollectionId, ImageId);
                else
                    viewModel.InitializeLoadingImage(CollectionId);

                if (_imageDiv != null)
                {
                    // The cast is needed because the field is nullable; each size change of the
                    // image area triggers a canvas refresh through `OnResizedAsync`.
                    await StartProcessingSizeChangesAsync((ElementReference) _imageDiv, OnResizedAsync);
                }

                // Sizes the image area once now; after this, the viewport-change subscription made
                // during initialization drives the recalculation.
                await HandleViewportHeightChangedAsync();
            }

            // Selecting text must wait until the rename field exists in the DOM; the flag is set
            // by `OnRenameMenuItemClicked` and cleared so the selection happens only once.
            if (_selectRenameTextOnRender && _renameTextField is not null)
            {
                await _renameTextField.SelectAsync();
                _selectRenameTextOnRender = false;
            }
        }

        /// <summary>
        /// Gives the image area whatever height is left in the viewer. For example, viewer 800,
        /// collection 60, info 80 and buttons 50 give 800-60-80-50-24 = 586, so the style becomes
        /// `height:calc(586px)`. The component re-renders only when the style string changes. If
        /// any JS call fails, the error is written to the console and the previous style is kept.
        /// </summary>
        private async Task HandleViewportHeightChangedAsync()
        {
            try
            {
                int imageViewerHeight = await JS.InvokeAsync<int>("GetElementHeight", BuildId("imageViewer"));
                int collectionHeight = await JS.InvokeAsync<int>("GetElementHeight", BuildId("collectionDiv"));
                int imageInfoHeight = await JS.InvokeAsync<int>("GetElementHeight", BuildId("imageInfoDiv"));
                int buttonHeight = await JS.InvokeAsync<int>("GetElementHeight", BuildId("buttonsDiv"));

                var style = $"position:relative; height:calc({imageViewerHeight - collectionHeight - imageInfoHeight - buttonHeight - ExtraMargin}px);" + ImageBackground;

                if (style != _imageDivStyle)
                {
                    _imageDivStyle = style;
                    InvokeStateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ImageViewerDialog.razor OnAfterRenderAsync: " + ex.Message);
            }
        }

        /// <summary>
        /// The image was resized which means we should resize the 
        /// drawing canvas.
        /// </summary>
        /// <returns></returns>
        private async Task OnResizedAsync()
        {
            if (_canvas is not null)
                await _canvas.RefreshAsync();
        }

        #endregion

        #endregion

        #region Show Method

        /// <summary>
        /// Opens a new dialog when none exists or the previous one's `Result` has completed.
        /// Otherwise it retargets the live instance, but only if that instance is neither saving
        /// nor analyzing, shows a different image, and the user did not cancel the save prompt. In
        /// every other case the existing dialog is returned unchanged.
        /// </summary>
        public static async Task<IDialogReference> ShowAsync(IDialogService dialogService, string collectionId, string imageId, bool siblingNavigator = true)
        {
            if (_dialog is null || _dialog.Result.Status == TaskStatus.RanToCompletion)
                _dialog = ShowDialog(dialogService, collectionId, imageId, siblingNavigator);
            else
            {
                bool changeToImage = _instance is not null && !_instance.IsWorking && _instance.ImageId != imageId;
                if (changeToImage)
                    changeToImage = await _instance!.SaveChangesAsync(false);
                if (changeToImage)
                {
                    _instance!.CollectionId = collectionId;
                    _instance.ImageId = imageId;
                    _instance.viewModel.Initialize(collectionId, imageId);
                    NavigateHome = false;
                }
            }
            
            return _dialog;
        }

        /// <summary>
        /// Same flow as `ShowAsync`, but there is no image-id comparison, so an idle instance is
        /// always switched to loading mode once the save prompt is not cancelled.
        /// </summary>
        public static async Task<IDialogReference> ShowLoadingImageAsync(IDialogService dialogService, string collectionId, bool siblingNavigator = true)
        {
            if (_dialog is null || _dialog.Result.Status == TaskStatus.RanToCompletion)
                _dialog = ShowDialog(dialogService, collectionId, string.Empty, siblingNavigator);
            else
            {
                bool changeToLoadingImage = _instance is not null && !_instance.IsWorking;
                if (changeToLoadingImage)
                    changeToLoadingImage = await _instance!.SaveChangesAsync(false);
                if (changeToLoadingImage)
                {
                    _instance!.CollectionId = collectionId;
                    _instance.ImageId = string.Empty;
                    _instance.viewModel.InitializeLoadingImage(collectionId);
                    NavigateHome = false;
                }
            }

            return _dialog;
        }

        /// <summary>
        /// The parameter names must match the `[Parameter]` property names. `NavigateHome` is reset
        /// on every open, and clicking the backdrop does not close the dialog.
        /// </summary>
        private static IDialogReference ShowDialog(IDialogService dialogService, string collectionId, string imageId, bool siblingNavigator)
        {
            var parameters = new DialogParameters();
            parameters.Add("CollectionId", collectionId);
            parameters.Add("ImageId", imageId);
            parameters.Add("SiblingNavigator", siblingNavigator);

            NavigateHome = false;

            return dialogService.Show<ImageViewerDialog>(string.Empty, parameters,
                new DialogOptions() { FullWidth = true, MaxWidth = MaxWidth.Small, BackdropClick = false });
        }

        #endregion

        #region Dialog Static Interface

        /// <summary>
        /// True while a dialog reference exists and its `Result` task has not run to completion.
        /// </summary>
        public static bool IsVisible { 
            get
            {
                return _dialog is not null && _dialog.Result.Status != TaskStatus.RanToCompletion;
            }
        }

        /// <summary>
        /// When true, a successful close navigates to the root page; it is reset to false whenever
        /// a dialog is opened or retargeted.
        /// </summary>
        public static bool NavigateHome { get; set; }

        private static IDialogReference? _dialog = null;
        private static ImageViewerDialog? _instance = null;

        #endregion

        #region Class Methods

        /// <summary>
        /// While this is true, the static show methods leave the current image in place.
        /// </summary>
        private bool IsWorking => viewModel.IsSaving || viewModel.IsAnalyzing;

        private bool EnableInput => !IsWorking;

        private string CurrentImageId => viewModel.HaveImage && viewModel.Image is not null 
            ? viewModel.Image.Id : string.Empty;

        private string Name => viewModel.HaveImage && viewModel.Image is not null 
            ? Path.GetFileNameWithoutExtension(viewModel.Image.DisplayName) : string.Empty;

        /// <summary>
        /// When no image is loaded, falls back to today's date.
        /// </summary>
        private string CreatedDate => viewModel.HaveImage && viewModel.Image is not null 
            ? viewModel.Image.CreatedDateTime.ToLocalTime().ToShortDateString() : DateTime.Now.ToShortDateString();

        /// <summary>
        /// Unsaved work is either annotations in the current set or text still being typed on the
        /// canvas.
        /// </summary>
        private bool HasUnsavedAnnotations => 
            annotationCanvasViewModel.Set.HasAnnotations || (_canvas is not null && _canvas.HasUnsavedText);

        /// <summary>
        /// Sets the renderer's video rectangle to the annotation canvas's `VideoSize` at the origin
        /// and clips to the same rectangle; this runs before every capture or analysis.
        /// </summary>
        private void ConfigureAnnotationRenderer()
        {
            //Set the video rectangle.
            if (viewModel.AnnotationRenderer is not null)
            {
                viewModel.AnnotationRenderer.VideoRect = new RectangleF(
                    0, 
                    0, 
                    annotationCanvasViewModel.VideoSize.Width, 
                    annotationCanvasViewModel.VideoSize.Height);

                viewModel.AnnotationRenderer.ClippingRect = viewModel.AnnotationRenderer.VideoRect;
            }
        }

        private void ConfigureButtons()
        {
            // The spotlight button shows only during an active call when there are no unsaved
            // annotations or canvas text.
            _spotlightButtonStyle = viewModel.IsCallActive && !HasUnsavedAnnotations ? "" : "display: none !important;";
            InvokeStateHasChanged();
        }

        /// <summary>
        /// Returns false only when the user cancels the prompt. Choosing save runs
        /// `OnSaveButtonClicked`, while discard removes annotations and clears canvas text. With
        /// nothing unsaved, canvas text is still cleared.
        /// </summary>
        private async Task<bool> SaveChangesAsync(bool displaySavedImage, bool forCV = false)
        {
            bool result = true;
            if (HasUnsavedAnnotations)
            {
                var dialogResult = await YesNoCancelDialog.ShowAsync(
                    dialogService,
                    Strings.Save,
                    Strings.SaveAnnotations,
                    Strings.Save,
                    Strings.Discard,
                    Strings.Cancel,
                    MudBlazor.Color.Primary);

                // A null result means the prompt was cancelled; true means save and false means
                // discard.
                if (dialogResult is not null)
                {
                    if (dialogResult == true)
                    {
                        await OnSaveButtonClicked(displaySavedImage, forCV);
                    }
                    else
                    {
                        await annotationsViewModel.RemoveAllAnnotationsAsync(false);
                        if (_canvas is not null)
                            await _canvas.ClearTextAsync(false);
                    }
                }
                else
                    result = false;
            }
            else
            {
                if (_canvas is not null)
                    await _canvas.ClearTextAsync(false);
            }

            return result;
        }

        /// <summary>
        /// Start checking at regular intervals to determine when
        /// the image will display.
        /// </summary>
        private void StartCheckingStatus()
        {
            // A 500 ms first delay and period. An existing timer is restarted with `Change`
            // instead of creating a second one.
            if (_timer is null)
            {
                int interval = 500; //Ms
                _timer = new Timer(CheckLoadStatusAsync, null, interval, interval);
            }
            else
            {
                _timer.Change(500, 500);
            }
        }

        /// <summary>
        /// Shows the error overlay and stops polling, which also clears the busy flag.
        /// </summary>
        private void LoadError()
        {
            _errorStyle = ErrorPosition;

            StopCheckingStatus();
        }

        /// <summary>
        /// Hides the error overlay and refreshes both the component and the hosting dialog.
        /// </summary>
        private void ClearError()
        {
            _errorStyle = ErrorPosition + "display: none !important;";
            StateHasChanged();
            MudDialog?.StateHasChanged();
        }

        /// <summary>
        /// Stop checking the image status.
        /// </summary>
        private async void StopCheckingStatus()
        {
            // An infinite due time and period pause the timer without disposing it, so
            // `StartCheckingStatus` can resume it.
            if (_timer is not null)
                _timer.Change(Timeout.Infinite, Timeout.Infinite);

            viewModel.IsBusy = false;

            if (_canvas is not null)
            {
                // Refreshes the canvas so it matches the image that has just finished loading.
                await _canvas.RefreshAsync();
            }

            StateHasChanged();
            MudDialog?.StateHasChanged();
        }

        /// <summary>
        /// This function determines when the image has finished loading.
        /// </summary>
        /// <param name="stateInfo"></param>
        private async void CheckLoadStatusAsync(object? stateInfo)
        {
            try
            {
                await InvokeAsync(async () =>
                {
                    bool imageLoaded = await JS.InvokeAsync<bool>("GetPropertyById", MudImageId, "complete");
                    if (imageLoaded && viewModel.ImageUrl is not null)
                        StopCheckingStatus();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("ImageViewerDialog.razor CheckLoadStatusAsync: " + ex.Message);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Returns false and leaves the dialog open if the user cancels the save prompt. Otherwise
        /// it removes annotations, stops polling, closes the dialog and navigates home if
        /// requested.
        /// </summary>
        private async Task<bool> OnCloseButtonClicked()
        {
            if (await SaveChangesAsync(false))
            {
                //Wipe out all annotations.  This prevents them from
                //showing up in a newly created set.
                await annotationsViewModel.RemoveAllAnnotationsAsync(false);

                StopCheckingStatus();

                //Close the dialog.
                if (MudDialog is not null)
                    MudDialog.Close(DialogResult.Ok(true));

                // Clearing the reference makes the next show call open a new dialog instead of
                // retargeting this one.
                _dialog = null;

                if (NavigateHome)
                    navMan.NavigateTo("/", false, false);

                return true;
            }

            return false;
        }

        private void OnShareMenuItemClicked()
        {
        }

        private async Task OnDownloadMenuItemClicked()
        {
            await viewModel.TriggerBrowserDownloadCommand.ExecuteAsync(null);
        }

        private void OnRenameMenuItemClicked()
        {
            // Prefills the field with the name without its file extension; the text is selected on
            // the next render.
            _renameText = Name;
            _renameEnabled = true;
            _selectRenameTextOnRender = true;
            StateHasChanged();
            MudDialog?.StateHasChanged();
        }

        private void OnRenameCancelledClicked()
        {
            _renameEnabled = false;
            StateHasChanged();
            MudDialog?.StateHasChanged();
        }

        private async Task OnRenameConfirmClicked()
        {
            // The outcome arrives through `NotificationRaised`, which is handled in
            // `HandleImageNotification`.
            await viewModel.RenameImageCommand.ExecuteAsync(_renameText);
        }

        /// <summary>
        /// Determines what to do when the delete menu item has been clicked
        /// </summary>
        private void OnDeleteMenuItemClicked()
        {
        }

        private async Task OnCollectionButtonClicked()
        {
            // Navigates to the collection page only when the close succeeded, that is, when the
            // save prompt was not cancelled.
            if (await OnCloseButtonClicked()) 
                navMan.NavigateTo("/collections/" + viewModel.CollectionId, false, false);
        }

        private void OnImageClicked()
        {
            // Toggles between contain and cover fit and switches the canvas scaling mode to match,
            // so annotations stay aligned with the image.
            _imageFit = _imageFit == ObjectFit.Contain ? ObjectFit.Cover : ObjectFit.Contain;
            _canvas?.ToggleScalingMode();
            this.StateHasChanged();
        }

        private void OnTextChanged()
        {
            ConfigureButtons();
        }

        /// <summary>
        /// Determines what to do when the CV button has been clicked.
        /// </summary>
        /// <returns></returns>
        private async Task OnCvButtonClicked()
        {
            //Make sure there is nothing to save.
            if (await SaveChangesAsync(true, true) && !viewModel.IsSaving && viewModel.Image != null)
            {
                ConfigureAnnotationRenderer();

                // A JS reference to the image element, which the view model analyzes directly.
                var imgId = await JS.InvokeAsync<IJSObjectReference>("GetElementById", MudImageId);

                await viewModel.AnalyzeImageAsync(imgId, annotationCanvasViewModel, CurrentImageId);

                //Force an update.  Otherwise we'll have to wait for the OnRenderAsync.
                StateHasChanged();
            }
        }

        private async Task OnDiscardButtonClicked()
        {
            if (_canvas is not null)
                await _canvas.ClearTextAsync(false);

            await annotationsViewModel.RemoveAllAnnotationsAsync(false);

            //Force an update.  Otherwise we'll have to wait for the OnRenderAsync.
            StateHasChanged();
        }

        /// <summary>
        /// Measures the rendered image width for the renderer, captures the image with its
        /// annotations, then removes the annotations and clears the canvas text.
        /// </summary>
        private async Task OnSaveButtonClicked(bool displaySavedImage = true, bool forCV = false)
        {
            if (viewModel.Image != null)
            {
                ConfigureAnnotationRenderer();

                if (viewModel.AnnotationRenderer != null)
                    viewModel.AnnotationRenderer.VideoElementWidth = await JS.InvokeAsync<int>("GetElementWidth", MudImageId);
                var imgId = await JS.InvokeAsync<IJSObjectReference>("GetElementById", MudImageId);

                await viewModel.CaptureImageAsync(imgId, annotationCanvasViewModel, forCV: forCV, displaySavedImage: displaySavedImage);
                await annotationsViewModel.RemoveAllAnnotationsAsync(false);

                if (_canvas is not null)
                    await _canvas.ClearTextAsync(true);
            }
        }

        private async Task OnSpotlightButtonClicked()
        {
            // The view model reports through the progress object whether the image was actually
            // spotlighted.
            var progress = new SpotlightProgress();

            await viewModel.SpotlightImageCommand.ExecuteAsync(progress);

            if (progress.IsSpotlighted)
            {
                // Moves to the call page if it is not already showing, then closes the dialog,
                // which may still show the save prompt.
                if (!navMan.IsOnPage("/call"))
                    navMan.NavigateTo("/call", false, false);

                await OnCloseButtonClicked();
            }
        }

        /// <summary>
        /// Goes to the next image only after the save prompt is resolved without cancel, clearing
        /// any error overlay and the annotations first.
        /// </summary>
        private async Task OnNextButtonClicked()
        {
            if (await SaveChangesAsync(false))
            {
                ClearError();
                await annotationsViewModel.RemoveAllAnnotationsAsync(false);
                viewModel.GetNextImage();
            }
        }

        /// <summary>
        /// The mirror of `OnNextButtonClicked`, moving to the previous image.
        /// </summary>
        private async Task OnPreviousButtonClicked()
        {
            if (await SaveChangesAsync(false))
            {
                ClearError();
                await annotationsViewModel.RemoveAllAnnotationsAsync(false);
                viewModel.GetPreviousImage();
            }
        }

        /// <summary>
        /// `Success` closes the rename editor. Every other code is shown as a naming error:
        /// `InvalidWhiteSpace` gives the blank-name message and any other code the
        /// invalid-characters message.
        /// </summary>
        private void HandleImageNotification(NotificationArgs<ImageViewerNotificationCodeDM, object?> args)
        {
            if (args.Code == ImageViewerNotificationCodeDM.Success)
            {
                _renameEnabled = false;
                StateHasChanged();
                MudDialog?.StateHasChanged();
                return;
            }

            string errorMessage =
                args.Code == ImageViewerNotificationCodeDM.InvalidWhiteSpace
                    ? Strings.ImageNameBlank
                    : Strings.ImageNameInvalidChars;
            snackbar.Add(errorMessage,
                Severity.Error,
                options => {
                    // This changes the shared snackbar configuration rather than only the options
                    // of this one message.
                    snackbar.Configuration.PositionClass =
                        "mud-snackbar-location-top-center";
                    snackbar.Configuration.SnackbarVariant = Variant.Filled;
                }, key: "");
        }

        async Task OnRenameEnterPressed(KeyboardEventArgs args)
        {
            // Accepts either key code for the main or numpad Enter, or the Enter key value, and
            // renames only while the editor is open.
            if (args.Code == "Enter" || args.Code == "NumpadEnter" || args.Key == "Enter")
            {
                if (_renameEnabled) {
                    await viewModel.RenameImageCommand.ExecuteAsync(_renameText);
                }
            }
        }

        private void OnInfoButtonClicked()
        {
            _kcItemInfoDrawerOpen = true;
        }

        /// <summary>
        /// Only closing is applied here; opening happens through `OnInfoButtonClicked`.
        /// </summary>
        private void HandleKCItemInfoDrawerOpenChanged(bool open)
        {
            if (!open)
                _kcItemInfoDrawerOpen = false;
        }

        #endregion
    }
}
