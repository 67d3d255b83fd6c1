/*
 * Extension methods that let a task's failure be logged instead of escaping: one awaits the task,
 * and the others block until it ends and report success as a bool. The overloads can also hand
 * back the caught exception or the task's result.
 */
using AppAndDevice;
using System;
using System.Threading.Tasks;

namespace Utilities.Device
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Safe Fire and forget Extension
        /// https://stackoverflow.com/questions/16463230/how-to-safely-call-an-async-method-in-c-sharp-without-await#answer-22864744
        /// </summary>
        /// <param name="task">The task.</param>
        public static async void FireAndForgetSafeAsync(this Task task, LoggerExt logger = null)
        {
            // As an async void method, any exception escaping here could not be observed by a
            // caller, so all exceptions are caught.
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                logger?.Debug(ex);
            }
        }

        public static bool SafeWait(this Task task, LoggerExt logger = null)
        {
            if (task == null)
            {
                return false;
            }
            return SafeWait(task, out _, logger);
        }
        public static bool SafeWait(this Task task, out Exception exception, LoggerExt logger = null)
        {
            exception = null;
            if (task == null)
            {
                return false;
            }
            try
            {
                // Wait rethrows a task fault wrapped in AggregateException, and that wrapper is
                // what gets logged and returned.
                task.Wait();
            }
            catch (Exception ex)
            {
                logger?.Debug(ex);
                exception = ex;
            }
            finally
            {
                // This runs whether or not Wait threw, so a faulted or canceled task also has its
                // Status logged.
                if(!task.IsCompletedSuccessfully)
                {
                    logger?.Debug(task.Status);
                }
            }
            return task.IsCompletedSuccessfully;
        }

        public static bool SafeWait<T>(this Task<T> task, out T taskResult, LoggerExt logger = null)
        {
            taskResult = default(T);
            if (task == null)
            {
                return false;
            }
            var ret = SafeWait((Task)task, logger);
            if (ret)
            {
                // Result neither blocks nor throws here, because the wait reported successful
                // completion.
                taskResult = task.Result;
            }
            return ret;
        }
    }
}
