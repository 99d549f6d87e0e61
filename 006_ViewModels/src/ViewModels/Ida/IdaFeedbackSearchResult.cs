/*
 * Holds up and down vote counts and the time votes last changed. That time stays
 * DateTimeOffset.MinValue until it is set.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using Selrodex.UnifiedClient.Services.Models.Ida;
using System;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class VotingDM
{
    public int UpVotes       { get; set; }
    public int DownVotes     { get; set; }

    public DateTimeOffset VoteModifiedDate { get; set; } = DateTimeOffset.MinValue;
}

}
