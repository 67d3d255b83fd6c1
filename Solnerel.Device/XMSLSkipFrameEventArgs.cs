/*
 * Carries the module handle for a skip-frame event, adding nothing to XMSLModuleEventArgs.
 */
using System;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Device
{
    public class XMSLSkipFrameEventArgs : XMSLModuleEventArgs
    {
        public XMSLSkipFrameEventArgs(UInt64 moduleHandle)
            : base(moduleHandle)
        {
        }
    }
}
