using System.Collections.Generic;

namespace libUtilCommon
{
    /// <summary>
    /// C# 针对C++ OPSJ中ISerializer的移植定义
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// 获取序列化后缓冲区的大小
        /// </summary>
        int GetBufferSize();

        /// <summary>
        /// 获取序列化实例
        /// </summary>
        ISerializer Instance();

        /// <summary>
        /// 反序列化解析
        /// </summary>
        bool GetFrom(out byte[] pbBuffer);

        /// <summary>
        /// 序列化封装
        /// </summary>
        /// <returns> return true</returns>
        bool PutInto(byte[] pbBuffer);

        #region 序列化操作
        /// <summary>
        /// 整型
        /// </summary>
        ISerializer Put(int v);

        /// <summary>
        /// Written as a 4-byte size prefix followed by the value, like Put(int).
        /// </summary>
        ISerializer Put(uint v);

        /// <summary>
        /// 浮点
        /// </summary>
        ISerializer Put(float v);
        /// <summary>
        /// double
        /// </summary>
        ISerializer Put(double v);
        /// <summary>
        /// 字节byte
        /// </summary>
        ISerializer Put(byte v);

        /// <summary>
        /// 布尔
        /// </summary>
        ISerializer Put(bool v);

        /// <summary>
        /// 字符
        /// </summary>
        ISerializer Put(char v);
        /// <summary>
        /// 短整型
        /// </summary>
        ISerializer Put(short v);
        ISerializer Put(ushort v);

        /// <summary>
        /// 字节数组
        /// </summary>
        ISerializer Put(byte[] v);

        /// <summary>
        /// 32-bit on the wire. Values outside the int range are truncated.
        /// </summary>
        ISerializer PutLong32(long v);  //* changed from 'PutLong'
        ISerializer PutULong32(ulong v);    //* changed from 'PutULong'
        /// <summary>
        /// 64-bit on the wire, with a size prefix of 8.
        /// </summary>
        ISerializer PutLong64(long v);
        ISerializer PutULong64(ulong v);

        /// <summary>
        /// 泛型对象(类对象)(C#变长)
        /// </summary>
        ISerializer Put(ISerializable v);

        /// <summary>
        /// 数组对象(c#变长)
        /// Encode args length firstly, loop put ISerializable into MemStream
        /// </summary>
        ISerializer Put(ISerializable[] arrV);

        /// <summary>
        /// Each element must implement ISerializable, or the put throws.
        /// </summary>
        ISerializer Put<T>(T[] arrV);

        /// <summary>
        /// Writes the count and then each element. Elements must implement ISerializable.
        /// </summary>
        ISerializer Put<T>(List<T> list);

        /// <summary>
        /// 宽字符串
        /// </summary>
        ISerializer PutStdWString(string v);

        /// <summary>
        /// 窄字符串
        /// </summary>
        ISerializer PutStdString(string v);

        /// <summary>
        /// 流二进制类型
        /// </summary>
        ISerializer PutStdStringBlob(byte[] v);
        #endregion

        #region 反序列化操作

        /// <summary>
        /// Reads a size-prefixed value. The prefix is not checked against the type.
        /// </summary>
        ISerializer Get(out int v);

        ISerializer Get(out uint v);

        ISerializer Get(out float v);

        ISerializer Get(out double v);

        ISerializer Get(out byte v);

        ISerializer Get(out bool v);

        ISerializer Get(out char v);

        ISerializer Get(out short v);

        ISerializer Get(out ushort v);

        /// <summary>
        /// Reads a bare length and then the bytes. The length must not exceed the buffer size.
        /// </summary>
        ISerializer Get(out byte[] v);

        ISerializer GetLong32(out long v);

        ISerializer GetULong32(out ulong v);

        ISerializer GetLong64(out long v);

        ISerializer GetULong64(out ulong v);

        /// <summary>
        /// 泛型对象 T:指定new()实例化初始化
        /// </summary>
        ISerializer Get<T>(out T v) where T : new();

        /// <summary>
        /// 泛型数组 T:指定new()实例化初始化
        /// </summary>
        ISerializer Get<T>(out T[] arrV) where T : new();    

        /// <summary>
        /// 泛型List T:指定new()实例化初始化 
        /// </summary>
        ISerializer Get<T>(out List<T> list) where T : new();

        /// <summary>
        /// 宽字符串
        /// </summary>
        ISerializer GetStdWString(out string v);

        /// <summary>
        /// 窄字符串
        /// </summary>
        ISerializer GetStdString(out string v);

        /// <summary>
        /// Reads a length-prefixed blob written by PutStdStringBlob.
        /// </summary>
        ISerializer GetStdStringBlob(out byte[] v); 

        #endregion
    }
}
