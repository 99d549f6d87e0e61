/*
 * Holds a handle to a browser-side database of recording blobs and passes add, delete, size and
 * enumeration requests to JavaScript functions together with that handle. A login message opens
 * the database and clears its store, and a logout message clears, closes and releases it.
 * JSExceptions from these calls are logged and turned into default results rather than thrown. The
 * constructor registers the instance as a messenger recipient through Initialization.
 */
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.JS;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Services.MediaRecorder;

public class RecordingBlobObjectStoreService : ServiceBase<RecordingBlobObjectStoreNotificationCode>,
    IRecordingBlobObjectStoreService, 
    IRecipient<LoginMessage>
{
    private readonly IJSModuleHelper _jsRecordingBlobObjectStoreService;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;

    /// <summary>
    /// Null before login, after logout or when opening failed; the public methods pass it to
    /// JavaScript as it is.
    /// </summary>
    private IJSObjectReference? _jsRecordingBlobDbInstance;

    public RecordingBlobObjectStoreService(IBaseServices baseServices,
        IJSModuleHelper jsRecordingBlobObjectStoreService,
        ILoggerFactory loggerFactory)
        : base(baseServices)
    {
        _jsRecordingBlobObjectStoreService = jsRecordingBlobObjectStoreService;
        _jsRecordingBlobObjectStoreService.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/", 2);
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<RecordingBlobObjectStoreService>();

        // The task is already complete when assigned; its only work is registering the message
        // handlers.
        Initialization = InitializeAsync();
    }

    /// <summary>
    /// A JSException is logged and swallowed, so the caller cannot tell whether the blob was
    /// written.
    /// </summary>
    public async Task AddRecordingBlobToObjectStoreAsync(string recordingId, string recordingBlobUrl)
    {
        try
        {
            await _jsRecordingBlobObjectStoreService.InvokeVoidAsync("writeRecordingBlobToDb", _jsRecordingBlobDbInstance,
                    recordingId, recordingBlobUrl);
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(AddRecordingBlobToObjectStoreAsync)}");
        }
    }

    public async Task DeleteAllRecordingBlobsByRecordingIdAsync(string recordingId)
    {
        try
        {
            await _jsRecordingBlobObjectStoreService.InvokeVoidAsync("deleteAllRecordingDataByRecordingId",
                    _jsRecordingBlobDbInstance, recordingId);
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(DeleteAllRecordingBlobsByRecordingIdAsync)}");
        }
    }

    /// <summary>
    /// Returns 0 when JavaScript throws, which looks the same as a recording with no stored data.
    /// </summary>
    public async Task<long> GetRecordingTotalSizeAsync(string recordingId)
    {
        var totalSize = 0L;

        try
        {
            totalSize = await _jsRecordingBlobObjectStoreService.InvokeAsync<long>("getRecordingDataTotalSize",
                _jsRecordingBlobDbInstance, recordingId);
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(GetRecordingTotalSizeAsync)}");
        }

        return totalSize;
    }

    /// <summary>
    /// Yields null when no database handle is open or a JSException is thrown; otherwise the
    /// JavaScript enumerable is wrapped together with the recording id.
    /// </summary>
    public async Task<RecordingBlobObjectStoreEnumerable> GetRecordingBlobObjectStoreEnumerableAsync(string recordingId)
    {
        RecordingBlobObjectStoreEnumerable? enumerable = null;

        try
        {
            if (_jsRecordingBlobDbInstance is not null)
            {
                var jsEnumerable = await _jsRecordingBlobObjectStoreService.InvokeAsync<IJSObjectReference>(
                        "createRecordingBlobObjectStoreEnumerable", _jsRecordingBlobDbInstance, recordingId);

                enumerable = new RecordingBlobObjectStoreEnumerable(jsEnumerable, recordingId, _loggerFactory);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex,
                $"Exception in {nameof(GetRecordingBlobObjectStoreEnumerableAsync)}");
        }

        return enumerable!;
    }

    /// <summary>
    /// Login opens the database and empties the store, so each session starts with no blobs, and
    /// DbCreated is sent only when opening succeeded. Logout releases everything; other message
    /// types are ignored.
    /// </summary>
    public async void Receive(LoginMessage loginMessage)
    {
        if (loginMessage.Type == LoginMessageType.LoggedIn)
        {
            _jsRecordingBlobDbInstance = await OpenDatabaseAsync();
            // When opening failed the handle is null and ClearObjectStoreAsync skips the call.
            await ClearObjectStoreAsync();

            if (_jsRecordingBlobDbInstance is not null)
            {
                MessengerService.Send(new RecordingBlobObjectStoreMessage(RecordingBlobObjectStoreMessageType.DbCreated));
            }
            else
            {
                _logger.LogWarning("Failed to open recording blob database connection. Recording will not be available.");
            }
        }
        else if (loginMessage.Type == LoginMessageType.LoggedOut)
        {
            await CleanUpDatabaseAsync();
        }
    }

    /// <summary>
    /// Registration is synchronous, so a completed task is returned.
    /// </summary>
    private Task InitializeAsync()
    {
        RegisterEvents();

        return Task.CompletedTask;
    }

    private void RegisterEvents()
    {
        MessengerService.RegisterAll(this);
    }

    private async Task<IJSObjectReference?> OpenDatabaseAsync()
    {
        IJSObjectReference? jsDbInstance = null;

        try
        {
            jsDbInstance = await _jsRecordingBlobObjectStoreService.InvokeAsync<IJSObjectReference>("openDatabase");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(OpenDatabaseAsync)}");
        }

        return jsDbInstance;
    }

    private async Task CloseDatabaseAsync()
    {
        try
        {
            if (_jsRecordingBlobDbInstance is not null)
            {
                await _jsRecordingBlobObjectStoreService.InvokeVoidAsync("closeDatabase", _jsRecordingBlobDbInstance);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(CloseDatabaseAsync)}");
        }
    }

    private async Task ClearObjectStoreAsync()
    {
        try
        {
            if (_jsRecordingBlobDbInstance is not null)
            {
                await _jsRecordingBlobObjectStoreService.InvokeVoidAsync("clearRecordingBlobObjectStore",
                    _jsRecordingBlobDbInstance);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, $"Exception in {nameof(ClearObjectStoreAsync)}");
        }
    }

    /// <summary>
    /// Clears the stored blobs, closes the connection, releases the interop handle and nulls the
    /// field, in that order; without a handle it does nothing.
    /// </summary>
    private async Task CleanUpDatabaseAsync()
    {
        if (_jsRecordingBlobDbInstance is not null)
        {
            await ClearObjectStoreAsync();
            await CloseDatabaseAsync();
            await _jsRecordingBlobDbInstance.DisposeAsync();
            _jsRecordingBlobDbInstance = null;
        }
    }
}
