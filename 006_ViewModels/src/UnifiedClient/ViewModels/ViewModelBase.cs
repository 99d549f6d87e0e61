/*
 * Base view model with a busy flag and a helper that runs async work one call at a time while that
 * flag is set. Generic variants own a notification helper and re-raise its events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels
{
	public abstract class ViewModelBase<TNotificationCode> : ViewModelBase<TNotificationCode, object>
		where TNotificationCode : Enum
	{ }

	public abstract class ViewModelBase<TNotificationCode, TNotificationPayload> : ViewModelBase
		where TNotificationCode : Enum
		where TNotificationPayload : class
	{
		protected ViewModelBase()
		{
			NotificationHelper = new NotificationHelper<TNotificationCode, TNotificationPayload>();
			// NotificationRaised is read only when the helper fires, so handlers added after
			// construction still receive notifications.
			NotificationHelper.Raised += args => NotificationRaised?.Invoke(args);
		}

		protected NotificationHelper<TNotificationCode, TNotificationPayload> NotificationHelper { get; init; }

		public event NotificationHandler<TNotificationCode, TNotificationPayload>? NotificationRaised;
	}

	public interface IViewModelBase : INotifyPropertyChanged
	{
		bool IsBusy { get; set; }
		public bool IsNotBusy => !IsBusy;
	}

	public abstract partial class ViewModelBase : ObservableValidator, IViewModelBase
	{
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(IsNotBusy))]
		private bool isBusy;

		/// <summary>
		/// With a single slot, a second IsBusyForAsync call waits until the first one finishes.
		/// </summary>
		private readonly SemaphoreSlim _isBusyLock = new(1, 1);

		protected ViewModelBase()
		{ }

		public bool IsNotBusy => !IsBusy;

		protected async Task IsBusyForAsync(Func<Task> unitOfWork)
		{
			await _isBusyLock.WaitAsync();
			try
			{
				IsBusy = true;
				await unitOfWork();
			}
			finally
			{
				// This runs even when the work throws; the exception still reaches the caller
				// after the flag is cleared and the lock is released.
				IsBusy = false;
				_isBusyLock.Release();
			}
		}

		protected async Task IsBusyForAsync<T>(Func<T, Task> unitOfWork, T parm)
		{
			await _isBusyLock.WaitAsync();
			try
			{
				IsBusy = true;
				await unitOfWork(parm);
			}
			finally
			{
				IsBusy = false;
				_isBusyLock.Release();
			}
		}
	}
}
