/*
 * Counts up and down votes; the modified date starts at MinValue.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class Voting
{
    public int UpVotes { get; set; }
    public int DownVotes { get; set; }
    public DateTimeOffset VoteModifiedDate { get; set; } = DateTimeOffset.MinValue;
}
