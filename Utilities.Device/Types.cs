/*
 * Reads the board information of device 0 once, when the object is built, and exposes its decoder
 * and encoder limits as integers.
 */
namespace Utilities.Device
{
    public class LiberatusBoardInformation
    {
        NativeMethods.LBoard_Info boardInfo;

        public LiberatusBoardInformation()
        {
            var dev = NativeMethods.Liberatus_GetDevice(0);
            boardInfo = NativeMethods.LBoard_Info.Create();
            NativeMethods.LBoard_GetBoardInformation(dev, ref boardInfo);
        }

        /// <summary>
        /// Both limits come from the snapshot taken in the constructor and are not queried again.
        /// </summary>
        public int DecodeBudget => (int)boardInfo.uiDecoderLimit;
        public int EncodeBudget => (int)boardInfo.uiEncoderLimit;

        public override string ToString()
        {
            return boardInfo.ToString();
        }
    }
}
