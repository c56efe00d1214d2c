/*
 * Extension methods that attach a logging continuation to a task and return that same task, so
 * callers need not await it while its faults still reach the application log. The second variant
 * also passes the exception to the app's exception handler. Both throw at once when the
 * application log is not set.
 */
using AbCommons.Helper;
using MinoDor;
using System;
using System.Threading.Tasks;

namespace FindMyFiles.Helper
{
    public static class TaskExtensions
    {
        public static Task RunAsyncMethodAndLogErrors(this Task source)
        {
            if (AbstractApplication.Log == null)
                throw new ArgumentNullException("Log");

            // This continuation runs on every completion; only a faulted task has a non-null
            // Exception, so only faults are logged.
            source.ContinueWith(task =>
            {
                if (task.Exception != null)
                    LogException(task);
            });

            return source;
        }

        private static void LogException(Task task)
        {
            // Logs one entry for each exception returned by GetInnerExceptions.
            foreach (var ex in task.Exception.GetInnerExceptions())
            {
                AbstractApplication.Log.Error(ex);
            }
        }

        public static Task RunAsyncMethodAndStartExceptionHandlerOnException(this Task source)
        {
            if (AbstractApplication.Log == null)
                throw new ArgumentNullException("Log");

            // NotOnRanToCompletion and NotOnCanceled leave only faulted tasks, and
            // ExecuteSynchronously runs the handler on the thread that completed the task.
            source.ContinueWith(
                task =>
                {
                    if (task.Exception != null)
                    {
                        LogException(task);
                        ((App)App.Current).TriggerExceptionHandler(task.Exception);
                    }
                },
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled |
                TaskContinuationOptions.ExecuteSynchronously
            );
            return source;
        }
    }
}
