namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// The ACS user token of a call agent, with the callback that fetches a new one when it is about to expire.
/// </summary>
public class CommunicationTokenCredential(string initialToken, bool refreshProactively = false, Func<Task<string?>>? refreshCallback = null)
{
    public string InitialToken { get; } = initialToken;

    public bool RefreshProactively { get; } = refreshProactively;

    public Func<Task<string?>>? RefreshCallback { get; } = refreshCallback;
}
