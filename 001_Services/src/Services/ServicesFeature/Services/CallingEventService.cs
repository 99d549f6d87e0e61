using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.CallEvents;
using Selrodex.UnifiedClient.Utility.Extensions.HttpStatusCodeExtensions;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;

namespace Selrodex.UnifiedClient.Services;

public class CallingEventService : ServiceBase, ICallingEventService, IDisposable
{
    private readonly ICallingEventWebProvider callingEventWebProvider;
    private readonly IAuthService authService;
    private readonly ICallService callService;
    private readonly IContactsServiceSingleton contactsServiceSingleton;
    private readonly ILogger logger;
    private readonly List<CallEvent> queuedEvents = new();
    private CancellationTokenSource? callKeepAliveCts;
    private string? activeCallServerCallId;
    private bool isProcessingQueue;

    private const int CallKeepAliveMs = 60000;

    public CallingEventService(
        ICallingEventWebProvider callingEventWebProvider,
        ICallService callService,
        IContactsServiceSingleton contactsServiceSingleton,
        IAuthService authService,
        ILogger<CallingEventService> logger,
        IBaseServices baseServices) : base(baseServices)
    {
        this.callingEventWebProvider = callingEventWebProvider;
        this.callService = callService;
        this.authService = authService;
        this.contactsServiceSingleton = contactsServiceSingleton;
        this.logger = logger;

        RegisterEvents();
    }

    private bool disposed = false;
    ~CallingEventService()
    {
        Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                UnregisterEvents();
            }

            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #region Events

    private void RegisterEvents()
    {
        MessengerService.Register<CallMessage>(this, HandleCallMessage);
    }

    private void UnregisterEvents()
    {
        MessengerService.UnregisterAll(this);
    }

    #endregion Events

    #region Helpers

    private async Task<string> GetServerCallIdAsync()
    {
        string serverCallId = string.Empty;
        try
        {
            serverCallId = await callService.GetServerCallIdAsync();
        }
        catch (Exception e)  {
            logger.LogError(e, "Problem retrieving server call id for knowledge collection: {Message}", e.Message);
        }
        return serverCallId;
    }

    private void StartCallKeepAlive()
    {
        this.StopCallKeepAlive();
        this.callKeepAliveCts = new CancellationTokenSource();
        _ = SendCallKeepAliveAsync(CallKeepAliveMs, this.callKeepAliveCts.Token);
    }

    private void StopCallKeepAlive()
    {
        if (this.callKeepAliveCts is not null)
        {
            this.callKeepAliveCts.Cancel();
            this.callKeepAliveCts = null;
        }
    }

    private async Task SendCallKeepAliveAsync(int intervalMs, CancellationToken cancellationToken)
    {
        using PeriodicTimer timer = new(TimeSpan.FromMilliseconds(intervalMs));
        while (!cancellationToken.IsCancellationRequested && await timer.WaitForNextTickAsync(cancellationToken))
        {
            if (!string.IsNullOrEmpty(this.activeCallServerCallId))
            {
                if (queuedEvents.Count > 0)
                {
                    // any queued events will include a keepalive
                    await this.SendAllQueuedEventsAsync();
                }
                else
                {
                    var callEvent = new CallEvent { EventType = CallEventType.KeepAlive, ServerCallId = this.activeCallServerCallId };
                    await this.SendCallEventAsync(callEvent);
                }
            }
        }
        this.StopCallKeepAlive();
    }

    private async void HandleCallMessage(object o, CallMessage callMessage)
    {
        if (callMessage.Type == CallMessageType.StateChanged && callMessage.State == CallState.Connected)
        {
            this.activeCallServerCallId = await this.GetServerCallIdAsync();

            // only start the keep-alive if teams has given us a server call id
            if (this.activeCallServerCallId is not null)
            {
                this.StartCallKeepAlive();
            }
        }

        if (!string.IsNullOrEmpty(this.activeCallServerCallId))
        {
            var callEvent = this.CreateCallEvent(callMessage);
            if (callEvent is not null)
            {
                await this.QueueAndSendEvent(callEvent);
            }
        }

        if (callMessage.Type == CallMessageType.StateChanged && callMessage.State == CallState.Disconnected)
        {
            this.activeCallServerCallId = null;
            this.StopCallKeepAlive();

            this.queuedEvents.Clear();
        }
    }

    private Models.CallEvents.CallEvent? CreateCallEvent(CallMessage callMessage)
    {
        var type = CallEventType.Unknown;
        var addedParticipants = new List<CallEventParticipant>();
        var removedParticipants = new List<CallEventParticipant>();
        switch (callMessage.Type)
        {
            case CallMessageType.StateChanged:
                if (callMessage.State == CallState.Connected)
                {
                    type = CallEventType.CallStarted;
                    addedParticipants = CallEvent.Map(this.callService.RemoteParticipantInfos);
                    addedParticipants.ForEach(p => {
                        if(string.IsNullOrEmpty(p.Name))
                        {
                            p.Name = contactsServiceSingleton.Instance.FindContactById(p.UserId)?.Name ?? Strings.Unknown;
                        }
                    });
                    addedParticipants.Add(new CallEventParticipant { Name = this.callService.DisplayName, UserId = this.callService.UserId, IsTeamsUser = false });
                }
                else if (callMessage.State == CallState.Disconnected)
                {
                    type = CallEventType.CallEnded;
                }
                break;

            case CallMessageType.RemoteParticipantStateChanged:
                type = CallEventType.ParticipantStateChanged;
                addedParticipants = CallEvent.Map(callMessage.Added);
                removedParticipants = CallEvent.Map(callMessage.Removed);
                break;
        }
        var starterAcsId = this.callService.ActiveCallInfo.IsIncoming ? this.callService.ActiveCallInfo.CallerId : this.callService.UserId;
        return type == CallEventType.Unknown ? null : new Models.CallEvents.CallEvent
        {
            EventType = type,
            ReporterId = authService.User?.UserId ?? string.Empty,
            ServerCallId = this.activeCallServerCallId ?? string.Empty,
            MeetingId = this.callService.ActiveCallInfo.MeetingId,
            Topic = this.callService.ActiveCallInfo.Topic,
            IsTeamsCall = this.callService.IsTeamsMeeting,
            StartedByAcsId = starterAcsId,
            AddedParticipants = addedParticipants,
            RemovedParticipants = removedParticipants
        };
    }

    private async Task QueueAndSendEvent(Models.CallEvents.CallEvent callEvent)
    {
        this.queuedEvents.Add(callEvent);
        await this.SendAllQueuedEventsAsync();
    }

    private async Task SendAllQueuedEventsAsync()
    {
        if (!this.isProcessingQueue) // only allow one process at a time
        {
            try
            {
                this.isProcessingQueue = true;
                while (queuedEvents.Count > 0)
                {
                    // chunk until complete
                    var batch = queuedEvents.Take(Math.Min(10, queuedEvents.Count)).ToList();
                    if (!await this.SendCallEventsAsync(batch))
                    {
                        break;
                    }
                    batch.ForEach(c => this.queuedEvents.Remove(c));
                }
            }
            finally
            {
                this.isProcessingQueue = false;
            }
        }
    }

    private async Task<bool> SendCallEventAsync(Models.CallEvents.CallEvent callEvent)
    {
        return await SendCallEventsAsync(new List<Models.CallEvents.CallEvent> { callEvent });
    }

    private async Task<bool> SendCallEventsAsync(List<Models.CallEvents.CallEvent> callEvents)
    {
        try
        {
            var apiResult = await this.callingEventWebProvider.CreateCallEventsAsync(callEvents);
            if (!apiResult.StatusCode.IsSuccessStatusCode())
            {
                logger.LogError("Problem sending call events: {StatusCode}", apiResult.StatusCode);
                return false; // do not remove anything from the queue. This will resend the previous events
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Problem sending call events: {Message}", e.Message);
            return false; // do not remove anything from the queue. This will resend the previous events
        }

        return true;
    }

    #endregion Helpers
}
