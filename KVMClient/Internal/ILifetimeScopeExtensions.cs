using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Core;
using Autofac;

namespace KVMClient.Internal
{
    /// <summary>
    /// Extension methods that run a synchronous container resolve on the thread pool so the caller
    /// can stop waiting when a token is cancelled; the resolve itself is never interrupted.
    /// </summary>
    internal static class ILifetimeScopeExtensions
    {
        /// <summary>
        /// Shared static delegate so registering on the token allocates no closure; the state
        /// object must be the TaskCompletionSource&lt;bool&gt;, and TrySetResult makes repeated
        /// calls harmless.
        /// </summary>
        private static readonly Action<object> CancellationAction =
            obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);

        /// <summary>
        /// Asynchronously resolves a component from the container in its own Task, so that the wait can be cancelled.
        /// </summary>
        /// <typeparam name="TService">The service type to resolve.</typeparam>
        /// <param name="context">The context context from which to resolve the service.</param>
        /// <param name="cancellationToken">When the operation is awaited, triggers cancellation via TaskCanceledException.  cancellationToken.CanBeCanceled must be true.</param>
        /// <returns>The result of resolving the service.</returns>
        /// <exception cref="DependencyResolutionException">Thrown if request cannot be satisfied.</exception>
        internal static async Task<TService> ResolveAsync<TService>(this IComponentContext context, CancellationToken cancellationToken)
        {
            // A token already cancelled fails fast before any work is queued on the thread pool.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            Task<TService> task = Task.Run(async () =>
            {
                // Yield makes the lambda return to the pool at once, so the resolve runs as a
                // continuation and not inline in Task.Run.
                await Task.Yield();
                // Resolve is synchronous, so cancellation can only end the wait for it, never the
                // resolve itself.
                return context.Resolve<TService>(); // note - actually synchronous.  But running on thread pool with yield and using cancellation helper Task.
            });
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, avoiding deadlocks when a caller blocks on the result.
            return await CancellableTaskRun(task, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously resolves a component from the container in its own Task, so that the wait can be cancelled.
        /// </summary>
        /// <typeparam name="TService">The service type to resolve.</typeparam>
        /// <param name="context">The context from which to resolve the service.</param>
        /// <param name="parameters">Parameters for the instantiation of the component. Parameters that cannot be
        /// used by the component will be ignored.</param>
        /// <param name="cancellationToken">When the operation is awaited, triggers cancellation via TaskCanceledException.  cancellationToken.CanBeCanceled must be true.</param>
        /// <returns>The result of resolving the service.</returns>
        /// <exception cref="DependencyResolutionException">Thrown if request cannot be satisfied.</exception>
        internal static async Task<TService> ResolveAsync<TService>(this IComponentContext context, IEnumerable<Parameter> parameters, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // Same pattern as the overload without parameters; parameters are captured by the
            // lambda and read when the pooled work runs.
            Task<TService> task = Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve<TService>(parameters);
            });
            return await CancellableTaskRun(task, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously resolves a component from the container in its own Task, so that the wait can be cancelled.
        /// </summary>
        /// <param name="context">The context from which to resolve the service.</param>
        /// <param name="serviceType">Service type to resolve.</param>
        /// <param name="cancellationToken">When the operation is awaited, triggers cancellation via TaskCanceledException.  cancellationToken.CanBeCanceled must be true.</param>
        /// <returns>The result of resolving the service.</returns>
        /// <exception cref="DependencyResolutionException">Thrown if request cannot be satisfied.</exception>
        internal static async Task<object> ResolveAsync(this IComponentContext context, Type serviceType, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // Non-generic form; the result is object and the caller must cast it to serviceType.
            Task<object> task = Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve(serviceType);
            });

            return await CancellableTaskRun(task, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously resolves a component from the container in its own Task, so that the wait can be cancelled.
        /// </summary>
        /// <param name="context">The context context from which to resolve the service.</param>
        /// <param name="serviceType">Service type to resolve.</param>
        /// <param name="cancellationToken">When the operation is awaited, triggers cancellation via TaskCanceledException.  cancellationToken.CanBeCanceled must be true.</param>
        /// <param name="parameters">Parameters for the instantiation of the component. Parameters that cannot be
        /// used by the component will be ignored.</param>
        /// <returns>The result of resolving the service.</returns>
        /// <exception cref="DependencyResolutionException">Thrown if request cannot be satisfied.</exception>
        internal static async Task<object> ResolveAsync(this IComponentContext context, Type serviceType, CancellationToken cancellationToken, IEnumerable<Parameter> parameters)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            Task<object> task = Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve(serviceType, parameters);
            });

            return await CancellableTaskRun(task, cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// Asynchronously resolves a component from the container in its own Task, so that the wait can be cancelled.
        /// </summary>
        /// <param name="context">The context context from which to resolve the service.</param>
        /// <param name="serviceType">Service type to resolve.</param>
        /// <param name="cancellationToken">When the operation is awaited, triggers cancellation via TaskCanceledException.  cancellationToken.CanBeCanceled must be true.</param>
        /// <param name="parameters">Parameters for the instantiation of the component. Parameters that cannot be
        /// used by the component will be ignored.</param>
        /// <returns>The result of resolving the service.</returns>
        /// <exception cref="DependencyResolutionException">Thrown if request cannot be satisfied.</exception>
        internal static async Task<object> ResolveAsync(this IComponentContext context, Type serviceType, CancellationToken cancellationToken, params Parameter[] parameters)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // The params array may be empty, which resolves the same as passing no parameters.
            var task = Task.Run(
                async () =>
                {
                    await Task.Yield();
                    return context.Resolve(serviceType, parameters);
                });

            return await CancellableTaskRun(task, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously resolves a component from the container in its own Task, so that the wait can be cancelled.
        /// </summary>
        /// <typeparam name="TService">The service type to resolve.</typeparam>
        /// <param name="context">The context context from which to resolve the service.</param>
        /// <param name="cancellationToken">When the operation is awaited, triggers cancellation via TaskCanceledException.  cancellationToken.CanBeCanceled must be true.</param>
        /// <param name="parameters">Parameters for the instantiation of the component. Parameters that cannot be
        /// used by the component will be ignored.</param>
        /// <returns>The result of resolving the service.</returns>
        /// <exception cref="DependencyResolutionException">Thrown if request cannot be satisfied.</exception>
        internal static async Task<TService> ResolveAsync<TService>(this IComponentContext context, CancellationToken cancellationToken, params Parameter[] parameters)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            Task<TService> task = Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve<TService>(parameters);
            });
            return await CancellableTaskRun(task, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<T> CancellableTaskRun<T>(Task<T> task, CancellationToken cancellationToken)
        {
            // A token that can never be cancelled needs no race or registration, so the resolve
            // task is awaited directly.
            if (!cancellationToken.CanBeCanceled)
            {
                return await task.ConfigureAwait(false);
            }
            // This source completes only through CancellationAction, either from the token
            // callback or from the finally block.
            TaskCompletionSource<bool> cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                // Dispose will unregister
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource, useSynchronizationContext: false))
                {
                    // Whichever finishes first wins: the resolve task, or the completion source
                    // that the token callback completes.
                    if (await Task.WhenAny(task, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == task)
                    {
                        // Awaiting the finished task rethrows its exception, such as a
                        // DependencyResolutionException, instead of dropping it.
                        return await task.ConfigureAwait(false); //this is here to ensure that there are no exceptions from the tasks
                    }
                    // The abandoned resolve keeps running; its ObjectDisposedException, raised if
                    // the scope is disposed meanwhile, is caught by the wrapper and not left
                    // unobserved.
                    AwaitAndCatchException(task);
                    throw new TaskCanceledException();
                }
            }
            finally
            {
                // Completing the source in finally means that nothing stays pending on it after
                // the method leaves, whether by result, exception or cancellation.
                CancellationAction(cancellationTaskCompletionSource);
            }
        }

        /// <summary>
        /// Only ObjectDisposedException is swallowed; any other failure of the abandoned task
        /// faults the returned task, which nobody awaits.
        /// </summary>
        private static async Task AwaitAndCatchException(Task taskToWrap)
        {
            try
            {
                await taskToWrap.ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            { }
        }
    }
}
