/*
 * Builds and reads a length-prefixed byte layout: each scalar is a 4-byte size followed by its raw
 * bytes as BitConverter gives them, byte arrays and strings are a 4-byte length followed by the
 * bytes, and arrays or lists are a 4-byte count followed by each element's own encoding.
 * CSerializer keeps the single MemoryStream inherited from CIPCMsgBuffer, writing at the stream
 * position and reading at m_dwCurPos. Every constructor, Clean, Attach and Assign end in
 * InternalInit, which puts an 8-byte version header at offset 0 and starts reading after it.
 * Nothing in the layout names a field, so reads must follow the same sequence of calls as the
 * writes. StdStringBlob, UnicodeString and AnsiString are ISerializable wrappers that write
 * through PutInto and read through GetFrom.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace libUtilCommon
{
  /// <summary>
  /// Buffer serializer.
  /// Generally, clients shall not refer to the CSerializer class. 
  /// Please refer to the ISerializer to use services provided by CSerializer.
  /// </summary>
  public class CSerializer : CIPCMsgBuffer, ISerializer
    {
        /// <summary>
        /// Version that InternalInit writes into the header and GetVersion returns; it is held
        /// here, not read back from the buffer.
        /// </summary>
        private int m_nVersion;


        /// <summary>
        /// Starts with a 1024-byte capacity that grows on demand; version 0 becomes 1, so new
        /// CSerializer() holds the header 04 00 00 00 01 00 00 00.
        /// </summary>
        public CSerializer( int version = 0) : base(1024, false)
        {
            if (version == 0  )
            {
                m_nVersion = 1;
            }
            else
            {
                m_nVersion = version;
            }
            InternalInit();
        }

        ///<summary>
        /// Copy constructor
        /// </summary>>
        public CSerializer(CSerializer _cSerializer) : base(_cSerializer)
        {
            // The base copy leaves every position at 0, so InternalInit rewrites the first eight
            // bytes with this version and moves the read cursor past them.
            m_nVersion = _cSerializer.m_nVersion;
            InternalInit();
        }

        public int GetVersion()
        {
            return m_nVersion;
        }

        /// <summary>
        /// For deserialization.
        /// </summary>
        /// <param name="pbSource">The buffer should be deserialized. </param>
        public CSerializer(byte[] pbSource, int index, int length) : base(1024, false)
        {
            // The source is taken to begin with the eight-byte header: after ResetPosition,
            // InternalInit writes at stream offset 0 over those bytes, and reads start at offset
            // 8; a source shorter than eight bytes is lengthened to eight.
            Append(pbSource, index, length);
            ResetPosition();
            // The constructor is for deserialization only.
            InternalInit();
        }

        /// <summary>
        /// For deserialization.
        /// </summary>
        /// <param name="pbSource">The buffer should be deserialized. </param>
        public CSerializer(byte[] pbSource) : base(1024, false)
        {
            Append(pbSource);
            ResetPosition();
            // The constructor is for deserialization only. 
            InternalInit();
        }

        /// <summary>
        /// Copies the value's unmanaged layout into a new array through a temporary HGlobal block
        /// sized by Marshal.SizeOf, so an int gives 4 bytes.
        /// </summary>
        protected byte[] getBytes<PrimitiveType>(PrimitiveType str)
        {
            Int32 size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(str, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Reverse of getBytes: a default instance supplies the size and runtime type, and arr must
        /// hold at least that many bytes or Marshal.Copy throws.
        /// </summary>
        protected PrimitiveType fromBytes<PrimitiveType>(byte[] arr) where PrimitiveType : new()
        {
            PrimitiveType str = new PrimitiveType();

            int size = Marshal.SizeOf(str);
            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.Copy(arr, 0, ptr, size);

            str = (PrimitiveType)Marshal.PtrToStructure(ptr, str.GetType());
            Marshal.FreeHGlobal(ptr);
            return str;
        }

        /// <summary>
        /// Write the serialzer version into madel buffer memer stream (m_memStreamBuffer)
        /// </summary>
        private void InternalInit()
        {
            // This binds to CSerializer.Put(int), so the header is a size prefix of 4 plus the
            // version, eight bytes in all, written at the current stream position.
            Put(m_nVersion);//将 版本写入memory stream (m_memStreamBuffer)
            // Marks the version value, which begins after the 4-byte prefix, as the last value
            // read.
            m_dwPrevPos += 4; 
            // The += works because every caller has reset the positions to 0 first, leaving the
            // read cursor at 8.
            m_dwCurPos += 8;
        }

        /// <summary>
        /// （2021-06-04）
        /// Clean buffer and position, then init again.
        /// It does not re-create CSerializer object instance.
        /// </summary>
        public bool Clean()
        {
            // Afterwards the buffer is 8 bytes long, holding only the new header, and both writing
            // and reading continue after it.
            CleanBuffer();
            ResetPosition();
            //* 重新写入
            InternalInit();
            return true;
        }

        /// <summary>
        /// Get the current serilizer instance.
        /// </summary>
        public ISerializer Instance()
        {
            return this;
        }

        /// <summary>
        /// Get the current buffer size.
        /// </summary>
        public int GetBufferSize()
        {
            // Counts the data bytes, header included, not the stream capacity; a fresh serializer
            // reports 8.
            return (int)(m_memStreamBuffer.Length);
        }

        /// <summary>
        /// Check a length prefix read from the buffer against the buffer size.
        /// </summary>
        private int CheckLength(int nLen)
        {
            // Rejects a negative prefix, or one larger than all the bytes held, before it sizes an
            // array: with 20 bytes held, a prefix of 100 throws FormatException. A length within
            // this bound can still run past the data, which Read reports as EndOfStreamException.
            if (nLen < 0 || nLen > GetBufferSize())
            {
                throw new FormatException("Length prefix exceeds the serialized buffer size.");
            }
            return nLen;
        }

        public bool GetFrom(out byte[] pbBuffer)
        {
            int nSize = 0;
            // Only a length prefix precedes the bytes, with no separate size field, matching
            // PutInto.
            base.Get(ref nSize);
            CheckLength(nSize);
            pbBuffer = new byte[nSize];
            Get(ref pbBuffer, nSize);
            return true;
        }

        public bool PutInto(byte[] pbBuffer)
        {        
            // Writes the length, then the raw bytes: a two-byte buffer becomes 02 00 00 00
            // followed by its two bytes; a null buffer throws NullReferenceException.
            base.Put(pbBuffer.Length);
            base.Put(pbBuffer);
            return true;
        }

        public void Attach(byte[] pbSource)
        {
            // base.Attach appends after whatever the buffer already holds, then the header at
            // offset 0 is rewritten and reading restarts at offset 8, whereas Assign clears the
            // buffer first.
            base.Attach(pbSource);
            ResetPosition();
            InternalInit();
        }

        /// <summary>
        /// Clean buffer in mem stream, append specified buffer into MemStreamBuffer, then reset current position, and call  InternalInit()
        /// </summary>
        /// <param name="pbSource">The buffer the serializer should be attached to.</param>
        public void Assign(byte[] pbSource)
        {
            CleanBuffer(); //* clean the 版本写入的buffer
            base.Attach(pbSource);   //Append specified buffer into MemStreamBuffer
            // With pbSource now the whole buffer, its first eight bytes are treated as the header,
            // which InternalInit rewrites, and reading begins at offset 8.
            ResetPosition();
            InternalInit();
        }

        /// <summary>
        /// Close the MemoryStream object of mem stream, release all resources.
        /// </summary>
        public bool CloseFile()
        {
            // Once closed, calls that read the stream length or write to it, such as
            // GetBufferSize, the Puts and the Gets, throw ObjectDisposedException.
            return base.CloseFile();
        }

        public byte[] SerializeToBuffer()
        {
            // Returns a copy of the data bytes, header included, so later Puts do not change the
            // returned array.
            return GetBuffer();
        }

        public ISerializer Put(int v)
        {
            // Each scalar carries its width as a 4-byte prefix: Put(7) appends 04 00 00 00 07 00
            // 00 00.
            const int size = sizeof(int);
            base.Put(size);
            base.Put(v);
            return this;
        }
        public ISerializer Put(uint v)
        {
            const int size = sizeof(uint);
            base.Put(size);
            base.Put(v);
            return this;
        }
        /// <summary>
        /// a 64-bit-wide type like __int64 on Windows platforms
        /// </summary>
        public ISerializer Put(long v)
        {
            // A plain long throws here; through an ISerializer reference there is no long
            // overload, so a long argument binds to Put(float) instead.
            throw new NotSupportedException("Not support default .NET long, use PutLong32/PutLong32/PutLong64/PutULong64 instead.");
        }

        public ISerializer Put(ulong v)
        {
            throw new NotSupportedException("Not support default .NET long, use PutLong32/PutLong32/PutLong64/PutULong64 instead.");
        }

        /// <summary>
        /// long (32位系统32bit,64位系统64bit)
        /// </summary>
        public ISerializer PutLong32(long v)
        {
            // Keeps only the low 32 bits, so 0x100000001 is written as 1.
            var nv = (System.Int32)v;
            const int size = sizeof(System.Int32);
            base.Put(size);
            base.Put(nv);
            return this;
        }

        public ISerializer PutULong32(ulong v)
        {
            // Keeps only the low 32 bits, which GetULong32 reads back zero-extended.
            uint nv = (uint)v;
            const int size = sizeof(uint);
            base.Put(size);
            base.Put(nv);
            return this;
        }
      

        public ISerializer PutLong64(long v)
        {
            // Size prefix 8 plus the value, twelve bytes in all.
            const int size = sizeof(long);
            base.Put(size);
            base.Put(v);
            return this;
        }

        public ISerializer PutULong64(ulong v)
        {
            const int size = sizeof(ulong);
            base.Put(size);
            base.Put(v);
            return this;
        }
       

        public ISerializer Put(float v)
        {
            const int size = sizeof(float);
            base.Put(size);
            base.Put(v);
            return this;
        }

        public ISerializer Put(double v)
        {
            const int size = sizeof(double);
            base.Put(size);
            base.Put(v);
            return this;
        }

        public ISerializer Put(byte v)
        {
            // Even a single byte gets a 4-byte size prefix, five bytes in all.
            const int size = sizeof(byte);
            base.Put(size);
            base.Put(v);
            return this;
        }

        public ISerializer Put(bool v)
        {
            // A bool is written with a size prefix of 4, and base.Put(bool) writes it as a 4-byte
            // int. Get(out bool) reads an int back.
            const int size = sizeof(int);
            base.Put(size);
            base.Put(v);
            return this;
        }

        public ISerializer Put(char v)
        {
            // A char is one UTF-16 code unit: size prefix 2, then two bytes.
            const int size = sizeof(char);
            base.Put(size);
            base.Put(v);
            return this;
        }
        public ISerializer Put(short v)
        {
            const int size = sizeof(short);
            base.Put(size);
            base.Put(v);
            return this;
        }
        public ISerializer Put(ushort v)
        {
            const int size = sizeof(ushort);
            base.Put(size);
            base.Put(v);
            return this;
        }
        public ISerializer Put(byte[] v)
        {
            // Same layout as PutInto and PutStdStringBlob: a length, then the bytes, with no size
            // field; Get(out byte[]) reads it back.
            base.Put(v.Length);
            base.Put(v);
            return this;
        }

        public ISerializer Put(ISerializable v)
        {
            // Adds no prefix of its own, so Get<T>(out T) must read the object's fields in the
            // order it wrote them.
            v.Put(this);
            return this;
        }

        public ISerializer Put(ISerializable[] arrV)
        {
            // Each element follows the count with no per-element length; Get<T>(out T[]) reads the
            // elements back one by one.
            base.Put(arrV.Length);
            foreach (var serializable in arrV)
            {
                serializable.Put(this);
            }
            return this;
        }

        /// <summary>
        /// Same layout as the ISerializable[] overload; an element that is not ISerializable makes
        /// the cast null, and the call throws NullReferenceException.
        /// </summary>
        public ISerializer Put<T>(T[] arrV)
        {
            base.Put(arrV.Length);
            for (int i = 0; i < arrV.Length; i++)
            {
                (arrV[i] as ISerializable).Put(this);
            }
            return this;
        }

       
        /// <summary>
        /// Written exactly like an array, so either Get&lt;T&gt;(out T[]) or Get&lt;T&gt;(out
        /// List&lt;T&gt;) reads it.
        /// </summary>
        public ISerializer Put<T>(List<T> list)
        {          
            base.Put(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                (list[i] as ISerializable).Put(this);
            }
            return this;
        }

        public ISerializer PutStdWString(string v)
        {
            // UnicodeString writes UTF-16 with a two-byte terminator; a null string throws
            // ArgumentNullException in its constructor.
            var strv = new UnicodeString(v);
            strv.Put(this);
            return this;
        }

        public ISerializer PutStdString(string v)
        {
            // AnsiString writes its bytes with a one-byte terminator; a null string throws
            // ArgumentNullException.
            var strv = new AnsiString(v);
            strv.Put(this);
            return this;
        }

        public ISerializer PutStdStringBlob(byte[] v)
        {
            // A blob adds no terminator, so the bytes match Put(byte[]).
            var blob = new StdStringBlob(v);
            blob.Put(this);
            return this;
        }

        // GET
        public ISerializer Get(out int v)
        {
            int size = 0;
            // The size prefix is read only to step past it, here and in every scalar Get; its
            // value is not compared with the width read next.
            base.Get(ref size);
            int nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }

        public ISerializer Get(out uint v)
        {
            int size = 0;
            base.Get(ref size);
            uint nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }

        /// <summary>
        /// a 64-bit-wide type like __int64 on Windows platforms
        /// </summary>
        private ISerializer Get(out long v)
        {
            // Being private, this cannot be called from outside, and 64-bit values are read
            // through GetLong64 or GetULong64.
            throw new NotSupportedException("Not support default .NET long, use GetLong32/GetULong32/GetLong64/GetULong64 instead.");
        }

        private ISerializer Get(out ulong v)
        {
            throw new NotSupportedException("Not support default .NET long, use GetLong32/GetULong32/GetLong64/GetULong64 instead.");
        }

        /// <summary>
        /// long (32位系统32bit,64位系统64bit)
        /// </summary>
        public ISerializer GetLong32(out long v)
        {
            int size = 0;
            base.Get(ref size);
            System.Int32 nv = 0;
            // Sign extension turns a stored 32-bit -1 into long -1.
            base.Get(ref nv);
            v = nv;
            return this;
        }

        public ISerializer GetULong32(out ulong v)
        {
            int size = 0;
            base.Get(ref size);
            uint nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }
        
        public ISerializer GetLong64(out long v)
        {
            int size = 0;
            base.Get(ref size);
            long nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }

        public ISerializer GetULong64(out ulong v)
        {
            int size = 0;
            base.Get(ref size);
            ulong nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }

        public ISerializer Get(out float v)
        {
            int size = 0;
            base.Get(ref size);
            float nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }
        public ISerializer Get(out double v)
        {
            int size = 0;
            base.Get(ref size);
            double nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }
        public ISerializer Get(out byte v)
        {
            int size = 0;
            base.Get(ref size);
            byte nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }
        public ISerializer Get(out bool v)
        {
            int size = 0;
            base.Get(ref size);
            int nv = 0;
            base.Get(ref nv);
            // Any non-zero int reads as true, so both 1 and 2 give true.
            v = System.Convert.ToBoolean(nv);
            return this;
        }
        public ISerializer Get(out char v)
        {
            int size = 0;
            base.Get(ref size);
            char nv = '\0';
            base.Get(ref nv);
            v = nv;
            return this;
        }
        public ISerializer Get(out short v)
        {
            int size = 0;
            base.Get(ref size);
            short nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }
        public ISerializer Get(out ushort v)
        {
            int size = 0;
            base.Get(ref size);
            ushort nv = 0;
            base.Get(ref nv);
            v = nv;
            return this;
        }
        public ISerializer Get(out byte[] v)
        {
            int len = 0;
            base.Get(ref len);
            // The length is checked before allocation; base.Get(ref v) then reads exactly v.Length
            // bytes and replaces v.
            CheckLength(len);
            v = new byte[len];
            base.Get(ref v);
            return this;
        }

        public ISerializer Get<T>(out T v) where T : new()
        {
            // A T that is not ISerializable makes the cast null and the call throws
            // NullReferenceException; otherwise the new instance fills itself from the read
            // position.
            v = new T();
            (v as ISerializable).Get(this);
            return this;
        }

        public ISerializer GetStdWString(out string v)
        {
            var strv = new UnicodeString("");
            // Reads a length-prefixed UTF-16 buffer and drops its last two bytes, the terminator.
            strv.Get(this);
            v = strv.toCSstring();
            return this;
        }

        public ISerializer GetStdString(out string v)
        {
            var strv = new AnsiString("");
            // Reads a length-prefixed buffer and drops its last byte, the terminator.
            strv.Get(this);
            v = strv.toCSstring();
            return this;
        }
        public ISerializer GetStdStrings(out string[] arrV)
        {
            AnsiString[] strv = null;
            // Binds to Get<T>(out T[]) with T as AnsiString: a count, then one length-prefixed
            // string each.
            Get(out strv);
            arrV = Array.ConvertAll(strv, str => str.toCSstring());
            return this;
        }

        public ISerializer GetStdWStrings(out string[] arrV)
        {
            UnicodeString[] strv = null;
            // As GetStdStrings, with UTF-16 elements.
            Get(out strv);
            arrV = Array.ConvertAll(strv, str => str.toCSstring());

            return this;
        }

        public ISerializer GetStdStringBlob(out byte[] v)
        {
            var blob = new StdStringBlob();
            // Reads the length-prefixed bytes PutStdStringBlob wrote, with no terminator removed.
            blob.Get(this);
            v = blob.ToBuffer();
            return this;
        }

        public ISerializer Get<T>(out T[] arrV) where T : new()
        {
            Int32 nLen = 0;
            base.Get(ref nLen);
            // The count is bounded by the byte size held, so 1000 elements claimed in a 16-byte
            // buffer throw FormatException before the array is made.
            CheckLength(nLen);
            arrV = new T[nLen];

            for (int i = 0; i < nLen; i++)
            {
                // Resolves to Get<T>(out T), so each element is a new T that reads itself.
                Get(out arrV[i]);
            }
            return this;
        }

        public ISerializer Get<T>(out List<T> list) where T : new()
        {
            Int32 nLen = 0;
            base.Get(ref nLen);
            CheckLength(nLen);
            list = new List<T>(0);
            for (int i = 0; i < nLen; i++)
            {
                var r = new T();
                // Get<T>(out T) makes its own new T, so the instance created above is replaced by
                // the one read.
                Get(out r);
                list.Add(r);
            }
            return this;
        }

        /// <summary>
        /// Passing 0 gives a serializer with version 1, created by Lazy on the first access to
        /// Value.
        /// </summary>
        private static Lazy<CSerializer> cSerializer = new Lazy<CSerializer>(() =>
        {   //* 默认version = 0: (零值初始化)
            return new CSerializer(0);
        });
    }

    /// <summary>
    /// Byte buffer written and read as a length plus raw bytes; the parameterless form holds null
    /// until Get fills it, and Put on null throws.
    /// </summary>
    class StdStringBlob : ISerializable
    {
        private byte[] m_value;

        public StdStringBlob()
        {
        }

        public StdStringBlob(byte[] buffer)
        {
            m_value = buffer;
        }

        public byte[] ToBuffer()
        {
            return m_value;
        }

        public bool Get(ISerializer Serializer)
        {
            Serializer.Instance().GetFrom(out m_value);
            return true;
        }

        public bool Put(ISerializer Serializer)
        {
            Serializer.Instance().PutInto(m_value);
            return true;
        }
    }

    /// <summary>
    /// Wide string kept as UTF-16 with a two-byte zero terminator in its serialized form.
    /// </summary>
    public class UnicodeString : ISerializable
    {
        public string m_value;
        public UnicodeString()
        {
            m_value = "";
        }
        public UnicodeString(string v)
        {
            m_value = v ?? throw new ArgumentNullException("v");
        }

        public UnicodeString(byte[] buffer)
        {
            // The buffer must end in the two-byte terminator, which is dropped; fewer than two
            // bytes makes the count negative, and GetString throws ArgumentOutOfRangeException.
            m_value = Encoding.Unicode.GetString(buffer,0, buffer.Length-2);
        }

        public string toCSstring()
        {
            return  m_value;
        }

        public UnicodeString assign(string v)
        {
            m_value = v;
            return this;
        }

        public bool Get(ISerializer Serializer)
        {
            byte[] buffer = null;
            if (Serializer.Instance().GetFrom(out buffer))
            {
                // Buffers shorter than two bytes, an empty one included, give an empty string
                // instead of throwing.
                if (buffer.Length >= 2)
                {
                    m_value = Encoding.Unicode.GetString(buffer, 0, buffer.Length - 2);
                }
                else
                {
                    m_value = "";
                }
                return true;
            }
            return false;
        }

        public bool Put(ISerializer Serializer)
        {
            // The array has room for one extra UTF-16 unit, left as zero bytes for the terminator:
            // "ab" gives six bytes, 61 00 62 00 00 00.
            byte[] buffer = new byte[(m_value.Length + 1) * 2];

            Encoding.Unicode.GetBytes(m_value).CopyTo(buffer, 0);

            Serializer.Instance().PutInto(buffer);
            return true;
        }
    }

    /// <summary>
    /// Narrow string, in Encoding.Default with a one-byte terminator.
    /// </summary>
    public class AnsiString : ISerializable
    {
        /// <summary>
        /// Encoding.Default is UTF-8 on .NET Core and later and the system ANSI code page on .NET
        /// Framework, so both ends must use the same encoding.
        /// </summary>
        private string m_value;
        public AnsiString()
        {
            m_value = "";
        }
        public AnsiString(string v)
        {
            m_value = v ?? throw new ArgumentNullException("v");
        }

        public string toCSstring()
        {
            return m_value;
        }

        public bool Get(ISerializer Serializer)
        {
            byte[] buffer = null;
            if (Serializer.Instance().GetFrom(out buffer))
            {
                // Drops the one-byte terminator; an empty buffer gives an empty string.
                m_value = buffer.Length >= 1 ? Encoding.Default.GetString(buffer, 0, buffer.Length - 1) : "";
                return true;
            }
            return false;
        }

        public bool Put(ISerializer Serializer)
        {
            // Sized by the encoded byte count, not by m_value.Length, since one char can take
            // several bytes; "ab" gives 61 62 00.
            byte[] buffer = new byte[Encoding.Default.GetByteCount(m_value) + 1];
            Encoding.Default.GetBytes(m_value).CopyTo(buffer, 0);
            Serializer.Instance().PutInto(buffer);
            return true;
        }
    }
}
