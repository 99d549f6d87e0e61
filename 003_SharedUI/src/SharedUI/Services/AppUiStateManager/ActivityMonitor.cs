/*
 * Decides whether UI should be shown based on user activity and publishes each change through the
 * ActivityRegsitered event. On non-mobile devices, RegisterActivity shows the UI and restarts a
 * one-shot timer. If that timer elapses without further activity, the UI is hidden. Suspend and
 * Resume nest by counting, and the timer stays stopped until every Suspend is matched. On mobile
 * devices the timer has no effect, and SetIconState sets visibility directly.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components.Forms;
using System;

namespace Selrodex.UnifiedClient.SharedUI
{
    public class ActivityMonitorEventArgs : EventArgs
    {
        public readonly bool HasActivityHappened;
        public ActivityMonitorEventArgs(bool HasActivityHappened)
        {
            this.HasActivityHappened = HasActivityHappened;
        }
    }

    public class ActivityMonitor : ObservableObject, IActivityMonitor
    {
        /// <summary>
        /// Milliseconds, as System.Timers.Timer expects: five seconds without activity before the
        /// UI is hidden.
        /// </summary>
        private const double TimerInterval = 5000;
        private System.Timers.Timer activityTimer;
        public event System.EventHandler<ActivityMonitorEventArgs> ActivityRegsitered;

        private bool _isMobile;
        public bool IsMobileDevice
        {
            get { return _isMobile; }
            set {
                if (_isMobile != value)
                {
                    _isMobile = value;
                    // Switching back to non-mobile clears any suspension and starts the countdown
                    // again.
                    if (!_isMobile)
                    {
                        Reset();
                    }
                    OnPropertyChanged(nameof(IsMobileDevice));
                }   
            }
        }

        public bool ShowUI { get; private set; } = true;

        public ActivityMonitor()
        {
            activityTimer = new System.Timers.Timer(TimerInterval);
            activityTimer.Elapsed += OnTimerElapsed;
            activityTimer.AutoReset = false;
        }

        private int _suspended = 0;

        public void RegisterActivity()
        {
            if (!IsMobileDevice && _suspended <= 0)
            {
                ShowUI = true;
                ActivityRegsitered?.Invoke(this, new ActivityMonitorEventArgs(true));
                // Stop then Start restarts the full interval, so each activity pushes hiding back
                // by five seconds.
                activityTimer.Stop();
                activityTimer.Start();
            }
        }

        public void Suspend()
        {
            _suspended++;
            activityTimer.Stop();
        }

        public void Resume()
        {
            // Two Suspends need two Resumes before the count reaches zero and Reset restarts the
            // timer; extra Resumes go negative until Reset zeroes the count.
            if (--_suspended <= 0)
            {
                Reset();
            }
        }

        public void Reset()
        {
            _suspended = 0;
            activityTimer.Start();
        }

        /// <summary>
        /// Sets the visible (for UI) state of the ActivityMonitor for mobile devices.
        /// </summary>
        public void SetIconState(bool toggleState)
        {
            if (IsMobileDevice)
            {
                ShowUI = toggleState;
                ActivityRegsitered?.Invoke(this, new ActivityMonitorEventArgs(toggleState));
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, System.Timers.Timer raises this on a thread-pool
        /// thread, so handlers run off the UI thread.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!IsMobileDevice)
            {
                ShowUI = false;
                ActivityRegsitered?.Invoke(this, new ActivityMonitorEventArgs(false));
            }
        }
    }
}
