/*
 * Publishes time and date changes to observers through one event.
 */
using System;

namespace DBus
{
    public interface ITimeDateControllerEvents
    {
        event EventHandler<TimeDateChangedEventArgs> TimeDateChanged;

        void FireFirstEventToInitializeObserver();
    }
}
