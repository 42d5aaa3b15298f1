using System;

namespace libUtilCommon
{
    /// <summary>
    /// Native header layout. Field order and widths must match the counterpart.
    /// </summary>
    [Serializable]
    public struct CMDHANDLERV2_HEADER
    {
        public UInt32 nSize;
        public Int32 nVersion;

        public UInt32 nSize2;
        public CMDPV2INFO Info;

        public UInt32 nSize3;
    }

    [Serializable]
    public struct CMDPV2INFO
    {
        /// <summary>
        /// Four single bytes followed by three Int32 fields, 16 bytes with default packing.
        /// </summary>
        public byte cVersion;
        public byte cMagicID;
        public byte reserved2;
        public byte reserved3;
        public Int32 uFlag;
        public Int32 uErrorCode;
        public Int32 uReserve;
    }
}
