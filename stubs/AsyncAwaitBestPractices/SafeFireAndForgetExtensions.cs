// Stand-in for the AsyncAwaitBestPractices package: SafeFireAndForget on a Task.
namespace AsyncAwaitBestPractices;

public static class SafeFireAndForgetExtensions
{
    public static async void SafeFireAndForget(this Task task, Action<Exception>? onException = null, bool continueOnCapturedContext = false)
    {
        try
        {
            await task.ConfigureAwait(continueOnCapturedContext);
        }
        catch (Exception ex)
        {
            // With no handler, this stub writes the exception to standard error. The library, when
            // no default handler has been set either, does not catch it, so it escapes the async
            // void method.
            if (onException is null)
                Console.Error.WriteLine(ex);
            else
                onException(ex);
        }
    }
}
