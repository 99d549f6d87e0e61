/*
 * Decides which participant streams fill the large featured area and which go to a smaller strip
 * below it, and sizes both from the call container's pixel dimensions, which it reads through
 * JavaScript interop. Each render runs the layout first. The waiting room, the disconnecting
 * spinner and a single fullscreen card take precedence in that order, and each of them skips the
 * layout. The container size is read again after every render and on viewport changes, and a
 * changed size leads to another render, which lays the gallery out again.
 */
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Captions;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.SharedUI.Pages;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using MudBlazor;
using Microsoft.AspNetCore.Components.Authorization;
using Selrodex.UnifiedClient.ViewModels.Call;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MudBlazor.Services;
using System.Linq;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
	public class Participants : NowComponent, IDisposable
	{
		[Inject] private IJSRuntime JS { get; set; } = null!;
		[Inject] private IParticipantsViewModel _participantsViewModel { get; set; } = null!;
		[Inject] private ICallViewModel _callViewModel { get; set; } = null!;

		[CascadingParameter(Name = "CallPage")] public Pages.Call CallPage { get; set; } = null!;

        /// <summary>
        /// True only inside a meeting where there are no remote, spotlighted, screen-share or
        /// pinned streams.
        /// </summary>
        private bool ShowWaitingRoom
        {
            get
            {
				return _participantsViewModel.IsMeeting &&
					   !_participantsViewModel.RemoteParticipantStreams.Any()
					   && !_participantsViewModel.SpotlightedStreams.Any()
					   && _participantsViewModel.ScreenShareStream == null
					   && _participantsViewModel.PinnedStream == null;
			}
        }

        /// <summary>
        /// Outside a meeting, having no remote streams is treated the same as a disconnecting or
        /// disconnected call.
        /// </summary>
        private bool ShowDisconnecting
        {
            get
            {
                return _callViewModel.CallState == CallState.Disconnecting ||
					_callViewModel.CallState == CallState.Disconnected ||
                       (!_participantsViewModel.RemoteParticipantStreams.Any() && !_participantsViewModel.IsMeeting);
            }
        }

        /// <summary>
        /// The strip needs someone to show and is hidden while the call page reports content focus.
        /// </summary>
        private bool ShowUnfeatured
        {
            get 
            { 
                return (_unfeaturedParticipants.Count > 0 || _localParticipant != null) && !CallPage.IsContentFocused;
            }
        }

        private bool ShowCloseCaptions
		{
			get
            {
				return LayoutViewModel.IsMobile && _callViewModel.IsClosedCaptionsEnabled && _callViewModel.IsClosedCaptionsOn && _callViewModel.ShowClosedCaptions;
			}
		}

		private int _containerWidth = 0;
		private int _containerHeight = 0;

		/// <summary>
		/// Reads the width and then the height, one after the other. OnInitialized registers this
		/// method for viewport-size changes.
		/// </summary>
		private async Task GetContainerSizeAsync()
		{
			_containerWidth = await JS.InvokeAsync<int>("GetElementWidth", CallPage.ContainerId);
			_containerHeight = await JS.InvokeAsync<int>("GetElementHeight", CallPage.ContainerId);
		}

		private List<ParticipantStreamInfo> _featuredParticipants = new();
		private List<ParticipantStreamInfo> _unfeaturedParticipants = new();
		private ParticipantStreamInfo? _localParticipant = null;

		private int _featuredHeight = 0;
		private int _unfeaturedWidth = 0;
		private int _unfeaturedHeight = 0;

		[Parameter] public bool ShowUnfeaturedAvatars { get; set; } = true;

		/// <summary>
		/// The layout runs before the view is chosen, so the lists and sizes passed below match the
		/// current view-model state.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			LayoutParticipants();

			if (ShowWaitingRoom)
			{
				builder.OpenComponent<MeetingWaitingRoom>(0);
				builder.CloseComponent();
				return;
			}

			if (ShowDisconnecting)
			{
				builder.OpenComponent<DisconnectingSpinner>(1);
				builder.CloseComponent();
				return;
			}

			if (_participantsViewModel.FullscreenParticipantStreamInfo != null)
			{
				builder.OpenElement(2, "div");
				builder.AddAttribute(3, "style", "width: 100%; height: 100%;");
				// Keying the wrapper by the fullscreen stream's key makes Blazor rebuild the card
				// when a different participant goes fullscreen, instead of reusing the old one.
				builder.SetKey(_participantsViewModel.FullscreenParticipantStreamInfo.Key);
				builder.OpenComponent<ParticipantCard>(4);
				builder.AddComponentParameter(5, "ParticipantStreamInfo", _participantsViewModel.FullscreenParticipantStreamInfo);
				builder.CloseComponent();
				builder.CloseElement();
				return;
			}

			builder.OpenComponent<FeaturedParticipants>(6);
			builder.AddComponentParameter(7, "Participants", _featuredParticipants);
			builder.AddComponentParameter(8, "Width", _containerWidth);
			builder.AddComponentParameter(9, "Height", _featuredHeight);
			builder.CloseComponent();

			if (ShowUnfeatured)
			{
				builder.OpenComponent<UnfeaturedParticipants>(10);
				builder.AddComponentParameter(11, "Participants", _unfeaturedParticipants);
				builder.AddComponentParameter(12, "LocalParticipant", _localParticipant);
				builder.AddComponentParameter(13, "ParticipantWidth", _unfeaturedWidth);
				builder.AddComponentParameter(14, "ParticipantHeight", _unfeaturedHeight);
				builder.CloseComponent();
			}

			if (ShowCloseCaptions)
			{
				builder.OpenComponent<ClosedCaptions>(15);
				builder.CloseComponent();
			}
		}

		protected override void OnInitialized()
		{
			InitializeTracking("call", "gridLayout", "participantsGallery");

			SetBindingContext(_participantsViewModel);
            
			StartProcessingBreakpointChanges();
            StartProcessingViewportSizeChanges(GetContainerSizeAsync);
        }

        /// <summary>
        /// Runs after every render. StateHasChanged is called only when the size differs, so the
        /// render it causes finds equal values and the loop ends.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            var width = await JS.InvokeAsync<int>("GetElementWidth", CallPage.ContainerId);
            var height = await JS.InvokeAsync<int>("GetElementHeight", CallPage.ContainerId);

			if(width != _containerWidth || height != _containerHeight)
			{
				_containerWidth = width;
				_containerHeight = height;
				StateHasChanged();
            }
        }

        private void LayoutParticipants()
		{
			// While the container size is still zero, or another view takes precedence, the lists
			// and sizes from the previous layout are kept unchanged.
			if (ShowWaitingRoom || ShowDisconnecting || _participantsViewModel.FullscreenParticipantStreamInfo != null || _containerWidth == 0 || _containerHeight == 0)
			{
				return;
			}

			_featuredParticipants.Clear();
			_unfeaturedParticipants.Clear();
			_localParticipant = null;

			// Featured order starts with the pinned stream, then the screen share, then the
			// spotlighted streams.
			if(_participantsViewModel.PinnedStream != null)
			{
                _featuredParticipants.Add(_participantsViewModel.PinnedStream);
            }

			if(_participantsViewModel.ScreenShareStream != null)
			{
				_featuredParticipants.Add(_participantsViewModel.ScreenShareStream);
			}

			if (_participantsViewModel.SpotlightedStreams.Any())
			{
				_featuredParticipants.AddRange(_participantsViewModel.SpotlightedStreams);
			}

			// With nothing pinned, shared or spotlighted, participants with video are featured and
			// those without video go to the strip.
			if(_featuredParticipants.Count == 0)
			{
				_featuredParticipants = _participantsViewModel.ParticipantStreamInfos.FindAll(psi => psi.VideoStreamInfo != null);
				_unfeaturedParticipants = _participantsViewModel.ParticipantStreamInfos.FindAll(psi => psi.VideoStreamInfo == null);
            }
			else
			{
				// Otherwise everyone who is not pinned, spotlighted or screen-sharing goes to the
				// strip, and that can include the local participant.
				_unfeaturedParticipants = _participantsViewModel.ParticipantStreamInfos.FindAll(psi => psi.IsPinned == false && psi.IsSpotlighted == false && psi.IsScreenShare == false);
			}


			if (_unfeaturedParticipants.Count > 0)
			{
				// If no one has video, everyone moves into the featured area and the strip is left
				// empty.
				if(_featuredParticipants.Count == 0)
				{
					_featuredParticipants.AddRange(_unfeaturedParticipants);
					_unfeaturedParticipants.Clear();
                }
				else
				{
                    // When avatars are turned off, only participants with video stay in the strip.
                    if (ShowUnfeaturedAvatars == false)
                    {
                        _unfeaturedParticipants = _unfeaturedParticipants.FindAll(psi => psi.VideoStreamInfo != null);
                    }

                    // The local participant is taken out of the strip list and passed to the strip
                    // as its own parameter.
                    if (_participantsViewModel.LocalParticipantStream != null && _unfeaturedParticipants.Contains(_participantsViewModel.LocalParticipantStream))
					{
						_localParticipant = _participantsViewModel.LocalParticipantStream;
						_unfeaturedParticipants.Remove(_localParticipant);
					}
				}
			}

			// Both lists go through the helper with caps that depend on the current breakpoint.
			var maxItems = ParticipantGalleryHelper.GetMaxGridItems(LayoutViewModel.CurrentBreakpoint);
			var maxUnfeatured = ParticipantGalleryHelper.GetMaxHorizontalGalleryItems(LayoutViewModel.CurrentBreakpoint);
            _featuredParticipants = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(_featuredParticipants, maxItems);
            _unfeaturedParticipants = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(_unfeaturedParticipants, maxUnfeatured);
            
			if (ShowUnfeatured)
			{
				// The local participant counts as one slot. ShowUnfeatured ensures there is at
				// least one slot, so the division below never divides by zero.
				int numParticipants = _unfeaturedParticipants.Count + (_localParticipant != null ? 1 : 0);
				bool needsScroll = numParticipants > maxUnfeatured;
  
				numParticipants = Math.Min(numParticipants, maxUnfeatured);
				// The strip may take at most a fifth of the container height, minus 34 pixels when
				// it has to scroll.
				var maxUnfeaturedHeight = (_containerHeight / 5) - (needsScroll ? 34 : 0);
                
				// Leaves 8 pixels between and around the tiles and keeps a 16:9 shape. For
				// example, a 1000x600 container with 4 slots and no scroll gives width
				// (1000-40)/4=240 and height 135. That exceeds the cap of 120, so the height
				// becomes 120 and the width 120*1920/1080=213.
				_unfeaturedWidth = (_containerWidth - (numParticipants + 1) * 8) / numParticipants;
				_unfeaturedHeight = _unfeaturedWidth * 1080 / 1920;

				if (_unfeaturedHeight > maxUnfeaturedHeight)
				{
					_unfeaturedHeight = maxUnfeaturedHeight;
					_unfeaturedWidth = _unfeaturedHeight * 1920 / 1080;
				}

				// The featured area gets what remains after a 16-pixel margin and any scroll
				// allowance. In the example that is 600-120-16=464.
				_featuredHeight = _containerHeight - _unfeaturedHeight - 16 - (needsScroll ? 34 : 0);
			}
			else
			{
				_featuredHeight = _containerHeight;
			}
		}

		/// <summary>
		/// Forwards disposal to the base component.
		/// </summary>
		public void Dispose()
		{
			base.Dispose();
		}
	}
}
