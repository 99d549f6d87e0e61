/*
 * Finds or creates the shared-map container for a call and wraps it in a CallSharedMapContainer.
 * The provider's call-to-container mapping is checked first. When none exists, a new container is
 * created and registered. If another client registered first, the new container is disconnected
 * and the existing mapping is used. Failed attempts are retried every 2 seconds up to 15 times,
 * with progress sent as messenger messages. Cancel stops the loop through one shared
 * CancellationTokenSource, which the next GetCallSharedMap replaces once it has been cancelled.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Messages = Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.Services.Call;

internal class CallSharedMapContainerService : ServiceBase
{
    /// <summary>
    /// With 15 attempts and 2000 ms between them, a lookup that keeps failing waits 14 times, about
    /// 28 seconds plus the attempts themselves, before giving up.
    /// </summary>
    private const int NumRetries = 15;
    private const int RetryPeriodMs = 2000;
    private readonly ICallContainerMapsProvider _callContainerMapsProvider;
    private readonly IFluidServiceProvider _fluidServiceProvider;
    private readonly ILogger<CallSharedMapContainerService> _logger;
    /// <summary>
    /// Shared by every GetCallSharedMap call; Cancel cancels it, and GetCallSharedMap swaps in a
    /// new source if it finds this one cancelled.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new();

    public CallSharedMapContainerService(IBaseServices baseServices, IFluidServiceProvider fluidServiceProvider, ICallContainerMapsProvider callContainerMapsProvider, ILoggerFactory loggerFactory) : base(baseServices)
    {
        _callContainerMapsProvider = callContainerMapsProvider;
        _fluidServiceProvider = fluidServiceProvider;
        _logger = loggerFactory.CreateLogger<CallSharedMapContainerService>();
    }

    public async Task<CallSharedMapContainer> GetCallSharedMap(string userName, string userId, string callId)
    {
        ISharedMapContainer? sharedMapContainer = null;
        CallSharedMapContainer? callSharedMapContainer = null;
        int retryCount = 0;

        // Without this reset, a source cancelled by an earlier Cancel would make every later
        // lookup run with an already-cancelled token.
        if (_cancellationTokenSource.IsCancellationRequested)
        {
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        do
        {
            //get an existing call container if it exists
            var (callContainerMap, exists) = await _callContainerMapsProvider.GetCallContainerMapAsync(callId, _cancellationTokenSource.Token);

            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                // A null map with exists true creates nothing, so the pass falls to the failure
                // branch and is retried.
                if (callContainerMap != null)
                {
                    _logger.LogTrace("CallSharedMapContainerService: call container map found - {CallId}:{ContainerId}", callContainerMap.CallId, callContainerMap.ContainerId);
                    sharedMapContainer = await _fluidServiceProvider.GetSharedMapContainerAsync(userName, userId, callContainerMap.ContainerId);
                }
                else if (!exists) //no container exists at this point, create a new call container
                {
                    _logger.LogTrace("CallSharedMapContainerService: call container map not found - creating one now");

                    sharedMapContainer = await _fluidServiceProvider.CreateSharedMapContainerAsync(userName, userId);

                    if (sharedMapContainer != null)
                    {
                        try
                        {
                            _logger.LogTrace("CallSharedMapContainerService: adding call container map {CallId}:{ContainerId}", callId, sharedMapContainer.ContainerId);
                            // Registration can race with another client for the same callId; the
                            // provider reports the losing side with
                            // CallContainerMapAlreadyExistsException.
                            callContainerMap = await _callContainerMapsProvider.AddCallContainerMapAsync(new() { CallId = callId, ContainerId = sharedMapContainer.ContainerId }, _cancellationTokenSource.Token);
                        }
                        catch (CallContainerMapAlreadyExistsException)
                        {
                            _logger.LogTrace("CallSharedMapContainerService: CallContainerMap already existed and ours was not needed...cleaning up");
                            // The container created here is dropped because the mapping points
                            // elsewhere. The mapping is then re-read and the winning container is
                            // opened.
                            await sharedMapContainer.DisconnectAsync();
                            sharedMapContainer = null;

                            //try again - this should not fail
                            (callContainerMap, exists) = await _callContainerMapsProvider.GetCallContainerMapAsync(callId, _cancellationTokenSource.Token);

                            if (callContainerMap != null) //another user got one while we were trying to add ours
                            {
                                _logger.LogTrace("CallSharedMapContainerService: using pre-existing CallContainerMap {CallId}:{ContainerId}", callContainerMap.CallId, callContainerMap.ContainerId);
                                sharedMapContainer = await _fluidServiceProvider.GetSharedMapContainerAsync(userName, userId, callContainerMap.ContainerId);
                            }
                        }
                    }
                }
            }

            // Success needs a mapping, a container with a non-empty id and no cancellation. The
            // Connect message carries the new wrapper to listeners.
            if (callContainerMap != null && sharedMapContainer != null && !string.IsNullOrEmpty(sharedMapContainer.ContainerId) && !_cancellationTokenSource.IsCancellationRequested)
            {
                _logger.LogTrace("CallSharedMapContainerService: using CallContainerMap {CallId}:{ContainerId}", callContainerMap.CallId, callContainerMap.ContainerId);
                callSharedMapContainer = new CallSharedMapContainer(sharedMapContainer);
                MessengerService.Send(new Messages.CallContainerMessage(Messages.CallContainerMessageType.Connect, callSharedMapContainer));
            }
            else
            {
                _logger.LogError("CallSharedMapContainerService: SOMETHING WENT WRONG - COULD NOT CREATE CALL SHARED MAP CONTAINER...");

                // Any container opened during a failed pass is disconnected, so a retry does not
                // leave it open.
                if (sharedMapContainer != null)
                {
                    await sharedMapContainer.DisconnectAsync();
                    sharedMapContainer = null;
                }

                if (!_cancellationTokenSource.IsCancellationRequested)
                {
                    retryCount++;

                    // The 15th failure sends CreateFailure and skips the delay; earlier failures
                    // send CreateFailureRetrying and wait. In this branch callSharedMapContainer
                    // is still null, so both messages carry null.
                    if (retryCount == NumRetries)
                    {
                        MessengerService.Send(new Messages.CallContainerMessage(Messages.CallContainerMessageType.CreateFailure, callSharedMapContainer));
                    }
                    else
                    {
                        MessengerService.Send(new Messages.CallContainerMessage(Messages.CallContainerMessageType.CreateFailureRetrying, callSharedMapContainer));

                        try
                        {
                            // Cancel during the wait ends it with TaskCanceledException, which is
                            // logged; the loop condition then sees the cancellation and exits.
                            await Task.Delay(RetryPeriodMs, _cancellationTokenSource.Token);
                        }
                        catch (TaskCanceledException ex)
                        {
                            _logger.LogTrace("CallSharedmMapContainerService: {exMessage}", ex.Message);
                        }
                    }
                }
            }
        } while (callSharedMapContainer == null && retryCount < NumRetries && !_cancellationTokenSource.IsCancellationRequested);

        // Null when the loop ends through cancellation or after the last retry.
        return callSharedMapContainer;
    }

    public void Cancel()
    {
        _cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Cancels first, so a GetCallSharedMap still retrying stops. It then announces Disconnect with
    /// no container and disconnects the wrapper.
    /// </summary>
    public async Task DisconnectAsync(CallSharedMapContainer callSharedMapContainer)
    {
        Cancel();
        MessengerService.Send(new Messages.CallContainerMessage(Messages.CallContainerMessageType.Disconnect, null));
        await callSharedMapContainer.DisconnectAsync();
    }
}
