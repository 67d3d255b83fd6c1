namespace Solnerel.Types
{
    /// <summary>
    /// Physical analog audio output IDs.
    /// </summary>
    public enum RxAnalogAudioOutputId
    {
        Uninitialized,
        Headphone,
        Lineout
    }

    /// <summary>
    /// Unlike the ID enum, this has no uninitialized member, so zero means Headphone.
    /// </summary>
    public enum RxAnalogAudioOutputType
    {
        Headphone, 
        Lineout
    }
}
