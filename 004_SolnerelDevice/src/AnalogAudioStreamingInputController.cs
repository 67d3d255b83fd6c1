/*
 * Input controller for one analog audio port. The constructor creates the port's capture with
 * capturing switched on and gives that same capture object to a new audio streaming server for the
 * same session and port.
 */
using AppAndDevice;
using Solnerel.Device.XDirect;
using NLog;
using System.Runtime.CompilerServices;

namespace Solnerel.Device
{
    internal class AnalogAudioStreamingInputController : StreamingInputController
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());


        public AnalogAudioStreamingInputController(int inputPortIndex, XSession session, bool disableMaQoS)
            : base(inputPortIndex)
        {
            Capture = new AnalogCapture(session, inputPortIndex) { DoCapture = true };
            StreamingServer = new AudioStreamingServer(session, inputPortIndex, disableMaQoS, Capture);
        }
    }
}
