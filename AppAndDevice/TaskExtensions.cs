using System;
using System.Threading.Tasks;

namespace AppAndDevice
{
    public static class TaskExtensions
    {
        /// <summary>
        /// All exceptions are caught inside this async void method, so none escape to the
        /// synchronization context; they are only logged at Debug level when a logger is given.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task, LoggerExt logger = null)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                logger?.Debug(e);
            }
        }

        /// <summary>
        /// Calls Task.Wait to wait for a task to complete but catches the exception.
        /// </summary>
        /// <param name="task">The task that's getting wait on</param>
        /// <param name="logger">The log to log the exception</param>
        /// <returns>True if the task returned from Wait is completed successfully, false if any exception was thrown or Wait returned a non-success state</returns>
        public static bool SafeWait(this Task task, LoggerExt logger = null)
        {
            if (task == null)
            {
                return false;
            }

            // A null task returns false here without throwing.
            return task.SafeWait(out _, logger);
        }

        /// <summary>
        /// Calls Task.Wait to wait for a task to complete but catches the exception and outputs the exception.
        /// </summary>
        /// <param name="task">The task that's getting wait on</param>
        /// <param name="exception">The exception thrown by the Task.Wait, if any</param>
        /// <param name="logger">The log to log the exception</param>
        /// <returns>True if the task returned from Wait is completed successfully, false if any exception was thrown or Wait returned a non-success state</returns>
        public static bool SafeWait(this Task task, out Exception exception, LoggerExt logger = null)
        {
            exception = null;
            try
            {
                // Wait throws when the task faults or is cancelled; the exception is captured and
                // the task status decides the result.
                task.Wait();
            }
            catch (Exception e)
            {
                logger?.Debug(e);
                exception = e;
            }
            finally
            {
                task.IsTaskCompletedWithSuccessPrivate();
            }

            // True only for RanToCompletion; a faulted or cancelled task gives false even though
            // no exception leaves this method.
            return task.IsTaskCompletedWithSuccessPrivate();
        }

        /// <summary>
        /// Calls Task.Wait to wait for a task to complete but catches the exception.
        /// Also outputs the task's result if successfully completed.
        /// </summary>
        /// <param name="task">The task that's getting wait on</param>
        /// <param name="taskResult">The result of the task</param>
        /// <param name="logger">The log to log the exception</param>
        /// <typeparam name="T">The type of the result</typeparam>
        /// <returns>True if the task returned from Wait is completed successfully, false if any exception was thrown or Wait returned a non-success state</returns>
        public static bool SafeWait<T>(this Task<T> task, out T taskResult, LoggerExt logger = null)
        {
            taskResult = default;
            if (task == null)
            {
                return false;
            }

            var result = task.SafeWait(logger);
            // Result is read only after a successful wait, so reading it cannot throw here.
            taskResult = result ? task.Result : default;
            return result;
        }

        /// <summary>
        /// Private helper method that checks whether the task completed successfully.
        /// </summary>
        /// <param name="task">The task being checked for status</param>
        /// <returns>True if it completed successfully, false otherwise</returns>
        private static bool IsTaskCompletedWithSuccessPrivate(this Task task)
        {
            return task.IsCompletedSuccessfully;
        }


    }
}
