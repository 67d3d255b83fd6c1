using System;

namespace DBus
{
    public interface ITimeDateController : ITimeDateControllerClient, ITimeDateControllerEvents, IDisposable
    {
    }
}
