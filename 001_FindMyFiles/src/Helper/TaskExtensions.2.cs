namespace FindMyFiles.Helper
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using AbCommons.Helper;
    using MinoDor;

    public static class TaskExtensions
    {
        /// <summary>
        /// Log is checked when the continuation is attached, not when the task fails. Returns the
        /// original task, so awaiting it still rethrows; reading task.Exception marks the fault as
        /// observed.
        /// </summary>
        public static Task RunAsyncMethodAndLogErrors(this Task source)
        {
            if (AbstractApplication.Log == null)
            {
                throw new ArgumentNullException(nameof(AbstractApplication.Log));
            }

            source.ContinueWith(task =>
                                {
                                    if (task.Exception != null)
                                    {
                                        LogException(task);
                                    }
                                });

            return source;
        }

        private static void LogException(Task task)
        {
            foreach (var ex in AggregateExceptionHelper.GetInnerExceptions(task.Exception))
            {
                AbstractApplication.Log.Error(ex);
            }
        }

        /// <summary>
        /// The continuation runs only when the task faults, synchronously on the thread that
        /// completes it, which need not be the UI thread. Application.Current must be an App
        /// instance.
        /// </summary>
        public static Task RunAsyncMethodAndStartExceptionHandlerOnException(this Task source)
        {
            if (AbstractApplication.Log == null)
            {
                throw new ArgumentNullException("Log");
            }

            source.ContinueWith(task =>
                                {
                                    if (task.Exception != null)
                                    {
                                        LogException(task);
                                        ((App) Application.Current).TriggerExceptionHandler(task.Exception);
                                    }
                                },
                                TaskContinuationOptions.NotOnRanToCompletion |
                                TaskContinuationOptions.NotOnCanceled |
                                TaskContinuationOptions.ExecuteSynchronously);

            return source;
        }
    }
}
