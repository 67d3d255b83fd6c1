/*
 * Holds one process-wide Autofac container, set once by Initialize and released by Dispose.
 */
using System;
using Autofac;

namespace KVMClient;

static class IoCContainer
{
    #region Static Properties
    public static IContainer Instance { get; private set; }
    #endregion

    #region Operations
    public static void Initialize(IContainer container)
    {
        // A second Initialize throws, even with the same container; only Dispose clears the slot.
        if (Instance is not null) {
            throw new InvalidOperationException($"Assigning an {nameof(IoCContainer)} instance when an instance is already assigned isn't allowed.");
        }

        Instance = container;
    }

    public static void Dispose()
    {
        Instance?.Dispose();
        Instance = null;
    }
    #endregion
}
