using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IIdaReferenceViewModel : IViewModelBase
{
    IdaReferenceDM Reference { get; set; }

    /// <summary>
    /// Records user feedback vote for IDA reference.  The vote is an enum value from
    /// <see cref="IdaReferenceDM.VoteValue"/>
    /// </summary>
    IAsyncRelayCommand<IdaReferenceDM.VoteValue> VoteCommand { get; }
}
