using System;
using System.IO;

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

    /// <summary>
    /// Base buffer of the serializer, in memory. Writes go at the stream's own position, reads at
    /// m_dwCurPos; m_dwPrevPos is where the last value read began. Values are laid out as the
    /// native side lays them: raw little-endian bytes, bool as a 4-byte int, char as 2 bytes.
    /// </summary>
    public class CIPCMsgBuffer : IIPCMsgBuffer
    {
        protected MemoryStream m_memStreamBuffer;
        protected int m_dwCurPos;
        protected int m_dwPrevPos;

        public CIPCMsgBuffer(int nCapacity, bool bFileMode)
        {
            m_memStreamBuffer = new MemoryStream(nCapacity);
        }

        /// <summary>
        /// Copies the bytes of the source, with all positions at 0.
        /// </summary>
        public CIPCMsgBuffer(CIPCMsgBuffer source) : this((int)source.m_memStreamBuffer.Length, false)
        {
            source.m_memStreamBuffer.WriteTo(m_memStreamBuffer);
            ResetPosition();
        }

        public MemoryStream Release()
        {
            CloseFile();
            return m_memStreamBuffer;
        }

        public void ResetPosition()
        {
            m_memStreamBuffer.Position = 0;
            m_dwCurPos = 0;
            m_dwPrevPos = 0;
        }

        /// <summary>
        /// Drops the bytes; m_dwCurPos and m_dwPrevPos stay as they are.
        /// </summary>
        public void CleanBuffer()
        {
            m_memStreamBuffer.SetLength(0);
        }

        public void ResetBuffer()
        {
            CleanBuffer();
            ResetPosition();
        }

        public void CheckBuffer(int size)
        {
            long nNeeded = m_memStreamBuffer.Position + size;
            if (m_memStreamBuffer.Capacity < nNeeded)
            {
                m_memStreamBuffer.Capacity = (int)Math.Max(nNeeded, 2L * m_memStreamBuffer.Capacity);
            }
        }

        /// <summary>
        /// Adds the bytes after what the buffer holds.
        /// </summary>
        public void Append(byte[] pbSource, int index, int length)
        {
            m_memStreamBuffer.Seek(0, SeekOrigin.End);
            CheckBuffer(length);
            m_memStreamBuffer.Write(pbSource, index, length);
        }

        public void Append(byte[] pbSource)
        {
            Append(pbSource, 0, pbSource.Length);
        }

        public void Attach(byte[] pbSource)
        {
            Append(pbSource);
        }

        /// <summary>
        /// The bytes written, as long as the data and not the capacity.
        /// </summary>
        public byte[] GetBuffer()
        {
            return m_memStreamBuffer.ToArray();
        }

        public bool CloseFile()
        {
            m_memStreamBuffer.Close();
            return true;
        }

        public void Put(int v) { Put(BitConverter.GetBytes(v)); }
        public void Put(uint v) { Put(BitConverter.GetBytes(v)); }
        public void Put(long v) { Put(BitConverter.GetBytes(v)); }
        public void Put(ulong v) { Put(BitConverter.GetBytes(v)); }
        public void Put(float v) { Put(BitConverter.GetBytes(v)); }
        public void Put(double v) { Put(BitConverter.GetBytes(v)); }
        public void Put(byte v) { Put(new byte[] { v }); }
        public void Put(bool v) { Put(v ? 1 : 0); }
        public void Put(char v) { Put(BitConverter.GetBytes(v)); }
        public void Put(short v) { Put(BitConverter.GetBytes(v)); }
        public void Put(ushort v) { Put(BitConverter.GetBytes(v)); }

        /// <summary>
        /// The raw bytes, with no length.
        /// </summary>
        public void Put(byte[] v)
        {
            CheckBuffer(v.Length);
            m_memStreamBuffer.Write(v, 0, v.Length);
        }

        public void Get(ref int v) { v = BitConverter.ToInt32(Read(sizeof(int)), 0); }
        public void Get(ref uint v) { v = BitConverter.ToUInt32(Read(sizeof(uint)), 0); }
        public void Get(ref long v) { v = BitConverter.ToInt64(Read(sizeof(long)), 0); }
        public void Get(ref ulong v) { v = BitConverter.ToUInt64(Read(sizeof(ulong)), 0); }
        public void Get(ref float v) { v = BitConverter.ToSingle(Read(sizeof(float)), 0); }
        public void Get(ref double v) { v = BitConverter.ToDouble(Read(sizeof(double)), 0); }
        public void Get(ref byte v) { v = Read(sizeof(byte))[0]; }
        public void Get(ref char v) { v = BitConverter.ToChar(Read(sizeof(char)), 0); }
        public void Get(ref short v) { v = BitConverter.ToInt16(Read(sizeof(short)), 0); }
        public void Get(ref ushort v) { v = BitConverter.ToUInt16(Read(sizeof(ushort)), 0); }

        /// <summary>
        /// Fills the whole array.
        /// </summary>
        public void Get(ref byte[] bs)
        {
            Get(ref bs, bs.Length);
        }

        public void Get(ref byte[] bs, int nLen)
        {
            bs = Read(nLen);
        }

        /// <summary>
        /// Reads nLen bytes at m_dwCurPos. Reading past the end of the data throws.
        /// </summary>
        private byte[] Read(int nLen)
        {
            if (nLen < 0 || m_dwCurPos + (long)nLen > m_memStreamBuffer.Length)
            {
                throw new EndOfStreamException("Read past the end of the buffer.");
            }
            byte[] bs = new byte[nLen];
            Array.Copy(m_memStreamBuffer.GetBuffer(), m_dwCurPos, bs, 0, nLen);
            m_dwPrevPos = m_dwCurPos;
            m_dwCurPos += nLen;
            return bs;
        }
    }
}
