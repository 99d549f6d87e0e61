namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class CallSpotlightViewModel
{
    private void HandleSpotlightedParticipantsChanged()
    {
        SpotlightedParticipants = _mapper.Map<List<SpotlightedParticipant>>(_callService.SpotlightedParticipants);
        SpotlightCommandsNotifyCanExecuteChanged();
    }
}
