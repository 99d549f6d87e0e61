/*
 * Contract for requesting snapshots from other call participants and tracking uploads in both
 * directions, with support flags held in a concurrent dictionary, plus a key for a shared call
 * setting.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Call;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Services.Call;

public interface IRemoteCaptureService :
    IServiceBase
{
    bool RemoteCaptureEnabled { get; }
    /// <summary>
    /// These are observable collections, so bound views see items as they are added and removed.
    /// </summary>
    ObservableCollection<RemoteCaptureAction> CurrentRemoteUploads { get; }
    ObservableCollection<RemoteCaptureAction> CurrentLocalUploads { get; }
    ConcurrentDictionary<string, bool> RemoteCaptureSupported { get; }
    RemoteCaptureAction CurrentLocalSnapshot { get; }
    string CurrentRemoteSnapshotUuid { get; }
    Task<bool> RequestRemoteSnapshotAsync(string participantId, string guestToken, MediaStreamType streamType);
}

public static class SharedCallSettings
{
    /// <summary>
    /// Key name for the system call language setting.
    /// </summary>
    public const string SystemCallLanguageKey = "SystemCallLanguage";
}
