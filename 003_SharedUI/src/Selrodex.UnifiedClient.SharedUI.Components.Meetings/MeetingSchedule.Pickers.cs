namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings;

// The date and time pickers of the schedule form: set the meeting parameter and keep the end after the start.
public partial class MeetingSchedule
{
    private Task SetFromDateAsync(DateTime? date)
    {
        viewModel.MeetingParameters.FromDate = date;
        viewModel.StartTimeChanged();
        return InvokeAsync(StateHasChanged);
    }

    private Task SetFromTimeAsync(TimeSpan? time)
    {
        viewModel.MeetingParameters.FromTime = time;
        viewModel.StartTimeChanged();
        return InvokeAsync(StateHasChanged);
    }

    private Task SetToDateAsync(DateTime? date)
    {
        viewModel.MeetingParameters.ToDate = date;
        viewModel.EndTimeChanged();
        return InvokeAsync(StateHasChanged);
    }

    private Task SetToTimeAsync(TimeSpan? time)
    {
        viewModel.MeetingParameters.ToTime = time;
        viewModel.EndTimeChanged();
        return InvokeAsync(StateHasChanged);
    }
}
