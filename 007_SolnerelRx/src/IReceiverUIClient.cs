/*
 * Declares a UI client that can be disposed and is initialized in begin, continue and finalize
 * steps.
 */
using System;
using System.Collections.Generic;

using Solnerel.Device.Interfaces;

namespace Solnerel.Rx
{
    public interface IReceiverUIClient : IDisposable
    {
        /// <summary>
        /// Returns success as a bool and hands back the controllers through the out list.
        /// </summary>
        bool BeginInitialization(out List<IController> controllers);

        void ContinueInitialization();

        bool FinalizeInitialization();
    } // IReceiverUIClient
} // namespace Solnerel.Rx
