using System;

using Autofac;

namespace KVMClient
{
    /// <summary>
    /// Abstract static class for easily getting access to a singleton IoC container class from which any other class may
    /// request IoC resolution.
    /// NOTE: for this to work, you need to call Initialize() and pass in the container during program initialization,
    /// otherwise you'll be referencing a null instance.
    /// </summary>
    internal static class IoCContainer
    {
        /// <summary>
        /// Stays null until Initialize is called, and becomes null again after Dispose.
        /// </summary>
        public static IContainer Instance
        {
            get;
            private set;
        }

        public static void Initialize(IContainer container)
        {
            // Only one container may be assigned at a time. Dispose must run before a second
            // Initialize, or this throws.
            if (Instance != null)
            {
                throw new InvalidOperationException("Assigning an IoCContainer instance when an instance is already assigned isn't allowed.");
            }

            Instance = container;
        }

        /// <summary>
        /// Explicit dispose support because some of our tests require it.
        /// </summary>
        public static void Dispose()
        {
            Instance?.Dispose();
            // Clearing the instance after disposing it is what lets Initialize succeed again.
            Instance = null;
        }
    }
}
