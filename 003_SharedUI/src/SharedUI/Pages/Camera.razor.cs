/*
 * Runs a full-screen camera page that shows a live video feed, a captured image, an annotation
 * canvas for authorized users and overlay buttons, and it turns camera view-model state and
 * notifications into UI. On initialization the component binds to the camera view model,
 * subscribes to its annotation and notification events, and creates a camera annotation set. On
 * the first render it hands the captured video element to the camera initialization command, and
 * after every render it refreshes the annotation renderer's video width through JavaScript. The
 * route parameter reaches the view model in OnParametersSet. Leaving the page with an active
 * recording needs confirmation before the camera stops, and disposal unsubscribes, clears the
 * collection id, stops the camera and disposes the canvas view model.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Annotation;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.SharedUI.Components.Image;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Pages
{
	/// <summary>
	/// The /camera route supplies no collection id, so KnowledgeCollectionId keeps its empty
	/// default, which OnParametersSet still passes to the view model.
	/// </summary>
	[Route("/capture/{knowledgeCollectionId?}")]
	[Route("/camera")]
	[Authorize]
	[Authorize(Roles = "USER")]
    [Layout(typeof(FullScreenLayout))]
    public class Camera : NowComponent, IAsyncDisposable
    {
        /// <summary>
        /// Looked up by cascade name; OnInitializedAsync sets HideOverflow on it.
        /// </summary>
        [CascadingParameter(Name = "FullScreenLayout")]
        private FullScreenLayout FullScreenLayout { get; set; }

		/// <summary>
		/// Drives the MudAlert at the end of the render tree; here only the alert's close icon
		/// changes its visibility.
		/// </summary>
		private AlertNotificationHelper _notification = new ();

        [Inject]
        private IDialogService dialog { get; set; }

        [Inject]
        private NavigationManager navManager { get; set; }

        [Inject]
        private IDrawerManager drawerManager { get; set; }

		[Inject]
		private ISnackbar snackBar { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

		/// <summary>
		/// Filled in by the element reference capture during rendering, so it is only usable from
		/// OnAfterRenderAsync onward.
		/// </summary>
		private ElementReference _videoContainer;
        /// <summary>
        /// Set only when AuthorizeView renders its Authorized content for the VideoAnnotation
        /// policy; otherwise it stays null.
        /// </summary>
        private AnnotationCanvas _canvas;

        [Parameter]
        public string KnowledgeCollectionId { get; set; } = string.Empty;

        [Inject]
        private IAnnotationCanvasViewModel annotationCanvasViewModel { get; set; }

        [Inject]
        private ICameraViewModel cameraViewModel { get; set; }

        /// <summary>
        /// SVG path markup passed as the Icon of the circular back button; MoreIcon below does the
        /// same for the options button.
        /// </summary>
        private const string BackIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>";

        private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

        /// <summary>
        /// Each sequence number is tied to its source position and must stay unique and constant
        /// for Blazor's diffing; gaps between numbers are allowed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, WhiteLabelling.WhiteLabelling.AppName);
                title.AddContent(3, " - ");
                title.AddContent(4, Strings.Camera);
            }));
            builder.CloseComponent();

            builder.OpenComponent<HiddenSpinner>(6);
            builder.CloseComponent();

            builder.OpenComponent<NavigationLock>(8);
            // While a recording is active, the browser is asked to confirm reloads or navigation
            // outside the app.
            builder.AddComponentParameter(9, "ConfirmExternalNavigation", cameraViewModel.IsVideoRecordingActive);
            builder.AddComponentParameter(10, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeInternalNavigation));
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "viewfinder");

            builder.OpenElement(15, "video");
            // The same BuildId("video") value is given to AnnotationCanvas as VideoId, which links
            // the canvas to this element.
            builder.AddAttribute(16, "id", BuildId("video"));
            builder.AddAttribute(17, "autoplay");
            builder.AddAttribute(18, "playsinline");
            builder.AddElementReferenceCapture(20, reference => _videoContainer = reference);
            builder.CloseElement();

            builder.OpenElement(22, "img");
            builder.AddAttribute(23, "id", BuildId("image"));
            builder.AddAttribute(24, "src", cameraViewModel.ImageUrl);
            // A null or empty ImageUrl hides the image.
            builder.AddAttribute(25, "class", string.IsNullOrEmpty(cameraViewModel.ImageUrl) ? "hidden" : "shown");
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "id", BuildId("capturing"));
            // The capturing indicator shows only while a plain image capture runs, not during
            // capture-and-analyse.
            builder.AddAttribute(30, "class", cameraViewModel.CaptureImageCommand.IsRunning ? "shown" : "hidden");
            builder.CloseElement();

            builder.OpenComponent<AuthorizeView>(33);
            builder.AddComponentParameter(34, "Policy", "VideoAnnotation");
            builder.AddAttribute(35, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenElement(36, "div");
                authorized.AddAttribute(37, "style", "position: absolute; top: 0px; left: 0px; width: 100%; height: 100%;");
                authorized.OpenComponent<AnnotationCanvas>(39);
                authorized.AddComponentParameter(40, "ViewModel", annotationCanvasViewModel);
                authorized.AddComponentParameter(41, "VideoId", BuildId("video"));
                // Input on the canvas is disabled while either capture command runs.
                authorized.AddComponentParameter(42, "EnableInput", !IsWorking);
                authorized.AddComponentReferenceCapture(43, component => _canvas = (AnnotationCanvas)component);
                authorized.CloseComponent();
                authorized.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudOverlay>(45);
            // Covers the viewfinder with a spinner whenever IsWorking is true.
            builder.AddComponentParameter(46, "Visible", IsWorking);
            builder.AddComponentParameter(47, "DarkBackground", true);
            builder.AddComponentParameter(48, "Absolute", true);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenComponent<MudProgressCircular>(50);
                overlay.AddComponentParameter(51, "Color", Color.Info);
                overlay.AddComponentParameter(52, "Indeterminate", true);
                overlay.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(54);
            builder.AddComponentParameter(55, "Row", true);
            builder.AddComponentParameter(56, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(57, "Spacing", 1);
            builder.AddComponentParameter(58, "Style", "position: absolute; top: 8px; left: 8px;");
            builder.AddAttribute(59, "ChildContent", (RenderFragment)(leftStack =>
            {
                leftStack.OpenComponent<CircularButton>(60);
                leftStack.AddComponentParameter(61, "Id", BuildId("backButton"));
                leftStack.AddComponentParameter(62, "Type", CircularButtonType.Overlay);
                leftStack.AddComponentParameter(63, "Icon", BackIcon);
                leftStack.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateAway));
                leftStack.AddComponentParameter(65, "Tooltip", Strings.Back);
                leftStack.AddComponentParameter(66, "TooltipPlacement", Placement.End);
                leftStack.CloseComponent();

                // The collection chip appears only on non-mobile layouts and only when the current
                // page is not /camera.
                if (!LayoutViewModel.IsMobile && !navManager.IsOnPage("/camera"))
                {
                    leftStack.OpenComponent<KnowledgeCollectionChip>(67);
                    leftStack.AddComponentParameter(68, "ExistingCollectionId", cameraViewModel.KnowledgeCollectionId);
                    leftStack.AddComponentParameter(69, "Darken", true);
                    leftStack.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(71);
            builder.AddComponentParameter(72, "Style", "position: absolute; top: 8px; right: 8px;");
            builder.AddAttribute(73, "ChildContent", (RenderFragment)(rightStack =>
            {
                rightStack.OpenComponent<CircularButton>(74);
                rightStack.AddComponentParameter(75, "Id", BuildId("moreButton"));
                rightStack.AddComponentParameter(76, "Type", CircularButtonType.Overlay);
                rightStack.AddComponentParameter(77, "Icon", MoreIcon);
                rightStack.AddComponentParameter(78, "Tooltip", Strings.More);
                rightStack.AddComponentParameter(79, "TooltipPlacement", Placement.End);
                // The null-conditional call skips the toggle when no drawer manager was injected.
                rightStack.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { drawerManager?.ToggleCameraOptionsDrawer(); }));
                rightStack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();

            // Re-evaluated on each render; closing the alert sets Visible to false, so the next
            // render omits it.
            if (_notification.Visible)
            {
                builder.OpenComponent<MudAlert>(81);
                builder.AddComponentParameter(82, "Severity", _notification.Severity);
                builder.AddComponentParameter(83, "Variant", Variant.Filled);
                builder.AddComponentParameter(84, "ShowCloseIcon", true);
                builder.AddComponentParameter(85, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => { _notification.Visible = false; }));
                builder.AddAttribute(86, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(87, _notification?.Text);
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Blazor may render once while CreateSetAsync is pending, so HideOverflow takes effect
        /// only after the annotation set has been created.
        /// </summary>
        protected async override Task OnInitializedAsync()
		{
			InitializeTracking("pages", new string[] { "camera" });
            SetBindingContext(cameraViewModel);
			StartProcessingBreakpointChanges();

			// Subscriptions made here are removed in DisposeAsync with the same callback
			// references.
			cameraViewModel.RegisterPropertyChangedCallback(nameof(cameraViewModel.AnnotationsViewModel), HandleAnnotationsViewModelChanged);
			cameraViewModel.NotificationRaised += HandleNotificationRaised;

			await annotationCanvasViewModel.CreateSetAsync(AnnotationSetTypeDM.Camera, string.Empty);

            FullScreenLayout.HideOverflow = true;
        }

		/// <summary>
		/// Unsubscribes first so no view-model callbacks reach the component during teardown, then
		/// clears the collection id, stops the camera, disposes the canvas view model and finally
		/// calls the synchronous Dispose.
		/// </summary>
		public async ValueTask DisposeAsync()
		{
            cameraViewModel.RemovePropertyChangedCallback(nameof(cameraViewModel.AnnotationsViewModel), HandleAnnotationsViewModelChanged);
			cameraViewModel.NotificationRaised -= HandleNotificationRaised;

			cameraViewModel.SetKnowledgeCollectionIdCommand.Execute(null);
            await cameraViewModel.StopCameraCommand.ExecuteAsync(null);

			await annotationCanvasViewModel.DisposeAsync();
            Dispose();
		}

        /// <summary>
        /// Runs before the first render and again whenever route parameters change.
        /// </summary>
        protected override void OnParametersSet()
        {
            //  This makes the fact that we know what the collection is available to the compenent(s) that need it.
            cameraViewModel.SetKnowledgeCollectionIdCommand.Execute(KnowledgeCollectionId);
        }

        /// <summary>
        /// Runs after every render. Only the first pass initializes the camera, because the video
        /// element reference is valid only after rendering.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if(firstRender)
            {
                await cameraViewModel.InitializeCameraCommand.ExecuteAsync(_videoContainer);

                // The canvas is null when the user fails the VideoAnnotation policy.
                if (_canvas is not null)
                {
                    _canvas.HasVideo = true;
                }
            }

            // The video element's width is fetched again after every render, so the renderer
            // follows layout changes; nothing is fetched while no renderer exists.
            var renderer = cameraViewModel.AnnotationRenderer;
            if (renderer is not null)
            {
                renderer.VideoElementWidth = await JS.InvokeAsync<int>("GetElementWidthByReference", _videoContainer);
            }
		}

		/// <summary>
		/// Called when the view model replaces AnnotationsViewModel; it registers the canvas view
		/// model with the new instance and skips a null one.
		/// </summary>
		private void HandleAnnotationsViewModelChanged()
		{
			cameraViewModel.AnnotationsViewModel?.AddViewModel(annotationCanvasViewModel);
		}

        /// <summary>
        /// The snackbar settings are applied on every notification, with messages shown for 7000 ms
        /// at top center. Codes without a case produce no message.
        /// </summary>
        private async void HandleNotificationRaised(NotificationArgs<CameraNotificationCodeDM, object> args)
		{
			snackBar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
			snackBar.Configuration.SnackbarVariant = Variant.Filled;
			snackBar.Configuration.ShowCloseIcon = true;
			snackBar.Configuration.VisibleStateDuration = 7000;

            switch (args.Code)
            {
				case CameraNotificationCodeDM.CameraInitializationFailed:
					snackBar.Add(Strings.CameraStartFailed, Severity.Error);
                    break;
                case CameraNotificationCodeDM.CaptureImageFailed:
					snackBar.Add(Strings.CaptureImageFailed, Severity.Error);
					break;
				case CameraNotificationCodeDM.CaptureAndAnalyseImageFailed:
					snackBar.Add(Strings.UnableToAnalyzeImage, Severity.Error);
					break;
				case CameraNotificationCodeDM.ImageCaptured:

					// The viewer opens only when the payload is a non-empty string; any other
					// payload is ignored.
					if (args.Payload is string imageUrl && !string.IsNullOrEmpty(imageUrl))
					{
						await ImageViewerDialog.ShowLoadingImageAsync(dialog, imageUrl, true);
					}

                    break;
			}
		}

		/// <summary>
		/// Going to the root is internal navigation, so OnBeforeInternalNavigation runs and can
		/// block it during a recording.
		/// </summary>
		protected void NavigateAway()
		{
			navManager.NavigateTo("/");
		}

		/// <summary>
		/// With no active recording, the camera stops and navigation goes ahead. During a recording
		/// the user is asked to confirm: Cancel prevents navigation and can resume the video, while
		/// OK leaves prevented false, so the camera stops and navigation proceeds.
		/// </summary>
		private async Task OnBeforeInternalNavigation(LocationChangingContext context)
		{
			var prevented = false;
            if (cameraViewModel.IsVideoRecordingActive)
            {
				var result = await JS.InvokeAsync<bool>("confirm", Strings.LeaveCapturePageRecordingWillBeStoppedConfirmation);

				if (!result)
				{
					prevented = true;

					context.PreventNavigation();

                    // The video resumes only when the view model reports that it needs resuming
                    // after the confirm dialog.
                    if (cameraViewModel.IsResumeVideoRequired)
                    {
                        //  This delay could not be found by logic, it is true empirically.
                        await Task.Delay(200);  //  Bandaid #1 - wait for the transition animation to complete before resuming the video.

                        await cameraViewModel.ResumeVideoAsync();
                    }
                }
			}

			if (!prevented)
			{
				await cameraViewModel.StopCameraCommand.ExecuteAsync(null);
			}
		}

        /// <summary>
        /// True while either capture command runs; it drives the overlay and disables canvas input.
        /// </summary>
        private bool IsWorking => cameraViewModel.CaptureImageCommand.IsRunning || cameraViewModel.CaptureAndAnalyseImageCommand.IsRunning;
	}
}
