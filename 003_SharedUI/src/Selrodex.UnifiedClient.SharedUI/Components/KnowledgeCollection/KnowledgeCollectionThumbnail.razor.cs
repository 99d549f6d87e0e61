/*
 * Renders one knowledge collection item as a thumbnail, choosing between a loading skeleton, a
 * card-style image, a busy loader, and a clickable thumbnail with an optional action menu and
 * file-name label. Each time parameters are set, the collection and item ids are pushed into the
 * injected view model through a command. Rendering then reads everything back from that view
 * model: thumbnail state, URLs, item type, permissions and busy flag. Clicks open a viewer chosen
 * by item type. Menu actions report progress back through the view model's busy flag, which swaps
 * the whole thumbnail for a loader.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Components.Ida.Dialogs;
using Selrodex.UnifiedClient.SharedUI.Components.Image;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ImageThumbnails;
using Selrodex.UnifiedClient.SharedUI.Components.Video;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
	public class KnowledgeCollectionThumbnail : NowComponent, IDisposable
	{
		/// <summary>
		/// Used only to open non-PDF files in OnThumbnailClicked.
		/// </summary>
		[Inject] private IBrowser browser { get; set; } = null!;
		/// <summary>
		/// Holds all display state for the item; it is loaded from CollectionId and ItemId in
		/// OnParametersSet.
		/// </summary>
		[Inject] private IKnowledgeCollectionThumbnailViewModel viewModel { get; set; } = null!;
		[Inject] private IDialogService DialogService { get; set; } = null!;

		/// <summary>
		/// Together with ItemId, identifies the item; both are sent to the view model and passed on
		/// to the menus and dialogs.
		/// </summary>
		[Parameter] [EditorRequired] public string CollectionId { get; set; } = string.Empty;
		[Parameter] [EditorRequired] public string ItemId { get; set; } = string.Empty;

		[Parameter] public string Style { get; set; } = string.Empty;

		/// <summary>
		/// Selects the card layout, which has no click handler, menu or label, and makes the view
		/// model request the Activity placeholder type.
		/// </summary>
		[Parameter] public bool ForOpenCollectionCard { get; set; }

		[Parameter] public bool Rounded { get; set; }

		[Parameter] public bool ShowMoreMenu { get; set; }

		[Parameter] public bool ShowLabel { get; set; }

		[Parameter] public int Width { get; set; }
		[Parameter] public int Height { get; set; }

		private string Class
		{
			get
			{
				if (!Rounded)
				{
					return string.Empty;
				}

				return "rounded-lg";
			}
		}

		private string FileNameContainerStyle
		{
			get { return $"width: {Width}px;"; }
		}

		/// <summary>
		/// The pointer cursor is added only when the menu is shown and the item is readable; the
		/// caller's Style comes last. For example, Width 120, Style "opacity: 1", ShowMoreMenu true
		/// and CanRead true give "cursor: pointer;min-width: 120px; opacity: 1".
		/// </summary>
		private string ThumbnailStyle
		{
			get { return $"{(ShowMoreMenu && viewModel.CanRead ? "cursor: pointer;" : string.Empty)}min-width: {Width}px; {Style}"; }
		}

		/// <summary>
		/// Pins the skeleton to exactly Width by Height with !important on all four bounds, so the
		/// caller's Style cannot resize it.
		/// </summary>
		private string SquareSkeletonStyle
		{
			get
			{
				return $"min-width: {Width}px !important; min-height: {Height}px !important; " + $"max-width: {Width}px !important; max-height: {Height}px !important; {Style}";
			}
		}

		/// <summary>
		/// The menu is rendered only if the item can be read or deleted. Rename permission for
		/// files is not considered here.
		/// </summary>
		private bool MoreMenuHasContent
		{
			get { return viewModel.CanRead || viewModel.CanDeleteItem(CollectionId, ItemId); }
		}

		/// <summary>
		/// Each builder call uses a distinct constant sequence number, which Blazor relies on to
		/// diff renders; new branches need numbers unused elsewhere in this method.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Error and Unavailable both count as failed, so they get the error or failed-state
			// display instead of the skeleton.
			bool thumbnailFailed = viewModel.ThumbnailState == KnowledgeItemThumbnailStateDM.Error
				|| viewModel.ThumbnailState == KnowledgeItemThumbnailStateDM.Unavailable;

			// Not failed but with no URL yet means the thumbnail is still loading. The early
			// return means no menu or label is rendered in that state.
			if (!thumbnailFailed && string.IsNullOrEmpty(viewModel.ThumbnailUrl))
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "style", "position: relative;");
				// The card skeleton sets only a height, so its width follows the container; the
				// other skeleton is a fixed Width by Height square.
				if (ForOpenCollectionCard)
				{
					builder.OpenComponent<MudSkeleton>(2);
					builder.AddComponentParameter(3, "SkeletonType", SkeletonType.Rectangle);
					builder.AddComponentParameter(4, "Height", $"{Height}px");
					builder.AddComponentParameter(5, "Style", Style);
					builder.AddComponentParameter(6, "Animation", Animation.Wave);
					builder.CloseComponent();
				}
				else
				{
					builder.OpenComponent<MudSkeleton>(7);
					builder.AddComponentParameter(8, "SkeletonType", SkeletonType.Rectangle);
					builder.AddComponentParameter(9, "Width", $"{Width}px");
					builder.AddComponentParameter(10, "Height", $"{Height}px");
					builder.AddComponentParameter(11, "Style", SquareSkeletonStyle);
					builder.AddComponentParameter(12, "Animation", Animation.Wave);
					builder.CloseComponent();
				}

				// The video icon is placed inside the relatively positioned div so it can overlay
				// the skeleton.
				if (viewModel.ItemType == KnowledgeItemTypeDM.VideoRecording)
				{
					builder.OpenComponent<VideoThumbnailIcon>(13);
					builder.AddComponentParameter(14, "ThumbnailState", viewModel.ThumbnailState);
					builder.CloseComponent();
				}
				builder.CloseElement();
				return;
			}

			// The card layout returns early, so it never gets the click handler, menu, lock icon
			// or label built below.
			if (ForOpenCollectionCard)
			{
				builder.OpenElement(15, "div");
				builder.AddAttribute(16, "style", "position: relative;");
				if (thumbnailFailed)
				{
					builder.OpenComponent<ImageErrorThumbnail>(17);
					builder.AddComponentParameter(18, "Width", Width);
					builder.AddComponentParameter(19, "Height", Height);
					builder.AddComponentParameter(20, "Class", Class);
					builder.AddComponentParameter(21, "Style", ThumbnailStyle);
					builder.AddComponentParameter(22, "ThumbnailState", viewModel.ThumbnailState);
					builder.CloseComponent();
				}
				else
				{
					builder.OpenComponent<MudCardMedia>(23);
					builder.AddComponentParameter(24, "Image", viewModel.ThumbnailUrl);
					builder.AddComponentParameter(25, "Height", Height);
					builder.AddComponentParameter(26, "Style", ThumbnailStyle);
					builder.CloseComponent();
				}

				if (viewModel.ItemType == KnowledgeItemTypeDM.VideoRecording)
				{
					builder.OpenComponent<VideoThumbnailIcon>(27);
					builder.AddComponentParameter(28, "ThumbnailState", viewModel.ThumbnailState);
					builder.CloseComponent();
				}
				builder.CloseElement();
				return;
			}

			// IsBusy is set through OnMoreMenuPerformingAction while a menu action runs. The
			// loader then replaces the thumbnail, menu and label entirely.
			if (viewModel.IsBusy)
			{
				builder.OpenComponent<IndeterminateLoader>(29);
				builder.AddComponentParameter(30, "Centered", true);
				builder.AddComponentParameter(31, "ParentWidth", Width);
				builder.AddComponentParameter(32, "ParentHeight", Height);
				builder.CloseComponent();
				return;
			}

			builder.OpenElement(33, "div");
			// A fit-content wrapper keeps the absolutely positioned menu and overlay icons aligned
			// with the thumbnail's own bounds.
			builder.AddAttribute(34, "style", "position: relative; width: fit-content; height: fit-content");

			builder.OpenComponent<BasicThumbnail>(35);
			builder.AddComponentParameter(36, "Src", viewModel.ThumbnailUrl);
			builder.AddComponentParameter(37, "Width", Width);
			builder.AddComponentParameter(38, "Height", Height);
			builder.AddComponentParameter(39, "Class", Class);
			builder.AddComponentParameter(40, "Style", ThumbnailStyle);
			builder.AddComponentParameter(41, "ThumbnailState", viewModel.ThumbnailState);
			// The handler is attached regardless of permissions; OnThumbnailClicked checks CanRead
			// itself.
			builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create(this, OnThumbnailClicked));
			builder.CloseComponent();

			if (ShowMoreMenu && MoreMenuHasContent)
			{
				builder.OpenComponent<MudMenu>(43);
				builder.AddComponentParameter(44, "AnchorOrigin", Origin.TopRight);
				builder.AddComponentParameter(45, "TransformOrigin", Origin.TopLeft);
				builder.AddComponentParameter(46, "Style", "position: absolute; top: 3%; right: 3%;");
				builder.AddComponentParameter(47, "PopoverClass", "menu-popover");
				builder.AddAttribute(48, "ActivatorContent", (RenderFragment)(activatorBuilder =>
				{
					activatorBuilder.OpenComponent<MudFab>(49);
					activatorBuilder.AddComponentParameter(50, "Size", Size.Small);
					activatorBuilder.AddComponentParameter(51, "IconSize", Size.Medium);
					activatorBuilder.AddComponentParameter(52, "Style", "background-color: rgba(0, 0, 0, 0.6); color: white; width: 30px; height: 30px; min-height: 30px");
					activatorBuilder.AddComponentParameter(53, "StartIcon", Icons.Material.Filled.MoreHoriz);
					activatorBuilder.CloseComponent();
				}));
				builder.AddAttribute(54, "ChildContent", (RenderFragment)(menuBuilder =>
				{
					// Evaluated once per menu render and shared by whichever menu content is
					// built.
					bool canDownload = viewModel.TriggerKnowledgeItemBrowserDownloadCommand.CanExecute(null);

					// The menu body depends on the item type; any type other than these three
					// yields an empty menu.
					if (viewModel.ItemType == KnowledgeItemTypeDM.Image)
					{
						menuBuilder.OpenComponent<KCImageMoreMenuContent>(55);
						menuBuilder.AddComponentParameter(56, "CollectionId", CollectionId);
						menuBuilder.AddComponentParameter(57, "ImageId", ItemId);
						menuBuilder.AddComponentParameter(58, "OnPerformingAction", EventCallback.Factory.Create<bool>(this, OnMoreMenuPerformingAction));
						menuBuilder.AddComponentParameter(59, "FullImageUrl", viewModel.FullUrl);
						menuBuilder.AddComponentParameter(60, "ThumbnailState", viewModel.ThumbnailState);
						menuBuilder.AddComponentParameter(61, "CanReadItem", viewModel.CanRead);
						menuBuilder.AddComponentParameter(62, "CanDeleteImage", viewModel.CanDeleteItem(CollectionId, ItemId));
						menuBuilder.AddComponentParameter(63, "CanDownloadItem", canDownload);
						menuBuilder.AddComponentParameter(64, "Download", EventCallback.Factory.Create(this, OnDownloadClicked));
						menuBuilder.CloseComponent();
					}
					else if (viewModel.ItemType == KnowledgeItemTypeDM.VideoRecording)
					{
						menuBuilder.OpenComponent<KCVideoRecordingMoreMenuContent>(65);
						menuBuilder.AddComponentParameter(66, "CollectionId", CollectionId);
						menuBuilder.AddComponentParameter(67, "ItemId", ItemId);
						menuBuilder.AddComponentParameter(68, "OnPerformingAction", EventCallback.Factory.Create<bool>(this, OnMoreMenuPerformingAction));
						menuBuilder.AddComponentParameter(69, "FullItemUrl", viewModel.FullUrl);
						menuBuilder.AddComponentParameter(70, "ThumbnailState", viewModel.ThumbnailState);
						menuBuilder.AddComponentParameter(71, "CanReadItem", viewModel.CanRead);
						menuBuilder.AddComponentParameter(72, "CanDeleteItem", viewModel.CanDeleteItem(CollectionId, ItemId));
						menuBuilder.AddComponentParameter(73, "CanDownloadItem", canDownload);
						menuBuilder.AddComponentParameter(74, "Download", EventCallback.Factory.Create(this, OnDownloadClicked));
						menuBuilder.CloseComponent();
					}
					else if (viewModel.ItemType == KnowledgeItemTypeDM.File)
					{
						menuBuilder.OpenComponent<KCFileMoreMenuContent>(75);
						menuBuilder.AddComponentParameter(76, "CollectionId", CollectionId);
						menuBuilder.AddComponentParameter(77, "ItemId", ItemId);
						menuBuilder.AddComponentParameter(78, "OnPerformingAction", EventCallback.Factory.Create<bool>(this, OnMoreMenuPerformingAction));
						menuBuilder.AddComponentParameter(79, "FileName", viewModel.FileName);
						menuBuilder.AddComponentParameter(80, "FullItemUrl", viewModel.FullUrl);
						menuBuilder.AddComponentParameter(81, "DriveId", viewModel.DriveId);
						menuBuilder.AddComponentParameter(82, "FileContentType", viewModel.FileContentType);
						menuBuilder.AddComponentParameter(83, "ThumbnailState", viewModel.ThumbnailState);
						menuBuilder.AddComponentParameter(84, "CanReadItem", viewModel.CanRead);
						menuBuilder.AddComponentParameter(85, "CanDeleteItem", viewModel.CanDeleteItem(CollectionId, ItemId));
						menuBuilder.AddComponentParameter(86, "CanRenameItem", viewModel.CanRenameItem(CollectionId, ItemId));
						menuBuilder.AddComponentParameter(87, "CanDownloadItem", canDownload);
						menuBuilder.AddComponentParameter(88, "Download", EventCallback.Factory.Create(this, OnDownloadClicked));
						menuBuilder.CloseComponent();
					}
				}));
				builder.CloseComponent();
			}
			else if (viewModel.ItemType == KnowledgeItemTypeDM.File && !viewModel.CanRead && !viewModel.CanWrite)
			{
				builder.OpenComponent<FileLockedThumbnailIcon>(89);
				builder.AddComponentParameter(90, "ThumbnailState", viewModel.ThumbnailState);
				builder.CloseComponent();
			}

			if (viewModel.ItemType == KnowledgeItemTypeDM.VideoRecording)
			{
				builder.OpenComponent<VideoThumbnailIcon>(91);
				builder.AddComponentParameter(92, "ThumbnailState", viewModel.ThumbnailState);
				builder.CloseComponent();
			}
			builder.CloseElement();

			// The label sits outside the wrapper div, and FileNameContainerStyle gives it the same
			// Width as the thumbnail.
			if (ShowLabel)
			{
				builder.OpenElement(93, "div");
				builder.AddAttribute(94, "class", "multiline-ellipses-3");
				builder.AddAttribute(95, "style", FileNameContainerStyle);
				builder.OpenComponent<MudText>(96);
				builder.AddComponentParameter(97, "Typo", Typo.body2);
				builder.AddComponentParameter(98, "Style", "font-weight: 400; word-break: break-all; text-align: center;");
				builder.AddAttribute(99, "ChildContent", (RenderFragment)(textBuilder =>
				{
					textBuilder.AddContent(100, viewModel.FileName);
				}));
				builder.CloseComponent();
				builder.CloseElement();
			}
		}

		protected override void OnInitialized()
		{
			// Sets up tracking for the base component and registers the view model as its binding
			// context before the first parameters are applied.
			InitializeTracking("collection", "thumbnail");
			SetBindingContext(viewModel);
		}

		/// <summary>
		/// Hides the base Dispose with new and only forwards to it.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Runs on every parameter update, including the first, so changing CollectionId or ItemId
		/// reloads the view model for the new item.
		/// </summary>
		protected override void OnParametersSet()
		{
			viewModel.SetKnowledgeCollectionItemCommand.Execute(new ThumbnailItem
			{
				CollectionId = CollectionId,
				ItemId = ItemId,
				PlaceholderType = ForOpenCollectionCard ? ThumbnailPlaceholderType.Activity : ThumbnailPlaceholderType.None
			});
		}

		/// <summary>
		/// The menu content passes true when an action starts and false when it ends; true makes
		/// BuildRenderTree show the loader.
		/// </summary>
		private void OnMoreMenuPerformingAction(bool performingAction)
		{
			viewModel.IsBusy = performingAction;
		}

		/// <summary>
		/// Does nothing unless the item is readable. Images open in the image viewer with sibling
		/// navigation. Video recordings open in the video viewer, not marked as a call recording.
		/// Files whose content type is exactly "application/pdf" open in the document dialog with
		/// their drive id; any other file type, including a PDF type with extra parameters, opens
		/// FullUrl through the browser.
		/// </summary>
		private async Task OnThumbnailClicked()
		{
			if (viewModel.CanRead)
			{
				if (viewModel.ItemType == KnowledgeItemTypeDM.Image)
				{
					await ImageViewerDialog.ShowAsync(DialogService, CollectionId, ItemId, siblingNavigator: true);
				}
				else if (viewModel.ItemType == KnowledgeItemTypeDM.VideoRecording)
				{
					VideoViewerDialog.Show(DialogService, CollectionId, ItemId, isCallRecording: false);
				}
				else if (viewModel.ItemType == KnowledgeItemTypeDM.File)
				{
					if (viewModel.FileContentType == "application/pdf")
					{
						DocumentDialog.Show(DialogService, viewModel.FullUrl, true, viewModel.DriveId, CollectionId, ItemId);
					}
					else
					{
						await browser.OpenAsync(viewModel.FullUrl);
					}
				}
			}
		}

		/// <summary>
		/// Runs the same download command whose CanExecute result set the menu's CanDownloadItem
		/// flag.
		/// </summary>
		private async Task OnDownloadClicked()
		{
			await viewModel.TriggerKnowledgeItemBrowserDownloadCommand.ExecuteAsync(null);
		}
	}
}
