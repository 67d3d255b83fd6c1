using System;
using System.Runtime.CompilerServices;

namespace Solnerel.Device.XDirect
{
    /// <summary>Methods a session control</summary>
    public interface IXModule
    {
        /// <summary>Module handle</summary>
        UInt64 Handle { get; }

        /// <summary>Module Identifier (index)</summary>
        Int32 ID { get; }

        /// <summary>Module Name</summary>
        String Name { get; set; }

        /// <summary>The name of the module combined with additional information</summary>
        String ExtendedName { get; }

        /// <summary>Module active state: if true the module is started, (created, but with options to stop and start)</summary>
        bool IsStarted { get; }

        /// <summary>Module active state: if true the module is paused.</summary>
        bool IsPaused { get; }

        /// <summary>The session the module belongs to - this type can be used for calls to XSessionMethod_</summary>
        XSession Session { get; }

        /// <summary>Check is the module exists</summary>
        bool Exists { get; }

        /// <summary>First of the two methods that are actually called when creating an object of this type.
        /// This method can be overridden and the SDK method called in the overriden method or this method overriden instead, 
        /// as in the case of logging callbacks.</summary>
        Solnerel.Types.LowLevelReturnCode Create();

        /// <summary>Destroy a module.</summary>
        Solnerel.Types.LowLevelReturnCode Destroy();

        /// <summary>Records this modules is no longer useful</summary>
        void MarkAsDestroyed();

        /// <summary>Every call to a module method has a failsafe that prevents calls to non-create modules (handle is 0).
        /// The exception can be either a fail fast Exception or quitely return. This behaviour is set on a per module TYPE basis.</summary>
        void ThrowIfModuleNotCreated([CallerMemberName]  String callSite = "");

        /// <summary>Some modules have a un-common scheme for handling returned errors (found in the auto-generated documentation)
        /// but if otherwise then timing of reporting can differ and is documented along with the LowLevel return code assessment.</summary>
        void LogOutcomeOfCreateModule(Solnerel.Types.LowLevelReturnCode returnCode);

 
        /// <summary>
        /// This sets the values read back through IsStarted and IsPaused. Calling it is the way
        /// those two states get changed.
        /// </summary>
        void SetInternalActiveState(bool isStarted, bool isPaused);
    }
  
    /// <summary>If the device is an Audio transceiver, this interfaces defines the audio direction methods.</summary>
    public interface IXAudio : IXModule
    {
        /// <summary>The audio gain in dB.</summary>
        Solnerel.Types.LowLevelReturnCode SetGain(Int32 gain);

        /// <summary>The mute state of the editor.</summary>
        Solnerel.Types.LowLevelReturnCode Mute(Boolean muteState);

        /// <summary>
        /// The parameters come back through an out argument. The returned LowLevelReturnCode shows
        /// whether audioParameters holds usable data.
        /// </summary>
        Solnerel.Types.LowLevelReturnCode GetAudioParameters(out Solnerel.Device.NativeMethods.Xmsl_AudioParameters audioParameters);
    }
}

namespace Solnerel.Device.XDirect
{
    /// <summary>A module that can be started and stopped (see <see cref="XStartableExtensions"/>).</summary>
    public interface IXStartable : IXModule
    {
    }

    /// <summary>A module that can be paused (see <see cref="XPausableExtensions"/>).</summary>
    public interface IXPausable : IXModule
    {
    }

    /// <summary>A display module whose video parameters can be read (see <see cref="XDisplayInfoExtensions"/>).</summary>
    public interface IXDisplayInfo : IXModule
    {
    }
}
