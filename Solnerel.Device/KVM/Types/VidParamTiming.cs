/*
 * Declares an abstract getter and setter contract for one video timing, with no storage of its
 * own. EdidParser fills an instance through the setters after decoding a detailed timing. Each
 * quantity's unit is part of its method name. Where both Hz and kHz forms exist, how the two
 * relate is left to the implementation.
 */
namespace KVM.Types
{
    /// <summary>
    /// A video timing (active size, rates, porches, sync and polarities), read and written through
    /// accessors; <see cref="EdidParser.VidParamTimingGeneric"/> holds one as plain data.
    /// </summary>
    public abstract class VidParamTiming
    {
        /// <summary>Family of a video timing.</summary>
        public enum EVidParamType
        {
            /// <summary>
            /// Zero, so a default-initialized value of this enum reads as not valid.
            /// </summary>
            VIDPARAM_TYPE_NOTVALID = 0,
            /// <summary>
            /// The family EdidParser sets on every timing it builds.
            /// </summary>
            VIDPARAM_TYPE_GENERIC = 1,
        }

        /// <summary>
        /// What gets reset and to which values is up to the implementation.
        /// </summary>
        public abstract void ClearData();

        public abstract uint GetHorizontalActive();
        public abstract uint GetVerticalActive();
        public abstract bool IsInterlaced();
        public abstract bool Is420ColorSpace();
        public abstract bool Is3D();
        public abstract uint GetPixelClockInHz();
        /// <summary>
        /// The kHz getters sit beside the Hz ones; nothing here ties them together.
        /// </summary>
        public abstract uint GetPixelClockInKiloHz();
        public abstract uint GetHorizontalRateInHz();
        public abstract uint GetHorizontalRateInKiloHz();
        public abstract uint GetHorizontalFrontPorch();
        public abstract uint GetHorizontalSync();
        public abstract uint GetHorizontalBackPorch();
        /// <summary>
        /// Overscan values can be read, but no setter for them is declared here.
        /// </summary>
        public abstract uint GetHorizontalOverscan();
        public abstract bool IsHorizontalPolarityPositive();
        public abstract uint GetVerticalRateInHz();
        public abstract uint GetVerticalFrontPorch();
        public abstract uint GetVerticalSync();
        public abstract uint GetVerticalBackPorch();
        public abstract bool IsVerticalPolarityPositive();
        public abstract uint GetVerticalOverscan();
        public abstract EVidParamType GetVideoFamilyType();

        /// <summary>
        /// EdidParser calls the setters with values already converted: a frame height for
        /// interlaced modes and rates already divided out.
        /// </summary>
        public abstract void SetHorizontalActive(uint uiHorizontalActive);
        public abstract void SetVerticalActive(uint uiVerticalActive);
        public abstract void SetPixelClockInHz(uint uiPixelClockHz);
        public abstract void SetPixelClockInKiloHz(uint uiPixelClockKiloHz);
        public abstract void SetHorizontalRateInHz(uint uiHRefreshRateHz);
        public abstract void SetHorizontalRateInKiloHz(uint uiHRefreshRateKiloHz);
        public abstract void SetHorizontalFrontPorch(uint uiHFrontPorch);
        public abstract void SetHorizontalSync(uint uiHSync);
        public abstract void SetHorizontalBackPorch(uint uiHBackPorch);
        public abstract void SetHorizontalPolarityPositive(bool bHPolarityPositive);
        public abstract void SetVerticalRateInHz(uint uiVerticalRefresh);
        public abstract void SetVerticalFrontPorch(uint uiVFrontPorch);
        public abstract void SetVerticalSync(uint uiVSync);
        public abstract void SetVerticalBackPorch(uint uiVBackPorch);
        public abstract void SetVerticalPolarityPositive(bool bVPolarityPositive);
        public abstract void SetInterlaced(bool bInterlaced);
        public abstract void Set420ColorSpace(bool b420ColorSpace);
        public abstract void Set3D(bool b3D);
        /// <summary>
        /// EdidParser sets VIDPARAM_TYPE_GENERIC first, before any other value.
        /// </summary>
        public abstract void SetVideoFamilyType(EVidParamType eVidParamType);
    }
}
