/*
 * Base class for participant control state managers that resynchronize their state every 30
 * seconds. The constructor starts a background loop that waits on a PeriodicTimer and calls the
 * subclass's SynchronizeStateAsync on each tick, so the first sync comes only after one full
 * period. Dispose cancels the loop and then disposes the timer.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl
{
    internal abstract class BaseParticipantControlStateManager : IDisposable
    {
        private const int PeriodicSynchronizationTimeout = 30;

        private readonly CancellationTokenSource _cancellationTokenSource = new();
        private readonly PeriodicTimer _controlStateSynchronizationTimer;

        private bool _disposed;

        public BaseParticipantControlStateManager()
        {
            _controlStateSynchronizationTimer = new PeriodicTimer(TimeSpan.FromSeconds(PeriodicSynchronizationTimeout));

            Task.Run(() => StartPeriodicSynchronizationAsync(_cancellationTokenSource.Token));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Cancel();
                    _controlStateSynchronizationTimer.Dispose();
                    _cancellationTokenSource.Dispose();
                }

                _disposed = true;
            }
        }

        protected abstract Task SynchronizeStateAsync();

        private async Task StartPeriodicSynchronizationAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The loop ends when the token is cancelled (the wait throws, and the exception is
                // caught below) or when the timer is disposed (the wait returns false). An
                // exception from SynchronizeStateAsync is not caught, and it ends the loop too.
                while (await _controlStateSynchronizationTimer.WaitForNextTickAsync(cancellationToken))
                {
                    await SynchronizeStateAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // The task will be cancelled when we call dispose.
                // This handles the exception that arises from this process.
            }
        }
    }
}
