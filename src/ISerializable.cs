namespace libUtilCommon
{
   
    /// <summary>
    /// 所有Request/Response Message类必须继承此接口
    /// </summary>
    public interface ISerializable
    {
        /// <summary>
        /// deserialization
        /// </summary>
        bool Get(ISerializer Serializer);
        /// <summary>
        /// serialization
        /// </summary>
        bool Put(ISerializer Serializer);
    }
}
