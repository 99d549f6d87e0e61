/*
 * Keeps a cache of call transcripts keyed by knowledge collection and call, and downloads a
 * transcript from the provider only when the cache has no copy or the provider's status reports a
 * newer last-modified time. GetTranscriptAsync first gets a status from GetTranscriptStatusAsync,
 * which uses cached metadata when the provider returns no status, and then serves the cached copy
 * or downloads a new one. Summaries are not cached: reads go to the provider after a status check.
 * Updates split the text into lines and report the outcome through messenger messages. The cache
 * is shared by all these methods and is emptied whenever a login or logout message arrives.
 */
#region

using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.CallTranscript;
using Microsoft.Extensions.Logging;
using CallTranscript = Selrodex.UnifiedClient.Services.Models.CallTranscript.CallTranscript;
using CallTranscriptSummary = Selrodex.UnifiedClient.Services.Models.CallTranscript.CallTranscriptSummary;
using CallTranscriptStatus = Selrodex.UnifiedClient.Services.Models.CallTranscript.CallTranscriptStatus;

#endregion

namespace Selrodex.UnifiedClient.Services;

/// <summary>
///     Contains methods and properties for working with call transcripts.
/// </summary>
/// <seealso cref="Selrodex.UnifiedClient.Services.ServiceBase" />
/// <seealso cref="Selrodex.UnifiedClient.Services.ICallTranscriptService" />
public class CallTranscriptService : ServiceBase, ICallTranscriptService, IRecipient<LoginMessage>
{
    #region Constructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="CallTranscriptService" /> class.
    /// </summary>
    public CallTranscriptService(IBaseServices baseServices,
                                 ICallTranscriptProvider callTranscriptProvider,
                                 ILogger<CallTranscriptService> logger)
        : base(baseServices)
    {
        _callTranscriptProvider = callTranscriptProvider;
        _logger = logger;

        // RegisterAll subscribes this instance for the message type of each IRecipient interface
        // the class implements, which is how Receive gets LoginMessage.
        MessengerService.RegisterAll(this);
    }

    #endregion Constructors

    #region Members

    /// <summary>
    /// "\r\n" is listed before "\r" and "\n" so that a Windows line break is matched as one
    /// separator. Either way, empty entries are removed, so "a\r\nb" splits to ["a", "b"].
    /// </summary>
    private static readonly string[] separator = { "\r\n", "\r", "\n" };

    private readonly ICallTranscriptProvider _callTranscriptProvider;
    /// <summary>
    /// Keys have the form "{knowledgeCollectionId}:{callId}". The same call id under two
    /// collections therefore gets two separate entries.
    /// </summary>
    private readonly Dictionary<string, CallTranscript> _callTranscripts = new();
    private readonly ILogger _logger;

    #endregion Members

    #region Properties

    #endregion Properties

    #region Methods

    /// <summary>
    ///     Gets a call transcript if available.
    /// </summary>
    /// <param name="callId"></param>
    /// <param name="cancellationToken"></param>
    public async Task<CallTranscript?> GetTranscriptAsync(string knowledgeCollectionId,
                                                          string callId,
                                                          CancellationToken? cancellationToken = default)
    {
        // A blank collection or call id is logged and returns null without contacting the
        // provider.
        if (string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            _logger.LogError("Invalid knowledge collection Id in {functionName}: knowledgeCollectionId={knowledgeCollectionId}.",
                             nameof(GetTranscriptAsync),
                             knowledgeCollectionId);

            return null;
        }

        if (string.IsNullOrWhiteSpace(callId))
        {
            _logger.LogError("Invalid call Id passed to {functionName}: callId={callId}.",
                             nameof(GetTranscriptAsync),
                             callId);

            return null;
        }

        // A status is fetched before the cache is checked, so a cached copy is used only while the
        // status says the transcript exists. If the status reports Exists false, the method
        // returns null even when the cache holds an entry for this key.
        var transcriptStatus = await GetTranscriptStatusAsync(knowledgeCollectionId, callId, cancellationToken);

        CallTranscript? callTranscript = null;

        if (transcriptStatus.Exists)
        {
            //
            // Try to return the cached transcript.
            //
            if (_callTranscripts.TryGetValue($"{knowledgeCollectionId}:{callId}", out var cachedTranscript)
                && cachedTranscript.LastModified >= transcriptStatus.LastModified)
            {
                // The cached copy counts as current when its LastModified is at or after the
                // status time. For example, a copy cached at 10:00 is stale against a status of
                // 10:05 and is downloaded again. When the status came from the cache fallback, the
                // times are equal, so the cached copy is served.
                callTranscript = cachedTranscript;
            }

            //
            // Cached transcript not available, download the transcript from the server.
            //
            if (callTranscript == null)
            {
                // This runs on a cache miss or a stale entry. If the download returns null, the
                // old entry is left in the cache and the method returns null.
                callTranscript = await _callTranscriptProvider.DownloadTranscriptAsync(knowledgeCollectionId,
                                                                                       callId,
                                                                                       cancellationToken ?? CancellationToken.None);

                if (callTranscript != null)
                {
                    // The indexer adds the entry or replaces the stale one under the same key.
                    _callTranscripts[$"{knowledgeCollectionId}:{callId}"] = callTranscript.Value;
                }
            }
        }

        // Null means invalid ids, a status with Exists false, or a failed download.
        return callTranscript;
    }

    /// <summary>
    ///     Gets the call transcript status if present.
    /// </summary>
    /// <param name="callId">The call id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task<CallTranscriptStatus> GetTranscriptStatusAsync(string knowledgeCollectionId,
                                                                     string callId,
                                                                     CancellationToken? cancellationToken = default)
    {
        // This default, marked as not existing with LastModified at MinValue, is what callers get
        // for blank ids. It is also returned when neither the provider nor the cache knows the
        // call.
        var transcriptStatus = new CallTranscriptStatus
        {
            CallId = callId,
            Exists = false,
            LastModified = DateTimeOffset.MinValue
        };

        if (string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            _logger.LogError("Invalid knowledge collection Id in {functionName}: knowledgeCollectionId={knowledgeCollectionId}.",
                             nameof(GetTranscriptStatusAsync),
                             knowledgeCollectionId);

            return transcriptStatus;
        }

        if (string.IsNullOrWhiteSpace(callId))
        {
            _logger.LogError("Invalid call Id passed to {functionName}: callId={callId}.",
                             nameof(GetTranscriptStatusAsync),
                             callId);

            return transcriptStatus;
        }

        // A null result means the provider supplied no status. That case falls through to the
        // cache lookup below.
        var result = await _callTranscriptProvider.GetTranscriptStatusAsync(knowledgeCollectionId, callId, cancellationToken ?? CancellationToken.None);

        if (result.HasValue)
        {
            transcriptStatus = result.Value;
        }
        else
        {
            // With no provider status, a cached transcript stands in: the status is marked as
            // existing with the cached LastModified. GetTranscriptAsync then returns that cached
            // copy instead of null.
            if (_callTranscripts.TryGetValue($"{knowledgeCollectionId}:{callId}",
                                             out var cachedTranscript))
            {
                transcriptStatus = new CallTranscriptStatus
                {
                    CallId = callId,
                    Exists = true,
                    LastModified = cachedTranscript.LastModified
                };
            }
        }

        return transcriptStatus;
    }

    /// <summary>
    ///     Gets the call transcript summary, if present.
    /// </summary>
    /// <param name="callId">The call id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task<CallTranscriptSummary?> GetTranscriptSummaryAsync(string knowledgeCollectionId,
                                                                        string callId,
                                                                        CancellationToken? cancellationToken = default)
    {
        // The same blank-id checks as the transcript methods apply here, returning null without a
        // provider call.
        if (string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            _logger.LogError("Invalid knowledge collection Id in {functionName}: knowledgeCollectionId={knowledgeCollectionId}.",
                             nameof(GetTranscriptSummaryAsync),
                             knowledgeCollectionId);

            return null;
        }

        if (string.IsNullOrWhiteSpace(callId))
        {
            _logger.LogError("Invalid call Id passed to {functionName}: callId={callId}.",
                             nameof(GetTranscriptSummaryAsync),
                             callId);

            return null;
        }

        // The provider's status is checked first. Its result may be null, and a null status is
        // treated the same as Exists false.
        var transcriptStatus = await _callTranscriptProvider.GetTranscriptSummaryStatusAsync(knowledgeCollectionId,
                                                                                             callId,
                                                                                             cancellationToken ?? CancellationToken.None);

        if (transcriptStatus?.Exists == true)
        {
            // The summary is fetched fresh on every call and is never stored in the transcript
            // cache.
            return await _callTranscriptProvider.GetTranscriptSummaryAsync(knowledgeCollectionId, callId, cancellationToken ?? CancellationToken.None);
        }

        return null;
    }

    /// <summary>
    ///     Updates the call transcript summary,
    /// </summary>
    /// <param name="callId">The call id.</param>
    /// <param name="updatedSummary">The updated summary text.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task UpdateTranscriptSummaryAsync(string knowledgeCollectionId,
                                                   string callId,
                                                   string updatedSummary,
                                                   CancellationToken? cancellationToken = default)
    {
        // This stays null unless the provider call below is reached.
        var callTranscriptSummary = default(CallTranscriptSummary?);
        if (string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            _logger.LogError("Invalid knowledge collection Id in {functionName}: knowledgeCollectionId={knowledgeCollectionId}.",
                             nameof(UpdateTranscriptSummaryAsync),
                             knowledgeCollectionId);

            // Failures are reported to listeners as an UpdateSummaryFailed message instead of an
            // exception. The callId in that message may itself be blank.
            MessengerService.Send(new CallTranscriptServiceMessage(CallTranscriptServiceMessageType.UpdateSummaryFailed, callId));
            return;
        }

        if (string.IsNullOrWhiteSpace(callId))
        {
            _logger.LogError("Invalid call Id passed to {functionName}: callId={callId}.",
                             nameof(UpdateTranscriptSummaryAsync),
                             callId);
            MessengerService.Send(new CallTranscriptServiceMessage(CallTranscriptServiceMessageType.UpdateSummaryFailed, callId));
            return;
        }

        // Each line is trimmed and blank lines are dropped. For example, "First point\r\n\r\n
        // Second  \n" becomes ["First point", "Second"].
        var updatedLines = updatedSummary.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        callTranscriptSummary = await _callTranscriptProvider.UpdateTranscriptSummaryAsync(knowledgeCollectionId,
                                                                                          callId,
                                                                                          updatedLines,
                                                                                          cancellationToken ?? CancellationToken.None);

        if (callTranscriptSummary.HasValue)
        {
            // The success message carries the summary returned by the provider, so listeners can
            // show the stored text rather than the text that was submitted.
            MessengerService.Send(new CallTranscriptServiceMessage(CallTranscriptServiceMessageType.SummaryUpdated,
                                                                   callId,
                                                                   callTranscriptSummary));
        }
        else
        {
            // A null result from the provider is reported with the same failure message used for
            // invalid ids.
            MessengerService.Send(new CallTranscriptServiceMessage(CallTranscriptServiceMessageType.UpdateSummaryFailed, callId));
        }
    }

    /// <summary>
    ///     Receives the specified login message.
    /// </summary>
    /// <param name="loginMessage">The login message.</param>
    public void Receive(LoginMessage loginMessage)
    {
        // The cache is cleared on both login and logout, so each session starts empty and never
        // serves transcripts cached under an earlier session. Other login message types leave the
        // cache untouched.
        if (loginMessage.Type == LoginMessageType.LoggedIn || loginMessage.Type == LoginMessageType.LoggedOut)
        {
            _callTranscripts.Clear();
        }
    }

    #endregion Methods
}
