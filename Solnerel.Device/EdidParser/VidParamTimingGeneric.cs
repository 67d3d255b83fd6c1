/*
 * Holds one set of video timing values (active size, horizontal and vertical rates, pixel clock,
 * porches, sync widths, polarity and format flags, and a type) in a packed struct, and exposes
 * them through the VidParamTiming getter and setter overrides. Flags are kept as uint values and
 * converted to and from bool at the accessors, while the kilohertz accessors scale by 1000 over
 * fields held in hertz. The class keeps its own copy of the struct: the ref constructor copies it
 * in and GetData copies it out.
 */
#region Using Declarations
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using EdidParser;
using KVM.Types;
#endregion Using Declarations

namespace EdidParser
{
    #region Protocol Types
    /// <summary>
    /// Sequential layout with Pack = 1 puts the fields in declaration order with no padding, so
    /// reordering, resizing or adding a field changes the byte layout of the struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SVidParamGenericData : IEquatable<SVidParamGenericData>
    {
        public uint UiHActive;
        public uint UiVActive;
        public uint UiHRate_Hz;
        public uint UiVRate_Hz;
        public uint UiPixelClock_Hz;
        /// <summary>
        /// Flag fields are uint rather than bool; the class setters write 0 or 1, and the getters
        /// treat any nonzero value as true.
        /// </summary>
        public uint BInterlaced;
        public uint B420ColorSpace;
        public uint B3D;
        public uint BBottomFieldFirst;
        public VidParamTiming.EVidParamType EType;
        public uint UiHSync;
        public uint UiVSync;
        public uint UiHFPorch;
        public uint UiHBPorch;
        public uint UiVFPorch;
        public uint UiVBPorch;
        public uint BHorizontalSyncPositive;
        public uint BVerticalSyncPositive;
        /// <summary>
        /// UiReserved1 takes part in Equals and GetHashCode, so two values that differ only here
        /// are unequal.
        /// </summary>
        public uint UiReserved1;

        #region IEquatable

        /// <summary>
        /// Compares all 19 fields by value; any single difference, including EType or UiReserved1,
        /// makes the result false.
        /// </summary>
        public bool Equals(SVidParamGenericData other)
        {
            return
                UiHActive == other.UiHActive &&
                UiVActive == other.UiVActive &&
                UiHRate_Hz == other.UiHRate_Hz &&
                UiVRate_Hz == other.UiVRate_Hz &&
                UiPixelClock_Hz == other.UiPixelClock_Hz &&
                BInterlaced == other.BInterlaced &&
                B420ColorSpace == other.B420ColorSpace &&
                B3D == other.B3D &&
                BBottomFieldFirst == other.BBottomFieldFirst &&
                EType == other.EType &&
                UiHSync == other.UiHSync &&
                UiVSync == other.UiVSync &&
                UiHFPorch == other.UiHFPorch &&
                UiHBPorch == other.UiHBPorch &&
                UiVFPorch == other.UiVFPorch &&
                UiVBPorch == other.UiVBPorch &&
                BHorizontalSyncPositive == other.BHorizontalSyncPositive &&
                BVerticalSyncPositive == other.BVerticalSyncPositive &&
                UiReserved1 == other.UiReserved1;
        }

        public override bool Equals(Object obj)
        {
            // Null or any object that is not a boxed SVidParamGenericData returns false before the
            // cast is reached.
            return obj is SVidParamGenericData && Equals((SVidParamGenericData)obj);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the multiplications wrap instead of throwing, and the
            // uint-to-int casts may turn large values negative.
            unchecked
            {
                // Folds each field in with hash = hash * 397 ^ field; for example UiHActive 1920
                // and UiVActive 1080 give 1920 * 397 = 762240, then 762240 ^ 1080 = 763320 before
                // the next field.
                var hashCode = (int)UiHActive;
                hashCode = (hashCode * 397) ^ (int)UiVActive;
                hashCode = (hashCode * 397) ^ (int)UiHRate_Hz;
                hashCode = (hashCode * 397) ^ (int)UiVRate_Hz;
                hashCode = (hashCode * 397) ^ (int)UiPixelClock_Hz;
                hashCode = (hashCode * 397) ^ (int)BInterlaced;
                hashCode = (hashCode * 397) ^ (int)B420ColorSpace;
                hashCode = (hashCode * 397) ^ (int)B3D;
                hashCode = (hashCode * 397) ^ (int)BBottomFieldFirst;
                hashCode = (hashCode * 397) ^ (int)EType;
                hashCode = (hashCode * 397) ^ (int)UiHSync;
                hashCode = (hashCode * 397) ^ (int)UiVSync;
                hashCode = (hashCode * 397) ^ (int)UiHFPorch;
                hashCode = (hashCode * 397) ^ (int)UiHBPorch;
                hashCode = (hashCode * 397) ^ (int)UiVFPorch;
                hashCode = (hashCode * 397) ^ (int)UiVBPorch;
                hashCode = (hashCode * 397) ^ (int)BHorizontalSyncPositive;
                hashCode = (hashCode * 397) ^ (int)BVerticalSyncPositive;
                hashCode = (hashCode * 397) ^ (int)UiReserved1;
                return hashCode;
            }
        }

        /// <summary>
        /// Both operators go through Equals, so == and != compare field values, not identity.
        /// </summary>
        public static bool operator ==(SVidParamGenericData left, SVidParamGenericData right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(SVidParamGenericData left, SVidParamGenericData right)
        {
            return !left.Equals(right);
        }

        #endregion IEquatable
    }

    #endregion Protocol Types

    public class VidParamTimingGeneric : VidParamTiming
    {
        /// <summary>
        /// Held by value, so every setter below changes this instance's private copy only.
        /// </summary>
        private SVidParamGenericData m_oVideoParamData;

        public VidParamTimingGeneric()
        {
            m_oVideoParamData = new SVidParamGenericData();
            // new already zeroes every field; ClearData then also sets EType to
            // VIDPARAM_TYPE_NOTVALID explicitly.
            ClearData();
        }

        public VidParamTimingGeneric(ref SVidParamGenericData roVidParam)
        {
            // Assigning the struct copies it, so later changes to the caller's variable do not
            // reach this instance even though it was passed by ref.
            m_oVideoParamData = roVidParam;
        }

        ~VidParamTimingGeneric()
        {
            // Resets the held copy when the instance is finalized; structs already returned by
            // GetData keep their values.
            ClearData();
        }

        /// <summary>
        /// Zeroes every numeric and flag field and marks the type as not valid, giving the same
        /// state the default constructor produces.
        /// </summary>
        public override void ClearData()
        {
            m_oVideoParamData.B3D = 0;
            m_oVideoParamData.B420ColorSpace = 0;
            m_oVideoParamData.BBottomFieldFirst = 0;
            m_oVideoParamData.BHorizontalSyncPositive = 0;
            m_oVideoParamData.BInterlaced = 0;
            m_oVideoParamData.BVerticalSyncPositive = 0;
            m_oVideoParamData.EType = VidParamTiming.EVidParamType.VIDPARAM_TYPE_NOTVALID;
            m_oVideoParamData.UiHActive = 0;
            m_oVideoParamData.UiHBPorch = 0;
            m_oVideoParamData.UiHFPorch = 0;
            m_oVideoParamData.UiHRate_Hz = 0;
            m_oVideoParamData.UiHSync = 0;
            m_oVideoParamData.UiPixelClock_Hz = 0;
            m_oVideoParamData.UiReserved1 = 0;
            m_oVideoParamData.UiVActive = 0;
            m_oVideoParamData.UiVBPorch = 0;
            m_oVideoParamData.UiVFPorch = 0;
            m_oVideoParamData.UiVRate_Hz = 0;
            m_oVideoParamData.UiVSync = 0;
        }

        // Horizontal
        public override uint GetHorizontalActive() { return m_oVideoParamData.UiHActive; }
        // Vertical
        public override uint GetVerticalActive() { return m_oVideoParamData.UiVActive; }

        /// <summary>
        /// Convert.ToBoolean on a uint returns true for any nonzero value, so a stored 2 also reads
        /// as interlaced.
        /// </summary>
        public override bool IsInterlaced() { return Convert.ToBoolean(m_oVideoParamData.BInterlaced); }

        public override bool Is420ColorSpace() { return Convert.ToBoolean(m_oVideoParamData.B420ColorSpace); }

        public override bool Is3D() { return Convert.ToBoolean(m_oVideoParamData.B3D); }

        public override uint GetPixelClockInHz() { return m_oVideoParamData.UiPixelClock_Hz; }
        /// <summary>
        /// Integer division truncates: 148500000 Hz reads as 148500 kHz, but 25175500 Hz reads as
        /// 25175, losing the 500 Hz remainder.
        /// </summary>
        public override uint GetPixelClockInKiloHz() { return m_oVideoParamData.UiPixelClock_Hz / 1000; }

        // Horizontal
        public override uint GetHorizontalRateInHz() { return m_oVideoParamData.UiHRate_Hz; }
        /// <summary>
        /// Truncates like the pixel clock getter, so a rate of 67500 Hz reads as 67 kHz.
        /// </summary>
        public override uint GetHorizontalRateInKiloHz() { return m_oVideoParamData.UiHRate_Hz / 1000; }
        public override uint GetHorizontalFrontPorch() { return m_oVideoParamData.UiHFPorch; }
        public override uint GetHorizontalSync() { return m_oVideoParamData.UiHSync; }
        public override uint GetHorizontalBackPorch() { return m_oVideoParamData.UiHBPorch; }
        /// <summary>
        /// Overscan does not come from the struct; this override and GetVerticalOverscan return 0
        /// for every value.
        /// </summary>
        public override uint GetHorizontalOverscan() { return 0; }
        public override bool IsHorizontalPolarityPositive() { return Convert.ToBoolean(m_oVideoParamData.BHorizontalSyncPositive); }

        // Vertical
        public override uint GetVerticalRateInHz() { return m_oVideoParamData.UiVRate_Hz; }
        public override uint GetVerticalFrontPorch() { return m_oVideoParamData.UiVFPorch; }
        public override uint GetVerticalSync() { return m_oVideoParamData.UiVSync; }
        public override uint GetVerticalBackPorch() { return m_oVideoParamData.UiVBPorch; }
        public override bool IsVerticalPolarityPositive() { return Convert.ToBoolean(m_oVideoParamData.BVerticalSyncPositive); }
        public override uint GetVerticalOverscan()
        {
            return 0;
        }

        /// <summary>
        /// Returns false regardless of the stored data; it is virtual, so a derived class can
        /// override it.
        /// </summary>
        public virtual bool IsOverscan()
        {
            return false;
        }

        public override EVidParamType GetVideoFamilyType() { return m_oVideoParamData.EType; }

        // Horizontal
        public override void SetHorizontalActive(uint uiHorizontalActive) { m_oVideoParamData.UiHActive = uiHorizontalActive; }
        // Vertical
        public override void SetVerticalActive(uint uiVerticalActive) { m_oVideoParamData.UiVActive = uiVerticalActive; }

        public override void SetPixelClockInHz(uint uiPixelClockHz) { m_oVideoParamData.UiPixelClock_Hz = uiPixelClockHz; }
        /// <summary>
        /// Stores the value in hertz by multiplying by 1000, so 148500 kHz becomes 148500000 Hz;
        /// inputs above 4294967 kHz do not fit in a uint.
        /// </summary>
        public override void SetPixelClockInKiloHz(uint uiPixelClockKiloHz) { m_oVideoParamData.UiPixelClock_Hz = uiPixelClockKiloHz * 1000; }

        // Horizontal
        public override void SetHorizontalRateInHz(uint uiHRefreshRateHz) { m_oVideoParamData.UiHRate_Hz = uiHRefreshRateHz; }
        /// <summary>
        /// Same scaling and the same uint limit as the pixel clock setter; the vertical rate is set
        /// only in hertz.
        /// </summary>
        public override void SetHorizontalRateInKiloHz(uint uiHRefreshRateKiloHz) { m_oVideoParamData.UiHRate_Hz = uiHRefreshRateKiloHz * 1000; }
        public override void SetHorizontalFrontPorch(uint uiHFrontPorch) { m_oVideoParamData.UiHFPorch = uiHFrontPorch; }
        public override void SetHorizontalSync(uint uiHSync) { m_oVideoParamData.UiHSync = uiHSync; }
        public override void SetHorizontalBackPorch(uint uiHBackPorch) { m_oVideoParamData.UiHBPorch = uiHBackPorch; }
        /// <summary>
        /// Convert.ToUInt32 turns true into 1 and false into 0, matching what the flag getters
        /// expect.
        /// </summary>
        public override void SetHorizontalPolarityPositive(bool bHPolarityPositive) { m_oVideoParamData.BHorizontalSyncPositive = Convert.ToUInt32(bHPolarityPositive); }

        // Vertical
        public override void SetVerticalRateInHz(uint uiVerticalRefresh) { m_oVideoParamData.UiVRate_Hz = uiVerticalRefresh; }
        public override void SetVerticalFrontPorch(uint uiVFrontPorch) { m_oVideoParamData.UiVFPorch = uiVFrontPorch; }
        public override void SetVerticalSync(uint uiVSync) { m_oVideoParamData.UiVSync = uiVSync; }
        public override void SetVerticalBackPorch(uint uiVBackPorch) { m_oVideoParamData.UiVBPorch = uiVBackPorch; }
        public override void SetVerticalPolarityPositive(bool bVPolarityPositive) { m_oVideoParamData.BVerticalSyncPositive = Convert.ToUInt32(bVPolarityPositive); }

        /// <summary>
        /// The interlaced, 4:2:0 and 3D flags are stored as 0 or 1 in the same way as the polarity
        /// flags.
        /// </summary>
        public override void SetInterlaced(bool bInterlaced) { m_oVideoParamData.BInterlaced = Convert.ToUInt32(bInterlaced); }
        public override void Set420ColorSpace(bool b420ColorSpace) { m_oVideoParamData.B420ColorSpace = Convert.ToUInt32(b420ColorSpace); }
        public override void Set3D(bool b3D) { m_oVideoParamData.B3D = Convert.ToUInt32(b3D); }

        public override void SetVideoFamilyType(EVidParamType eVidParamType) { m_oVideoParamData.EType = eVidParamType; }

        /// <summary>
        /// Returns a copy of the struct, so changing the returned value does not change this
        /// object; use the setters for that.
        /// </summary>
        public SVidParamGenericData GetData() { return m_oVideoParamData; }
    }
}
