using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;


public interface IIdaCaptionSuggestionsViewModel
{
    /// <summary>
    /// True once the ClosedCaptionsTranslation is running and registered with the OsNAssetTracker
    /// </summary>
    bool IsClosedCaptionsTranslationActive { get; }
    /// <summary>
    /// The list of suggested responses
    /// </summary>
    IdaSuggestedResponseDMList SuggestedResponses { get; }
    /// <summary>
    /// Determines whether IDA suggestions should be enabled
    /// </summary>
    /// <remarks>
    /// Currently use to determine iOS Teleporter controls visibility
    /// </remarks>
    bool IsSuggestionsEnabled { get; }
    /// <summary>
    /// The maximum number of final captions to track
    /// </summary>
    int MaxFinalCaptions { get; set; }
    /// <summary>
    /// The amount of time to wait before updating captions
    /// </summary>
    /// <remarks>
    /// Default = <see cref="Constants.IdaClosedCaptions.DefaultCaptionUpdateDelayMs"/>
    /// </remarks>
    int CaptionUpdateDelayMs { get; set; }
    /// <summary>
    /// The final closed caption values for the current contact, in the order that they were received
    /// from the most recent ContactUpdated event that contained a ClosedCaption
    /// </summary>
    IReadOnlyCollection<ContactClosedCaption> FinalCaptions { get; }
    /// <summary>
    /// The partial closed caption values for the current contact, in the order that they were received
    /// from the most recent ContactUpdated event that contained a ClosedCaption
    /// </summary>
    IReadOnlyCollection<ContactClosedCaption> PartialCaptions { get; }
    /// <summary>
    /// <see cref="IAsyncRelayCommand"/> for getting a response to a prompt
    /// </summary>
    IAsyncRelayCommand<ContactClosedCaption> GetSuggestionCommand { get; }
}
