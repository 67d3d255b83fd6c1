/*
 * Holds one audio glitch report together with the index and direction of the port it came from;
 * all three values are set once, in the constructor.
 */
namespace Solnerel.Device
{
  public class AudioGlitchOccurrence
  {
    public AudioGlitchOccurrence(
      int portIndex,
      XMSLAudioGlitchedEventArgs e,
      PortDirection portDirection)
    {
      this.PortIndex = portIndex;
      this.AudioGlitchedEventArgs = e;
      this.PortDirection = portDirection;
    }

    public int PortIndex { get; }

    public XMSLAudioGlitchedEventArgs AudioGlitchedEventArgs { get; }

    public PortDirection PortDirection { get; }
  }
}
