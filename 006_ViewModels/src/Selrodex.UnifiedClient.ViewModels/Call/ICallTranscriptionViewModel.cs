/*
 * Transcription state for a call: whether the call is active, whether transcription is on, and the
 * spoken language; implementations must also be disposable.
 */
using System;
using System.ComponentModel;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICallTranscriptionViewModel : IViewModelBase<CallNotificationCodeDM>, IDisposable, INotifyPropertyChanged
{
    bool IsCallActive { get; }

    bool IsCallTranscriptionOn { get; }

    string SpokenLanguage { get; }
}
